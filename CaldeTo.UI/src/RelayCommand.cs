using System;
using System.Windows.Input;

namespace CaldeTo.UI
{
	/// <summary>
	/// A command that runs the view model's execute function when its can-execute function allows
	/// it; the view model tells when that may have changed.
	/// </summary>
	public class RelayCommand : ICommand
	{
		private readonly Func<object, bool> canExecute;

		private readonly Action<object> execute;

		public RelayCommand(Func<object, bool> canExecute, Action<object> execute)
		{
			this.canExecute = canExecute;
			this.execute = execute;
		}

		public event EventHandler CanExecuteChanged;

		public bool CanExecute(object parameter)
		{
			return canExecute(parameter);
		}

		public void Execute(object parameter)
		{
			execute(parameter);
		}

		public void RaiseCanExecuteChanged()
		{
			CanExecuteChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}
