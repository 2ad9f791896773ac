// Stand-in for the MagiCAD plug-in framework (not MagiCAD): only the members that the plug-in calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using MagiCAD.Plugins.Common;
using MagiCAD.Plugins.Models;

namespace MagiCAD.Plugins.Common
{
    public class PlatformSettings
    {
        public static PlatformSettings Set(string settings) => new PlatformSettings();
    }
}

namespace MagiCAD.Plugins.Models
{
    /// <summary>
    /// Who the plug-in is, for MagiCAD's cloud services; the stand-in signs in nowhere.
    /// </summary>
    public class CustomerData
    {
        public static CustomerData CreateCustomerData(string customerName, string platformInterfaceIdentifier, string pluginName, string pluginVersion,
            string applicationId, string platformInterfaceName, string platformInterfaceId, string clientId, string clientKey) => new CustomerData();
    }
}

namespace MagiCAD.Plugins.Updater
{
    public enum UpdateType { mcaca }

    /// <summary>
    /// The stand-in knows of no newer version.
    /// </summary>
    public class Updater
    {
        public Updater(string pluginFolder, string updateType, string pluginName, string productName, bool silent) { }
    }
}

namespace MagiCAD.Plugins.Application
{
    public class BasePluginApplication
    {
        public PlatformSettings PlatformSettings { get; set; }
        public CustomerData CustomerData { get; set; }

        /// <summary>
        /// True when an update was found and is being installed: the stand-in finds none.
        /// </summary>
        protected bool CheckForUpdates(MagiCAD.Plugins.Updater.Updater updater) => false;

        protected string GetAssemblyPluginVersion<T>() => typeof(T).Assembly.GetName().Version.ToString();
        protected string GetApplicationId<T>() => typeof(T).Assembly.GetName().Name;
        protected string GetClientId<T>() => string.Empty;
        protected string GetClientKey<T>() => string.Empty;
    }
}

namespace MagiCAD.Plugins.CAD.Ribbon
{
    public class RibbonCommand
    {
        public RibbonCommand(string commandName, string id, string text, string description, string toolTip, Bitmap largeImage, Bitmap smallImage, Bitmap logo)
        {
            CommandName = commandName;
            Text = text;
        }

        public string CommandName { get; }
        public string Text { get; }
    }

    public class Ribbon
    {
        public List<RibbonCommand> Commands { get; set; }
    }

    /// <summary>
    /// Shows the ribbon as lines of text: each button's command and text.
    /// </summary>
    public class RibbonApplication
    {
        private readonly Ribbon ribbon;
        public RibbonApplication(Ribbon ribbon) { this.ribbon = ribbon; }

        public void CreateRibbon()
        {
            foreach (RibbonCommand command in ribbon.Commands)
                Console.WriteLine("[ribbon] " + command.CommandName + ": " + command.Text);
        }
    }
}

namespace MagiCAD.Plugins.MagiCOM
{
    public class MagiComUtils
    {
        private static readonly MagiComUtils instance = new MagiComUtils();
        public static MagiComUtils GetMagiComUtilsInstance() => instance;

        /// <summary>
        /// The host platform's settings as XML.
        /// </summary>
        public string ReadPlatformSettings() => "<PlatformSettings Platform=\"AutoCAD\" Units=\"mm\" />";
    }

    /// <summary>
    /// Hands out the running server of a ProgId: one instance of the class of that full name.
    /// </summary>
    public static class MagiActiveObject
    {
        private static readonly Dictionary<string, object> running = new Dictionary<string, object>();

        public static object Get(string progId)
        {
            lock (running)
            {
                if (!running.TryGetValue(progId, out object server))
                    running[progId] = server = Activator.CreateInstance(Type.GetType(progId, true));
                return server;
            }
        }
    }
}
