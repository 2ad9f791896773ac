using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Welvidor.ACADUtils
{
    /// <summary>
    /// AutoCAD entity handles as hexadecimal text, each kept once whatever its letter case.
    /// </summary>
    public class AcadHandlesList : IEnumerable<string>
    {
        private readonly List<string> handles = new List<string>();

        public void Add(string handle)
        {
            if (!handles.Contains(handle, StringComparer.OrdinalIgnoreCase))
                handles.Add(handle);
        }

        public void Add(AcadHandlesList handlesList)
        {
            foreach (string handle in handlesList)
                Add(handle);
        }

        public List<string> GetHandlesList()
        {
            return new List<string>(handles);
        }

        public IEnumerator<string> GetEnumerator()
        {
            return handles.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// A real handle is hexadecimal text of a number above 0; MagiCAD answers an empty text or
        /// 0 where there is no part.
        /// </summary>
        public static bool IsRealAcadHandle(string handle)
        {
            long value;
            return !String.IsNullOrEmpty(handle) && long.TryParse(handle, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value) && value > 0;
        }
    }
}
