/*
 * Shows an exception's message in a message box titled with the application name and version;
 * callers use the static method, and instances hold no state.
 */
using System;
using System.Windows;
using CaldeTo.BusinessLogic;
using Welvidor.ACADUtils.Data;

namespace CaldeTo.UI
{
    /// <summary>
    /// Error Handler summary description.
    /// </summary>
    public class ErrorHandler
    {
        #region Constructor
        public ErrorHandler() {

        }

        public static void ShowErrorMessage(Exception ex)
        {
            MessageBox.Show(ex.Message, AppConstants.GetApplicationNameVersion());
        }

        #endregion
    }
}
