/*
 * Registers five AutoCAD commands and builds a ribbon with one button for each. The constructor
 * stores platform settings and customer data. Initialize then builds the ribbon, whose buttons
 * reuse the command strings that the CommandMethod attributes register. Each command first asks
 * the shared updater whether to stop. It then opens a browser window for the command, copies a
 * material list, or updates floor-heating calculation data. Any exception in a command ends in a
 * message box titled with the application name and version, so nothing is thrown back into
 * AutoCAD.
 */
using Autodesk.AutoCAD.Runtime;
using MagiCAD.Plugins.Application;
using MagiCAD.Plugins.Common;
using MagiCAD.Plugins.MagiCOM;
using MagiCAD.Plugins.CAD.Ribbon;
using MagiCAD.Plugins.Models;
using MagiCAD.Plugins.Updater;
using System.Reflection;
using System.Collections.Generic;
using Container = Autodesk.AutoCAD.DatabaseServices.DBDictionary;
using System;
using System.Windows;
using Drawing = System.Drawing;
using System.IO;
using CaldeTo.BusinessLogic;
using CaldeTo.ACADApplication.Properties;
using CaldeTo.UI;
using CaldeTo.UI.Logic;

namespace CaldeTo.ACADApplication
{
    public class ACADCommands : BasePluginApplication
    {
        /// <summary>
        /// The same display name goes to the updater and to the customer data.
        /// </summary>
        public const string PluginAppName = "LK Systems MagiCAD Cloud Plugin for AutoCAD";
        /// <summary>
        /// Each command string is used three times: as the AutoCAD command name, as the ribbon
        /// command, and, for the three manifold commands, as the argument to the browser's
        /// InitializeData.
        /// </summary>
        public const string CmdPotableWater = "LKSYPW";
        public const string CmdHeatingCooling = "LKSYHC";
        public const string CmdFloorHeating = "LKSYFH";
        public const string CmdBOM = "LKSYBOM";
        public const string CmdFloorHeatingCalcData = "LKSYFHD";
        /// <summary>
        /// Built once per instance from the folder holding this assembly, and shared by all five
        /// commands.
        /// </summary>
        private readonly Updater updater = new Updater(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), UpdateType.mcaca.ToString(), PluginAppName, "CaldeTo", true);
      
        public ACADCommands() 
        {
            // Settings are read and stored before SetCustomerData runs, in the same constructor.
            PlatformSettings = PlatformSettings.Set(MagiComUtils.GetMagiComUtilsInstance().ReadPlatformSettings());
            SetCustomerData();
        }

        public Assembly Loader { get; set; }

        #region Public functions

        public void Initialize()
        {
            // The ribbon is only created here, so it appears only once Initialize is called.
            CreatePluginRibbon();
        }

        public void Terminate()
        { }

        #endregion
        #region AutoCAD command methods

        /// <summary>
        /// This method can have any name as long as it is a public instance
        /// method, returns void, and takes no arguments.
        /// The CommandMethodAttribute can be applied any number of public instance methods 
        /// of a class deriving from IExtensionApplication like this one. Each of the 
        /// commands will become globally available in AutoCAD.
        /// </summary>

        #region Commands methods
        [CommandMethod(CmdPotableWater)]
        public void CommandManifoldPotableWater() // This method can have any name
        {
            try
            {
                // A true result ends the command before any other work, and no message is shown.
                if (CheckForUpdates(updater))
                    return;

                RunCaldeToBrowser(CmdPotableWater);
            }
            catch (System.Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message, AppConstants.GetApplicationNameVersion());
            }
        }

        [CommandMethod(CmdHeatingCooling)]
        public void CommandManifoldHeating() // This method can have any name
        {
            try
            {
                if (CheckForUpdates(updater))
                    return;

                RunCaldeToBrowser(CmdHeatingCooling);
            }
            catch (System.Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message, AppConstants.GetApplicationNameVersion());
            }
        }

        [CommandMethod(CmdFloorHeating)]
        public void CommandManifoldFloorHeating() // This method can have any name
        {
            try
            {
                if (CheckForUpdates(updater))
                    return;

                RunCaldeToBrowser(CmdFloorHeating);
            }
            catch (System.Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message, AppConstants.GetApplicationNameVersion());
            }
        }

        [CommandMethod(CmdBOM)]
        public void CommandBOM() 
        {
            try
            {
                if (CheckForUpdates(updater))
                    return;

                // A false result means nothing was copied, and the user is told that no LK
                // manifolds were selected.
                bool is_copied = ExportBOM.ExportBOMtoClipboard();
                System.Windows.MessageBox.Show((is_copied ? "LK material list is copied to clipboard" : "No LK manifolds selected"), AppConstants.GetApplicationNameVersion());
            }
            catch (System.Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message, AppConstants.GetApplicationNameVersion());
            }
        }
        
        [CommandMethod(CmdFloorHeatingCalcData)]
        public void CommandManifoldFloorHeatingCalcData()
        {
            try
            {
                if (CheckForUpdates(updater))
                    return;

                // Presence is checked before the version, so the version comparison only runs once
                // MagiCAD reports as loaded.
                if (!AppConstants.IsMagiCADLoaded())
                    throw new System.Exception("Please, load the MagiCAD and open the MagiCAD project.");

                // Any version below the minimum stops here before calculation data is touched.
                if (AppConstants.GetMagiCADVersion() < AppConstants.MagiCADMinVersionForManifoldCalcData)
                    throw new System.Exception(string.Format("For this operation the MagiCAD version {0} or higher is required.",
             AppConstants.GetMagiCADVersionAsString(AppConstants.MagiCADMinVersionForManifoldCalcData)));

                // Reached only after the update, presence and version checks have all passed.
                FHManifoldCalcDataUpdater.UpdateFHManifoldCalcData();
            }
            catch (System.Exception exception)
            {
                // Failures from either check above also land here, so the user sees their text in
                // the message box.
                System.Windows.MessageBox.Show(exception.Message, AppConstants.GetApplicationNameVersion());
            }
        }

        #endregion

        /// <summary>
        /// Each stage gates the next: data, then window, then Show and Focus. A false at either
        /// stage returns without a window and without any message, unlike the command handlers'
        /// exception path.
        /// </summary>
        private void RunCaldeToBrowser(string CommandName)
        {
            CaldeToBrowser caldeToBrowser = new CaldeToBrowser();

            if (caldeToBrowser != null)
            {
                if (caldeToBrowser.InitializeData(CommandName))
                {
                    if (caldeToBrowser.InitializeWindow())
                    {
                        caldeToBrowser.Show();
                        caldeToBrowser.Focus();
                    }
                }
            }
        }

        private void SetCustomerData()
        {
            // The argument order is fixed by CreateCustomerData; the version, application id,
            // client id and client key all come from base-class helpers keyed on this type.
            CustomerData = CustomerData.CreateCustomerData(
                "LK Systems",
                /* PlatformInterface1 Identifier */
                "00000000-0000-0000-0000-000000000000",
                PluginAppName,
                GetAssemblyPluginVersion<ACADCommands>(),
                GetApplicationId<ACADCommands>(),
                /* PlatformInterface1 Name */
                "LK Systems",
                /* PlatformInterface1 Id */
                "YOUR_PLATFORM_INTERFACE_ID",
                GetClientId<ACADCommands>(),
                GetClientKey<ACADCommands>());

        }

        private void CreatePluginRibbon()
        {
            var logo = Resources.customerLogoRibbon;
            // Each entry pairs a command string with its own id string and label. The same image
            // is passed for both image arguments, and every button carries the shared logo.
            var commands = new List<RibbonCommand>
            {
                new RibbonCommand(CmdPotableWater, "bb0630abf0104556bed6f395bdf356d1", "UNI potable water", string.Empty, string.Empty, Resources.PotableWater, Resources.PotableWater, logo),
                new RibbonCommand(CmdHeatingCooling, "bb0630abf0104556bed6f395bdf356d2", "UNI heating/cooling", string.Empty, string.Empty, Resources.HeatingCooling, Resources.HeatingCooling, logo),
                new RibbonCommand(CmdFloorHeating, "bb0630abf0104556bed6f395bdf356d3", "RF floor heating", string.Empty, string.Empty, Resources.FloorHeating, Resources.FloorHeating, logo),
                new RibbonCommand(CmdFloorHeatingCalcData, "bb0630abf0104556bed6f395bdf356d4", "FH calculation data", string.Empty, string.Empty, Resources.CalcData, Resources.CalcData, logo),
                new RibbonCommand(CmdBOM, "bb0630abf0104556bed6f395bdf356d5", "Material list", string.Empty, string.Empty, Resources.MaterialList, Resources.MaterialList, logo),
            };
            // The ribbon is wrapped in a RibbonApplication and only becomes visible after
            // CreateRibbon.
            var ribbon = new RibbonApplication(new Ribbon { Commands = commands });
            ribbon.CreateRibbon();
        }

        #endregion
    }
}
