using System;
using System.Windows.Input;

namespace WindowsDesktopClientWPF {
	/// <summary>
	/// ICommand for launching OTC.
	/// </summary>
	public class OpenOTCFormCommand : ICommand {
		/// <summary>
		/// Occurs when changes occur that affect whether or not the command should execute.
		/// </summary>
		public event EventHandler CanExecuteChanged;

		/// <summary>
		/// Launch OTC form by using Taskbar function "OTCMethod()".
		/// </summary>
		/// <param name="parameter">Object parameter, not used at all.</param>
		public void Execute(object parameter) {
			// This uses the same path as the tray menu item, so provisioning and PIN pad rules
			// apply. It creates the taskbar if none exists yet.
			Taskbar.GetTaskbar().OTCMethod();
		}

		/// <summary>
		/// Defines the method that determines whether the command can execute in its current state.
		/// </summary>
		/// <param name="parameter">Object parameter, not used at all.</param>
		/// <returns>Whether the command can execute.</returns>
		public bool CanExecute(object parameter) {
			// The command is always enabled because OTCMethod does its own checks.
			return true;
		}
	}
}
