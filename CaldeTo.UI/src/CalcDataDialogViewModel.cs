/*
 * A dialog view model that keeps a manifold's heating power, volume flow and temperature
 * difference consistent through the relation power = flow × density × specific heat × ΔT. One
 * value is the input and the other is derived. A background loop recomputes the derived value
 * about every 100 ms and raises change notifications, which are marshalled to the UI dispatcher.
 * Finish and Cancel set IsFinished, after which the guarded setters ignore writes, and stop the
 * loop. GetData hands the edited data back only after Finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;

using Welvidor.ACADUtils;
using Welvidor.ACADUtils.Data;

using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace CaldeTo.UI
{
	public class CalcDataDialogViewModel : INotifyPropertyChanged
	{
		private CancellationToken doPeriodicRecalculationCancellationToken;

		/// <summary>
		/// Created in DoPeriodicRecalculation; Finish and Cancel cancel it to end the loop.
		/// </summary>
		private CancellationTokenSource doPeriodicRecalculationCancellationTokenSource;

		/// <summary>
		/// The UI thread's dispatcher; OnPropertyChanged and the loop use it to raise events on
		/// that thread.
		/// </summary>
		private Dispatcher dispatcher;

		// Held by each recalculation and by Finish, so Finish cannot change Data while a
		// recalculation that has passed its IsFinished check is still writing it.
		private readonly object recalculationLock = new object();

		public CalcDataDialogViewModel(Dispatcher dispatcher, MagiProjHeatingSystem system, ManifoldPredefinedCalcData calcData = null)
		{
			this.dispatcher = dispatcher;

			MagiCADSystem = system.Title;

			if (system.Liquid != null)
			{
				// Dividing by 1000 turns a heat capacity of 4184 into 4.184, the scale of the
				// water default.
				LiquidSpecificHeatCapacity_m = system.Liquid.HeatCapacity / WaterDensity;
				LiquidDensity_m = system.Liquid.Density;
			}
			else
			{
				LiquidSpecificHeatCapacity_m = WaterSpecificHeatCapacity;
				LiquidDensity_m = WaterDensity;
			}

			CanCancel = true;

			// Data must be assigned before SystemDeltaT, whose setter reads UseTemperatureByPart
			// from Data.
			Data = calcData ?? new ManifoldPredefinedCalcData();

			// The setter forwards to the clamping DeltaT only when the value changes. The next
			// line writes the system difference straight into Data for new data or data that does
			// not use its own difference.
			SystemDeltaT = system.TemperatureDifference;
			if (calcData == null || !calcData.UseTemperatureByPart)
				Data.DeltaT = SystemDeltaT;

			UseHeatingPower = false;

			// This seeds the flow from the stored heating power. Example with water: 4184 / (1000
			// × 4.184 × 1) gives a flow of 1.
			if (CanCalculateFlow())
			{
				Flow_m = CalculateFlow();

				OnPropertyChanged("Flow");
				OnPropertyChanged("Flow_lh");
			}

			IsFinished = false;

			// Started last, so the loop only sees a fully initialised object.
			doPeriodicRecalculationCancellationToken = DoPeriodicRecalculation();
		}

		private CancellationToken DoPeriodicRecalculation()
		{
			doPeriodicRecalculationCancellationTokenSource = new CancellationTokenSource();
			CancellationToken ct = doPeriodicRecalculationCancellationTokenSource.Token;

			Task.Factory.StartNew(() =>
			{
				while (!ct.IsCancellationRequested)
				{
					// The lock keeps FinishExecute from setting IsFinished in the middle of a
					// pass.
					lock (recalculationLock)
						RecalculateRequired();
					System.Threading.Thread.CurrentThread.Join(100);
				}
			}, ct);

			return ct;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Off the UI thread the call is queued onto the dispatcher and re-entered there. On the UI
		/// thread an InvalidOperationException from a handler makes it wait about 100 ms and raise
		/// again, repeating until a raise completes without it.
		/// </summary>
		private void OnPropertyChanged(string propertyName = null)
		{
			if (System.Threading.Thread.CurrentThread == dispatcher.Thread)
			{
				if (PropertyChanged != null)
				{
					try
					{
						PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
					}
					catch(InvalidOperationException)
					{
						System.Threading.Thread.CurrentThread.Join(100);
						OnPropertyChanged(propertyName);
					}
				}
			} 
			else
			{
				dispatcher.BeginInvoke(new Action(()=> OnPropertyChanged(propertyName)));
			}
		}

		private ManifoldPredefinedCalcData Data { get; set; }

		/// <summary>
		/// This is null until Finish has run, and also after Cancel, so callers can tell a
		/// confirmed result from an abandoned one.
		/// </summary>
		public ManifoldPredefinedCalcData GetData()
		{
			if (IsFinished && !IsCancelled)
				return Data;
			else
				return null;
		}

		List<string> MagiCADSystems_m;
		public List<string> MagiCADSystems
		{
			get
			{
				return MagiCADSystems_m;
			}
			private set
			{
				if (MagiCADSystems_m != value && !IsFinished)
				{
					MagiCADSystems_m = value;
					OnPropertyChanged("MagiCADSystems");
				}
			}
		}

		string MagiCADSystem_m;
		public string MagiCADSystem
		{
			get
			{
				return MagiCADSystem_m;
			}
			private set
			{
				if (MagiCADSystem_m != value && !IsFinished)
				{
					MagiCADSystem_m = value;
					// The selectable list always holds just the one system.
					MagiCADSystems = new List<string>() { value };
					OnPropertyChanged("MagiCADSystem");
				}
			}
		}

		private bool UseHeatingPower_m = false;
		/// <summary>
		/// This chooses the input: true means heating power is entered and flow derived, false the
		/// reverse. Both radio-button properties are notified because both read this value.
		/// </summary>
		public bool UseHeatingPower
		{
			get
			{
				return UseHeatingPower_m;
			}
			set
			{
				if (UseHeatingPower_m != value && !IsFinished)
				{
					UseHeatingPower_m = value;
					OnPropertyChanged("UseHeatingPowerIsChecked");
					OnPropertyChanged("UseFlowIsChecked");
				}
			}
		}

		/// <summary>
		/// While the field has focus the full value is shown so editing keeps precision. Otherwise
		/// it is rounded to whole units.
		/// </summary>
		public double HeatingPower
		{
			get 
			{
				if (HeatingPowerFocused)
					return Data.HeatingPower;
				else
					return Math.Round(Data.HeatingPower, HEATING_POWER_MAX_DECIMALS);
			}
			set
			{
				if (UseHeatingPower && Data.HeatingPower != value && !IsFinished)
				{
					Data.HeatingPower = value;
					ForceHeatingPowerLimits();
					// In this mode the Flow setter's guard ignores this assignment, so Flow_m is
					// refreshed by the next RecalculateRequired pass.
					Flow = CalculateFlow();
					OnPropertyChanged("HeatingPower");
					OnPropertyChanged("CanFinish");
				}
			}
		}

		bool HeatingPowerFocused_m = false;
		public bool HeatingPowerFocused
		{
			get
			{
				return HeatingPowerFocused_m;
			}
			set
			{
				if (HeatingPowerFocused_m != value)
				{
					HeatingPowerFocused_m = value;
					OnPropertyChanged("HeatingPower");
				}
			}
		}

		double Flow_m;
		public double Flow
		{
			get
			{
				if(FlowFocused)
					return Flow_m;
				else
					return Math.Round(Flow_m, Flow_MAX_DECIMALS);
			}
			set
			{
				if (!UseHeatingPower && Flow_m != value && !IsFinished)
				{
					Flow_m = value;
					ForceFlowLimits();
					// Likewise ignored here because the HeatingPower setter needs UseHeatingPower;
					// RecalculateRequired writes Data.HeatingPower instead.
					HeatingPower = CalculateHeatingPower();
					OnPropertyChanged("Flow");
					OnPropertyChanged("Flow_lh");
					OnPropertyChanged("CanFinish");
				}
			}
		}

		public double Flow_lh
		{
			get
			{
				if(FlowFocused)
					return Flow_m * 3600.0;
				else 
					return Math.Round(Flow_m * 3600.0, Flow_MAX_DECIMALS_LH);
			}
			set
			{
				Flow = value / 3600.0;
			}
		}

		bool FlowFocused_m = false;
		public bool FlowFocused
		{
			get
			{
				return FlowFocused_m;
			}
			set
			{
				if (FlowFocused_m != value)
				{
					FlowFocused_m = value;
					OnPropertyChanged("Flow");
					OnPropertyChanged("Flow_lh");
				}
			}
		}


		bool PressureDropFocused_m = false;
		public double PressureDrop
		{
			get
			{
				if(PressureDropFocused)
					return Data.PressureDrop;
				else
					return Math.Round(Data.PressureDrop, PRESSURE_MAX_DECIMALS);
			}
			set
			{
				if (Data.PressureDrop != value && !IsFinished)
				{
					Data.PressureDrop = value;
					ForcePressureDropLimits();
					OnPropertyChanged("PressureDrop");
					OnPropertyChanged("PressureDrop_kPa");
					OnPropertyChanged("CanFinish");
				}
			}
		}

		public double PressureDrop_kPa
		{
			get
			{
				if(PressureDropFocused)
					return Data.PressureDrop / WaterDensity;
				else
					return Math.Round(Data.PressureDrop / WaterDensity, PRESSURE_MAX_DECIMALS_KPA);
			}
			set
			{
				PressureDrop = value * WaterDensity;
			}
		}
		public bool PressureDropFocused
		{
			get
			{
				return PressureDropFocused_m;
			}
			set
			{
				if (PressureDropFocused_m != value)
				{
					PressureDropFocused_m = value;
					OnPropertyChanged("PressureDrop");
					OnPropertyChanged("PressureDrop_kPa");
				}
			}
		}

		double LiquidSpecificHeatCapacity_m;
		public double LiquidSpecificHeatCapacity
		{
			get
			{
				return LiquidSpecificHeatCapacity_m;
			}
			private set
			{
				if (LiquidSpecificHeatCapacity_m != value && !IsFinished)
				{
					LiquidSpecificHeatCapacity_m = value;
				}
			}
		}
		
		double LiquidDensity_m;
		public double LiquidDensity
		{
			get
			{
				return LiquidDensity_m;
			}
			private set
			{
				if (LiquidDensity_m != value && !IsFinished)
				{
					LiquidDensity_m = value;
				}
			}
		}

		public bool UseTemperatureByPart
		{
			get
			{
				return Data.UseTemperatureByPart;
			}
			set
			{
				if (Data.UseTemperatureByPart != value && !IsFinished)
				{
					Data.UseTemperatureByPart = value;

					if (!Data.UseTemperatureByPart)
						DeltaT = SystemDeltaT;

					OnPropertyChanged("UseTemperatureByPart");
					OnPropertyChanged("UseGivenTempDiff");
				}
			}
		}

		bool DeltaTFocused_m = false;
		public bool DeltaTFocused
		{
			get
			{
				return DeltaTFocused_m;
			}
			set
			{
				if (DeltaTFocused_m != value)
				{
					DeltaTFocused_m = value;
					OnPropertyChanged("DeltaT");
				}
			}
		}
		public double DeltaT
		{
			get
			{
				if (DeltaTFocused)
					return Data.DeltaT;
				else
					return Math.Round(Data.DeltaT, DeltaT_MAX_DECIMALS);
					
			}
			set
			{
				// A negative input such as -5 is stored as 5. Zero becomes 0.001 through
				// ForceDeltaTLimits, since 0 is below DeltaTMin.
				value = Math.Abs(value);

				if (Data.DeltaT != value && !IsFinished)
				{
					Data.DeltaT = value;
					ForceDeltaTLimits();
					OnPropertyChanged("DeltaT");
				}
			}
		}

		double SystemDeltaT_m;
		public double SystemDeltaT
		{
			get
			{
				return SystemDeltaT_m;
			}
			private set
			{
				value = Math.Abs(value);

				if (SystemDeltaT_m != value && !IsFinished)
				{
					SystemDeltaT_m = value;
					// The system difference is copied only while the part does not use its own
					// value.
					if (!UseTemperatureByPart)
					{
						DeltaT = SystemDeltaT_m;
					}
				}
			}
		}

		/// <summary>
		/// This runs on the background loop, under recalculationLock. It recomputes whichever value
		/// is not the input, so edits made through the setters show up within one cycle.
		/// </summary>
		void RecalculateRequired()
		{
			if (!IsFinished)
			{
				if (UseHeatingPower)
				{
					// Without a usable density, heat capacity or ΔT the flow is shown as 0, which
					// IsValid then rejects.
					if (CanCalculateFlow())
						Flow_m = CalculateFlow();
					else
						Flow_m = 0.0;

					OnPropertyChanged("Flow");
					OnPropertyChanged("Flow_lh");
				}
				else
				{
					Data.HeatingPower = CalculateHeatingPower();
					OnPropertyChanged("HeatingPower");
				}

				// RaiseCanExecuteChanged is queued onto the UI thread so the Finish button's
				// enabled state follows IsValid on every pass.
				dispatcher.BeginInvoke(new Action(()=> 	FinishCommand.RaiseCanExecuteChanged()));
				OnPropertyChanged("CanFinish");
			}
		}

		bool CanCalculateFlow()
		{
			// This uses the stored difference, not the DeltaT property that is rounded to 0
			// decimals while the field is unfocused, so a difference of 0.4 still gives a flow.
			return LiquidDensity > 0.0 && LiquidSpecificHeatCapacity > 0.0 && Data.DeltaT > 0.0;
		}

		double CalculateFlow()
		{
			// Example: 8368 / (1000 × 4.184 × 2) = 1.
			return Data.HeatingPower / (LiquidDensity * LiquidSpecificHeatCapacity * Data.DeltaT);
		}

		double CalculateHeatingPower()
		{
			// This is the inverse of CalculateFlow: a flow of 1 with water and ΔT 2 gives 8368.
			return Flow_m * LiquidDensity * LiquidSpecificHeatCapacity * Data.DeltaT;
		}

		public bool IsValid()
		{
			bool valid = true;
			
			valid &= Data.HeatingPower > 0;
			valid &= Data.PressureDrop > 0;
			valid &= Flow_m > 0;

			valid &= Data.DeltaT >= DeltaTMin && Data.DeltaT <= DeltaTMax;

			// Stored and recomputed values must agree to six decimals, so data that a pass has not
			// yet brought into line is rejected.
			valid = valid && CanCalculateFlow() && Math.Round(Flow_m, MAX_DECIMALS) == Math.Round(CalculateFlow(), MAX_DECIMALS);
			valid = valid && Math.Round(Data.HeatingPower, MAX_DECIMALS) == Math.Round(CalculateHeatingPower(), MAX_DECIMALS);

			return valid;
		}

		/// <summary>
		/// Used as the fallback when the system has no liquid. WaterDensity also serves as the
		/// factor of 1000 in the heat capacity and kPa conversions.
		/// </summary>
		const double WaterSpecificHeatCapacity = 4.184;
		const double WaterDensity = 1000.0;

		const int MAX_DECIMALS = 6;
		const int Flow_MAX_DECIMALS = 4;
		const int Flow_MAX_DECIMALS_LH = 1;
		const int HEATING_POWER_MAX_DECIMALS = 0;
		const int PRESSURE_MAX_DECIMALS = 3;
		const int PRESSURE_MAX_DECIMALS_KPA = 3;
		const int DeltaT_MAX_DECIMALS = 0;

		const double DeltaTMin = 0.001;
		const double DeltaTMax = 999.0;

		const double HeatingPowerMin = 1.0;
		const double HeatingPowerMax = 10000000000;

		const double PressureDropMin = 0.0;
		const double PressureDropMax = 10000000000;

		const double FlowMin = 0.0;
		const double FlowMax = 10000000000;

		/// <summary>
		/// This clamps in place after a setter has written the raw value; 0.5 becomes 1.
		/// </summary>
		void ForceHeatingPowerLimits()
		{
			if (Data.HeatingPower < HeatingPowerMin)
				Data.HeatingPower = HeatingPowerMin;
			else if (Data.HeatingPower > HeatingPowerMax)
				Data.HeatingPower = HeatingPowerMax;
		}

		void ForcePressureDropLimits()
		{
			if (Data.PressureDrop < PressureDropMin)
				Data.PressureDrop = PressureDropMin;
			else if (Data.PressureDrop > PressureDropMax)
				Data.PressureDrop = PressureDropMax;
		}

		void ForceDeltaTLimits()
		{
			if (Data.DeltaT < DeltaTMin)
				Data.DeltaT = DeltaTMin;
			else if (Data.DeltaT > DeltaTMax)
				Data.DeltaT = DeltaTMax;
		}

		void ForceFlowLimits()
		{
			if (Flow_m < FlowMin)
				Flow_m = FlowMin;
			else if (Flow_m > FlowMax)
				Flow_m = FlowMax;
		}

		[Obsolete]
		public string TemperatureDifferenceText
		{
			get
			{
				if (UseTemperatureByPart)
					return "User given temperature difference";
				else
					return "System temperature difference";
			}
		}
		/// <summary>
		/// UseHeatingPowerIsChecked and UseFlowIsChecked form a radio pair bound to opposite sides
		/// of UseHeatingPower.
		/// </summary>
		public bool UseHeatingPowerIsChecked
		{
			get
			{
				return UseHeatingPower;
			}
			set
			{
				UseHeatingPower = value;
			}
		}

		public bool UseFlowIsChecked
		{
			get
			{
				return !UseHeatingPower;
			}
			set
			{
				UseHeatingPower = !value;
			}
		}

		public bool UseGivenTempDiff
		{
			get
			{
				return UseTemperatureByPart;
			}
			set
			{
				UseTemperatureByPart = value;
			}
		}

		public delegate void OnFinishedEventHandler(object sender);

		event OnFinishedEventHandler OnFinishedEvent_m;
		public event OnFinishedEventHandler OnFinishedEvent
		{
			add
			{
				OnFinishedEvent_m += value;
			}
			remove
			{
				OnFinishedEvent_m -= value;
			}
		}
		/// <summary>
		/// Subscribers run synchronously on the calling thread.
		/// </summary>
		public void OnFinished()
		{
			if (OnFinishedEvent_m != null)
				OnFinishedEvent_m(this);
		}

		public bool IsFinished { get; private set; }

		bool FinishCanExecute(object parameter)
		{
			return !IsFinished && !IsCancelled && IsValid();
		}

		void FinishExecute(object parameter)
		{
			// Taking the lock waits for any running recalculation pass to end, so no pass writes
			// Data after IsFinished is set.
			lock (recalculationLock)
			{
				IsFinished = true;

				// When the system difference is used, the returned data carries 0 instead of a
				// copied value.
				if (!Data.UseTemperatureByPart)
					Data.DeltaT = 0.0;
			}

			// The loop may already be waiting out its 100 ms; it exits on its next check.
			doPeriodicRecalculationCancellationTokenSource.Cancel();

			OnFinished();
		}

		RelayCommand FinishCommand_m = null;
		public RelayCommand FinishCommand
		{
			get
			{
				if (FinishCommand_m == null)
				{
					// Created on first access; RecalculateRequired reads this same instance to
					// refresh its enabled state.
					FinishCommand_m = new RelayCommand(FinishCanExecute, FinishExecute);
				}
				return FinishCommand_m;
			}
		}

		public bool CanCancel { get; private set; }

		public Visibility CancelVisibility
		{
			get
			{
				if (CanCancel)
					return Visibility.Visible;
				else
					return Visibility.Collapsed;
			}
		}

		public bool IsCancelled { get; private set; }

		bool CancelCanExecute(object parameter)
		{
			return !IsFinished && !IsCancelled && CanCancel;
		}

		/// <summary>
		/// Setting IsFinished as well makes every guarded setter ignore further input, and GetData
		/// returns null because IsCancelled is set.
		/// </summary>
		void CancelExecute(object parameter)
		{
			IsFinished = true;
			IsCancelled = true;

			doPeriodicRecalculationCancellationTokenSource.Cancel();

			OnFinished();
		}

		RelayCommand CancelCommand_m = null;
		public RelayCommand CancelCommand
		{
			get
			{
				if (CancelCommand_m == null)
				{
					CancelCommand_m = new RelayCommand(CancelCanExecute, CancelExecute);
				}
				return CancelCommand_m;
			}
		}
	}
}
