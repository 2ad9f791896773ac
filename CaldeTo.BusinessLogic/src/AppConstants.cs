/*
 * Holds the add-in's fixed names, command strings and registry location, plus static helpers that
 * resolve paths and settings at run time. The path helpers build folders under the user's local
 * data folder and the temp folder, and create those folders on demand. The registry getters check
 * the current user first, then the machine, then fall back to a built-in default. The menu file
 * lookup tries three install locations in turn. The MagiCAD queries and the version formatter go
 * through the shared MagiComUtils instance.
 */
using System;
using System.Text;
using System.IO;

using Welvidor.Utils;
using Welvidor.ACADUtils;

using Microsoft.Win32;

using ApplicationException = Welvidor.Utils.ApplicationException;

namespace CaldeTo.BusinessLogic
{
    /// <summary>
    /// Names, commands and settings locations shared by the whole add-in, together with helpers
    /// that turn them into concrete paths and values.
    /// </summary>
    public static class AppConstants
    {
        // COMMON CONSTANTS
        public const string ApplicationName = "LK Systems Manifold Selection";
        public const string XDataApplicationName = "CaldeTo";                     // XDATA Application name
        public const string XDataVariableName = "CaldeToData";                    // XDATA Variable name for JSON data
        public const string MagiCAD_CustomPartType = "CaldeTo";                   // MagiCAD CustomPart application name
        public const string PipeSeriesQPDDatabase = "LK_Systems_pipes.qpd";
        public const string PipeSerieName_LK_PEX = "LK PE-X Universal";
        public const string Application_CUIX_Filename = "CaldeToMagi.cuix";
        public const string AutoCAD_DefaultLayer = "0";                             // AutoCAD default layer name
        public const string MagiCAD_Manufacturer = "LK Systems";
        public const string RegistrySettings = "Software\\LK Systems\\Manifold Selection\\General\\Settings";
        public const string MinInstallationHeight_mm = "250";
        public const string ACAD_Command_PotableWater = "LKSYPW";
        public const string ACAD_Command_HeatingCooling = "LKSYHC";
        public const string ACAD_Command_FloorHeating = "LKSYFH";
        public const string ACAD_Command_FloorHeatingCalcData = "LKSYFHD";

        public const string ACAD_Command_BOM = "LKSYBOM";

        // CONSTANTS FOR MC QPD LOADING:
        public const int MagiCADMinVersionForManifoldCalcData = 20161100;

        /// <summary>
        /// Converts int value of MagiCAD version to string (20161100 => 2016.11)
        /// </summary>
        public static string GetMagiCADVersionAsString(int ver)
        {
            // Only eight-digit values are accepted, so negative numbers and longer or shorter ints
            // throw. For 20180300 the first six digits give "201803", and inserting a dot at index
            // 4 gives "2018.03".
            string ret = ver.ToString();
            if (8 != ret.Length)
                throw new Exception("Bad MagiCAD version from COM.");
            ret = ret.Substring(0, 6);
            ret = ret.Insert(4, ".");
            return ret;
        }

        public static string GetApplicationNameVersion()
        {
            return String.Format("{0} {1}", ApplicationName, GetApplicationVersion());
        }

        public static string GetApplicationVersion()
        {
            Version ver = InstallationInfo.GetInstance().GetApplicationVersion();

            return String.Format("{0}.{1}.{2}", ver.Major, ver.Minor, ver.Build);
        }

        public static string GetApplicationLocalDataFilePath(string filename)
        {
            StringBuilder sb = new StringBuilder();
            // The folder is the user's LocalApplicationData plus ApplicationName, and it is
            // created here if it is missing.
            sb.Append(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
            sb.Append(@"\");
            sb.Append(ApplicationName);

            // DIRECTORY
            try
            {
                if (false == Directory.Exists(sb.ToString()))
                    Directory.CreateDirectory(sb.ToString());
            }
            catch (Exception ex)
            {
                // Any directory failure is re-thrown as the utility ApplicationException, carrying
                // only the original message.
                throw new ApplicationException(ex.Message);
            }

            // A null or empty filename returns the folder path itself, with no trailing separator.
            if (false == String.IsNullOrEmpty(filename))
            {
                sb.Append(@"\");
                sb.Append(filename);
            }

            return sb.ToString();
        }

        public static bool IsMagiCADLoaded()
        {
            return MagiComUtils.GetMagiComUtilsInstance().IsMagiCADLoaded();
        }

        public static int GetMagiCADVersion()
        {
            return MagiComUtils.GetMagiComUtilsInstance().GetVersion();
        }

        /// <summary>
        /// Returns the path of the given file in the folder above the installation directory
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static string GetDebugModeCuixFilePath(string filename)
        {
            // The path is left relative with "..", and its existence is not checked.
            return InstallationInfo.GetInstance().GetInstallationDirectory() + @"\..\" + filename;
        }

        public static string GetCUIXFilePath()
        {
            // The lookup order is CommonApplicationData, then ProgramFiles, then the folder above
            // the installation directory. Only the first two are tested with File.Exists, so the
            // last result may name a file that does not exist.
            string cuixFile = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            cuixFile = Path.Combine(cuixFile, ApplicationName + @"\" + Application_CUIX_Filename);
            if (!File.Exists(cuixFile))
            {
                cuixFile = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                cuixFile = Path.Combine(cuixFile, ApplicationName + @"\" + Application_CUIX_Filename);
                if (!File.Exists(cuixFile))
                {
                    cuixFile = AppConstants.GetDebugModeCuixFilePath(AppConstants.Application_CUIX_Filename);
                }
            }
            return cuixFile;
        }

        public static string GetServerURL()
        {
            string serverUrl = null;

            // 1. FIRST TRY: HKEY_CURRENT_USER
            try
            {
                // Registry.GetValue returns null when the key is missing and "" when the value is
                // missing. A value of another type makes the cast throw, and that error is
                // swallowed so the next source is tried.
                serverUrl = (string)Registry.GetValue("HKEY_CURRENT_USER\\" + AppConstants.RegistrySettings,
                    "ServerUrl", "");
            }
            catch
            {
                // Do nothing. Just use default value.
            }

            // 2. IF NIT FOUND THEN TRY: HKEY_LOCAL_MACHINE
            if (String.IsNullOrEmpty(serverUrl))
            {
                // The machine-wide setting is read only when the per-user value is missing or
                // empty.
                try
                {
                    serverUrl = (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\" + AppConstants.RegistrySettings,
                        "ServerUrl", "");
                }
                catch
                {
                    // Do nothing. Just use default value.
                }
            }

            // When neither hive supplies a value, a fixed localhost address is used.
            if (String.IsNullOrEmpty(serverUrl))
                serverUrl = "http://localhost/lk";
            return serverUrl;
        }

        public static string GetServerDownloadPath()
        {
            string downloadPath = null;

            // 1. FIRST TRY: HKEY_CURRENT_USER
            try
            {
                // This uses the same current-user-then-machine lookup as GetServerURL, with its
                // own default.
                downloadPath = (string)Registry.GetValue("HKEY_CURRENT_USER\\" + AppConstants.RegistrySettings,
                    "DownloadPath", "");
            }
            catch
            {
                // Do nothing. Just use default value.
            }

            // 2. IF NIT FOUND THEN TRY: HKEY_LOCAL_MACHINE
            if (String.IsNullOrEmpty(downloadPath))
            {
                try
                {
                    downloadPath = (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\" + AppConstants.RegistrySettings,
                        "DownloadPath", "");
                }
                catch
                {
                    // Do nothing. Just use default value.
                }
            }

            // The default is a relative server path, not a local folder.
            if (String.IsNullOrEmpty(downloadPath))
                downloadPath = "/TempFiles/";
            return downloadPath;
        }

        public static string GetApplicationTempFilePath(string FileName)
        {
            // All temp files share one subfolder of the system temp path, which is also the folder
            // that ApplicationTempFilesClear empties.
            string tempFilesDir = Path.GetTempPath() + "CaldeTo";
            try
            {
                if (false == Directory.Exists(tempFilesDir))
                    Directory.CreateDirectory(tempFilesDir);
            }
            catch (System.Exception)
            {
                // If the folder cannot be created, an empty string is returned instead of an
                // exception, so callers must check for "".
                return "";
            }
            return tempFilesDir + "\\" + FileName;
        }

        public static void ApplicationTempFilesClear()
        {
            string tempFilesDir = Path.GetTempPath() + "CaldeTo";
            if (Directory.Exists(tempFilesDir))
            {
                // Files that another process still holds open are left in place for a later clear.
                foreach (string file in Directory.GetFiles(tempFilesDir))
                {
                    if (!IsFileLocked(new FileInfo(file)))
                        File.Delete(file);
                }
            }
        }

        static bool IsFileLocked(FileInfo file)
        {
            FileStream stream = null;
            try
            {
                // Opening for read-write with FileShare.None fails if any other handle is open.
                // The stream is closed right away in finally so that this check does not itself
                // keep the file locked.
                stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException)
            {
                // Only IOException counts as locked. Other exceptions from Open, such as access
                // denied, reach the caller.
                return true;
            }
            finally
            {
                if (stream != null) stream.Close();
            }
            return false;
        }

    }
}
