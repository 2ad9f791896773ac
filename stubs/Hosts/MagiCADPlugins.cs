// Stand-in for the MagiCAD plug-in framework (not MagiCAD): only the members that the plug-in calls.
using System;
using System.Collections.Generic;

namespace MagiCAD.Plugins.MagiCOM
{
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
