/*
 * Reports facts about the running application: the directory and version of the entry assembly,
 * and whether the process is 32- or 64-bit. One shared instance is created lazily under a lock.
 * Each call looks up the entry assembly again. When the runtime reports none, it falls back to the
 * assembly that called GetEntryAssembly.
 */
using System;

namespace Welvidor.Utils
{
    public class InstallationInfo
    {
        private static object lockobject = new Object();

        private static InstallationInfo INSTANCE = null;
        
        public static InstallationInfo GetInstance()
        {
            // The outer check skips the lock once the instance exists. The inner check stops two
            // threads that both passed the outer check from each building one.
            if( INSTANCE == null )
            {
                lock( lockobject )
                {
                    if( INSTANCE == null )
                        INSTANCE = new InstallationInfo();
                }
            }
            
            return INSTANCE;
        }

        public static System.Reflection.Assembly GetEntryAssembly()
        {
            System.Reflection.Assembly entryAssembly = System.Reflection.Assembly.GetEntryAssembly();
            
            if( entryAssembly == null )
                entryAssembly = System.Reflection.Assembly.GetCallingAssembly();

            return entryAssembly;
        }
        
        private string GetEntryApplicationPath()
        {
            if( GetEntryAssembly() != null )
            {
                // CodeBase is a file URI, not a plain path, so it is parsed and its path part
                // taken.
                string sourcePath = GetEntryAssembly().CodeBase;
                UriBuilder uri = new UriBuilder(sourcePath);
                // Unescaping turns escapes such as %20 back into spaces before the path is used.
                return Uri.UnescapeDataString(uri.Path);
            }
            
            throw new Exception("Can not get entry assembly.");
        }
        
        public string GetInstallationDirectory()
        {
            return System.IO.Path.GetDirectoryName(GetEntryApplicationPath());
        }
        
        public int GetPEArchitecture()
        {
            // Gives the bitness of the current process, not of the operating system.
            return IntPtr.Size == 8 ? 64 : 32;
        }
        
        public Version GetApplicationVersion()
        {
            if( GetEntryAssembly() != null )
                return GetEntryAssembly().GetName().Version;
            
            return new Version("0.0.0.0");
        }
    }
}
