/*
 * Window that builds a manifold model for a command, shows an embedded web browser pointed at the
 * model's server URL beside system and pipe-series selectors, and installs the product on request.
 * InitializeData must run before InitializeWindow, because the window reads the model's systems,
 * pipe series and stored settings. The install button validates the form into the model, closes
 * the window, saves settings, optionally asks for floor-heating calculation data through
 * CalcDataDialog, then installs and reports. Setup failures go through ErrorHandler and make the
 * setup method return false; install failures appear in message boxes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using CaldeTo.BusinessLogic;
using Welvidor.ACADUtils;
using Welvidor.ACADUtils.Data;
using Welvidor.Utils;

namespace CaldeTo.UI
{
    /// <summary>
    /// Interaction logic for CaldeToBrowser.xaml
    /// </summary>
    public partial class CaldeToBrowser : Window
    {
        #region Fields

        /// <summary>
        /// Created by InitializeData; null until then, and every other member dereferences it.
        /// </summary>
        protected CaldeToModel data = null;		
        private System.Windows.Forms.WebBrowser browser = null;
        #endregion

        #region Constructor
        public CaldeToBrowser()
        {
        }

        public bool InitializeData(string CommandName)
        {
            bool bRet = false;
            try {
                // Only the floor-heating command name gets a FloorHeating model; any other name
                // falls through to PotableWater.
                if(CommandName == AppConstants.ACAD_Command_FloorHeating) 
                    data = new FloorHeating(CommandName);
                else 
                    data = new PotableWater(CommandName);
                data.LoadSettings();
                bRet = true;
            }
            catch (Exception ex) {
                // Only the message of the caught exception is passed on.
                ErrorHandler.ShowErrorMessage(new Exception(ex.Message));
            }
            return bRet;
        }

        public bool InitializeWindow()
        {
            bool bRet = false;
            try
            {
                // Named controls such as DlgGrid and the combo boxes exist only after this call,
                // so nothing may touch them before InitializeWindow.
                InitializeComponent();
                WindowsFormsHost host = new WindowsFormsHost();
                
                browser = new System.Windows.Forms.WebBrowser();
                host.Child = browser;
                // Drag-and-drop, the context menu, script error dialogs and browser shortcuts are
                // all turned off for the embedded page.
                browser.AllowWebBrowserDrop = false;
                browser.IsWebBrowserContextMenuEnabled = false;
                browser.ScriptErrorsSuppressed = true;
                browser.WebBrowserShortcutsEnabled = false;

                DlgGrid.Children.Add(host);
                this.MCSystemCB.ItemsSource = data.MCSystems;
                MCSystemCB.DisplayMemberPath = "Title";
                MCSystemCB.SelectedValuePath = "ID";
                MCSystemCB.SelectedValue = data.MCSystemID;
                // Only pipe series whose user code contains one of three fixed substrings are
                // offered.
                this.PipeSerieCB.ItemsSource = data.MCPipeSeries.Where(sr => sr.UserCode.Contains("LK PE-Xa") || sr.UserCode.Contains("LKPAL A") || sr.UserCode.Contains("LKPEX RiR")).ToList();
                PipeSerieCB.DisplayMemberPath = "Title";
                PipeSerieCB.SelectedValuePath = "ID";
                PipeSerieCB.SelectedValue = data.MCPipeSerieID;
                InstallationHeightTB.Text = data.InstallationHeight_mm.ToString();
                UserCodeTB.Text = data.UserCode;
                DescriptionTB.Text = data.Description;
                System.Uri uri = new Uri(data.GetServerURL());
                // No target frame and no post data are sent; the extra header declares
                // form-encoded content.
                browser.Navigate(uri, string.Empty, null, "Content-Type: application/x-www-form-urlencoded");
                bRet = true;
            }
            catch (Exception ex) {
                ErrorHandler.ShowErrorMessage(new Exception(ex.Message));
            }
            return bRet;
        }
        #endregion

        #region Evenement Handler

        private void InstallB_Click(object sender, RoutedEventArgs e)
        {
            try {
                // Checks run in order and stop at the first failure, whose message the catch below
                // shows; values accepted before that point are already written into the model.
                data.ImportProduct();
                if (!(data.HasSupply() || data.HasReturn()))
                    throw new Welvidor.Utils.ApplicationException("Manifolds are not selected");
                if (this.MCSystemCB.SelectedValue != null) {
                    data.MCSystemID = MCSystemCB.SelectedValue.ToString();
                }
                else
                    throw new Welvidor.Utils.ApplicationException("MagiCAD system is not selected");
                // A pipe series is required only when the model reports a pipe.
                if (data.HasPipe()) {
                    if (PipeSerieCB.SelectedValue != null)
                        data.MCPipeSerieID = PipeSerieCB.SelectedValue.ToString();
                    else
                        throw new Welvidor.Utils.ApplicationException("Pipe serie is not selected");
                }
                // TryParse writes straight into the model field, so a failed parse leaves it at 0.
                // For example, with a minimum of 100, entering 80 stops the install with that
                // minimum in the message.
                if (!double.TryParse(InstallationHeightTB.Text, out data.InstallationHeight_mm))
                    throw new Welvidor.Utils.ApplicationException("Please, enter the installation height");
                else
                {
                    // check installation height
                    if (data.InstallationHeight_mm < data.GetMinInstallationHeight_mm())
                        throw new Welvidor.Utils.ApplicationException($"The minimun installation height is {data.GetMinInstallationHeight_mm()} mm");
                }
                if (!String.IsNullOrEmpty(UserCodeTB.Text))
                {
                    // check manifold exists
                    if (data.IsUserCodeInUse(UserCodeTB.Text))
                    {
                        var result = System.Windows.MessageBox.Show("The manifold with this user code already exists.\rDo you want to replace existing manifold?", AppConstants.GetApplicationNameVersion(), MessageBoxButton.YesNo);
                        // Declining the replace prompt returns silently, with the window still
                        // open.
                        if (result != MessageBoxResult.Yes)
                            return;
                    }
                    data.UserCode = UserCodeTB.Text;
                }
                else
                    throw new Welvidor.Utils.ApplicationException("User code can not be empty");

                // An empty description keeps whatever description the model already holds.
                if (!String.IsNullOrEmpty(DescriptionTB.Text))
                    data.Description = DescriptionTB.Text;

                // The window closes before settings are saved and the product is installed, so
                // later failures are reported after it has gone.
                Close();

                data.SaveSettings();
				
				// Calculation data is asked for only on floor heating with a MagiCAD version
				// of at least the minimum for calculation data; a null result from the dialog means the user
				// cancelled and installation stops.
				if (AppConstants.GetMagiCADVersion() >= AppConstants.MagiCADMinVersionForManifoldCalcData && data is FloorHeating)
				{
					var floorHeatingData = data as FloorHeating;
					// If the selected system is not a heating system, the cast yields null and
					// installation stops with the missing-data error.
					var heatingSystem = floorHeatingData.GetSelectedMagiCADSystem() as MagiProjHeatingSystem;
					if (heatingSystem != null)
					{
						floorHeatingData.PredefinedCalcData = GetFloorHeatingManifoldPredefinedCalculationData(heatingSystem);
						if (floorHeatingData.PredefinedCalcData == null)
							throw new Exception("Install has been canceled.");
					}
					else
					{
						throw new Exception("Heating system data is missing.");
					}
				}
				
                // Statistics and the post-installation message follow only a successful install;
                // an empty message shows nothing.
                if (data.InstallProduct()) {
                    data.AddPluginStatistics();
					
					string message = data.GetPostInstallationMessage();
					if (!String.IsNullOrEmpty(message))
					{
						System.Windows.MessageBox.Show(message,AppConstants.GetApplicationNameVersion());
					}
				}
            }
            catch (MagiCOMException ex) {
                // COM errors get a prefix; every other exception shows its message unchanged.
                System.Windows.MessageBox.Show("Error calling MagiCAD COM: " + ex.Message, AppConstants.GetApplicationNameVersion());					
            }
            catch (Exception ex) {
                System.Windows.MessageBox.Show(ex.Message, AppConstants.GetApplicationNameVersion());					
			}
        }
		
		/// <summary>
		/// Opens a dialog with no preset data and blocks until it closes; null means the user
		/// cancelled.
		/// </summary>
		private ManifoldPredefinedCalcData GetFloorHeatingManifoldPredefinedCalculationData(MagiProjHeatingSystem system)
		{
			var dialog = new CalcDataDialog(system);
			return dialog.GetCalcData();			
		}

        private void CancelB_Click(object sender, RoutedEventArgs e) {
            Close();
        }

        #endregion
    }
}
