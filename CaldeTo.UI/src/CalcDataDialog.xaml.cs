/*
 * Modal dialog that collects predefined manifold calculation data for a heating system through its
 * view model. GetCalcData shows the window modally on its dispatcher and then returns the view
 * model's data. Closing before the view model finishes runs its cancel command once, and the view
 * model's finished event closes the window. Focus changes on four text boxes are mirrored into
 * view-model flags.
 */
using System;
using System.ComponentModel;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using CaldeTo.BusinessLogic;
using Welvidor.ACADUtils;
using Welvidor.ACADUtils.Data;
using Welvidor.Utils;
using Timer = System.Timers.Timer;

namespace CaldeTo.UI
{
	/// <summary>
	/// Interaction logic for CalcDataDialog.xaml
	/// </summary>
	public partial class CalcDataDialog
	{
		#region Fields
		private readonly object getCalcDataLock = new object();
		private CalcDataDialogViewModel ViewModel;
		/// <summary>
		/// Set once a close attempt has started cancellation, so OnFinished does not call Close
		/// again and a second close cannot issue another cancel.
		/// </summary>
		private bool cancelAfterClosing = false;
		#endregion

		public CalcDataDialog(MagiProjHeatingSystem system, ManifoldPredefinedCalcData calcData = null)
		{
			InitializeComponent();

			Closing += WindowClosing;
			Loaded += WindowLoaded;

			ViewModel = new CalcDataDialogViewModel(this.Dispatcher, system, calcData);
			DataContext = ViewModel;

			this.ViewModel.OnFinishedEvent += OnFinished;

			this.FlowTextBox.GotFocus += FocusHandler;
			this.FlowTextBox.LostFocus += FocusHandler;
            this.HeatingPowerTextBox.GotFocus += FocusHandler;
			this.HeatingPowerTextBox.LostFocus += FocusHandler;
			this.PressureDropTextBox.GotFocus += FocusHandler;
			this.PressureDropTextBox.LostFocus += FocusHandler;
			this.DeltaTTextBox.GotFocus += FocusHandler;
			this.DeltaTTextBox.LostFocus += FocusHandler;
		}

		public ManifoldPredefinedCalcData GetCalcData()
		{
			// ShowDialog blocks until the window closes, so the data read next reflects the view
			// model's final state.
			Dispatcher.Invoke(() => { this.ShowDialog(); });
			return ViewModel.GetData();
		}

		private void WindowLoaded(object sender, RoutedEventArgs e)
		{
			try
			{
			}
			catch (Exception)
			{
			}
		}

		public void OnFinished(object sender)
		{
			if (!cancelAfterClosing)
			{
				this.Close();
			}
		}

		private void WindowClosing(object sender, CancelEventArgs e)
		{
			// While unfinished, the first close attempt runs the cancel command and lets the
			// window close; if cancel cannot run or was already requested, the close is refused.
			if (!ViewModel.IsFinished)
			{
				if (ViewModel.CancelCommand.CanExecute(null) && !cancelAfterClosing)
				{
					cancelAfterClosing = true;
					ViewModel.CancelCommand.Execute(null);
				}
				else
					e.Cancel = true;
			}
		}

		public void EmptyClick(object sender, EventArgs args)
		{
			// The grid is focusable only for this moment so it can take focus away from the text
			// boxes.
			MainGrid.Focusable = true;
			MainGrid.Focus();
			MainGrid.Focusable = false;
        }

		public void FocusHandler(object sender, EventArgs args)
		{
			// All four flags are recomputed from the current focus state rather than from the
			// sender, so one handler serves every box for both events.
			ViewModel.FlowFocused = FlowTextBox.IsFocused;
			ViewModel.HeatingPowerFocused = HeatingPowerTextBox.IsFocused;
			ViewModel.PressureDropFocused = PressureDropTextBox.IsFocused;
			ViewModel.DeltaTFocused = DeltaTTextBox.IsFocused;
		}
	}
}
