using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;

namespace Welvidor.ACADUtils
{
    /// <summary>
    /// Named text variables kept in an entity's XData under an application name. A variable is
    /// its name, the number of its parts and the parts: a value longer than one XData string
    /// (255 characters) is kept in several.
    /// </summary>
    public static class XDataUtils
    {
        private const int MaxXDataStringLength = 255;

        /// <summary>
        /// The variable's value, or null when the entity has none.
        /// </summary>
        public static string GetXData(string handle, string appName, string variableName)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            using (Transaction trans = doc.TransactionManager.StartTransaction())
            {
                List<TypedValue> values = GetVariables(trans.GetObject(ACADUtils.GetObjectId(handle), OpenMode.ForRead), appName);
                int index = FindVariable(values, variableName);
                if (index < 0)
                    return null;

                return string.Concat(values.Skip(index + 2).Take(Convert.ToInt32(values[index + 1].Value)).Select(v => (string)v.Value));
            }
        }

        /// <summary>
        /// Writes the variable, replacing its old value; the application name is registered in
        /// the drawing when it is not yet.
        /// </summary>
        public static bool SetXData(string handle, string appName, string variableName, string value)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            using (doc.LockDocument())
            using (Transaction trans = doc.TransactionManager.StartTransaction())
            {
                RegAppTable regAppTable = (RegAppTable)trans.GetObject(doc.Database.RegAppTableId, OpenMode.ForWrite);
                if (!regAppTable.Has(appName))
                {
                    RegAppTableRecord regApp = new RegAppTableRecord();
                    regApp.Name = appName;
                    regAppTable.Add(regApp);
                    trans.AddNewlyCreatedDBObject(regApp, true);
                }

                DBObject obj = trans.GetObject(ACADUtils.GetObjectId(handle), OpenMode.ForWrite);
                List<TypedValue> values = GetVariables(obj, appName);
                int index = FindVariable(values, variableName);
                if (index >= 0)
                    values.RemoveRange(index, 2 + Convert.ToInt32(values[index + 1].Value));

                List<TypedValue> parts = new List<TypedValue>();
                for (int start = 0; start < value.Length; start += MaxXDataStringLength)
                    parts.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, value.Substring(start, Math.Min(MaxXDataStringLength, value.Length - start))));

                values.Insert(0, new TypedValue((int)DxfCode.ExtendedDataRegAppName, appName));
                values.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, variableName));
                values.Add(new TypedValue((int)DxfCode.ExtendedDataInteger32, parts.Count));
                values.AddRange(parts);
                obj.XData = new ResultBuffer(values.ToArray());

                trans.Commit();
            }
            return true;
        }

        // The application's values after its name.
        private static List<TypedValue> GetVariables(DBObject obj, string appName)
        {
            ResultBuffer rb = obj.GetXDataForApplication(appName);
            return rb == null ? new List<TypedValue>() : rb.AsArray().Skip(1).ToList();
        }

        // Index of the variable's name, or -1.
        private static int FindVariable(List<TypedValue> values, string variableName)
        {
            for (int i = 0; i + 1 < values.Count; i += 2 + Convert.ToInt32(values[i + 1].Value))
            {
                if ((string)values[i].Value == variableName)
                    return i;
            }
            return -1;
        }
    }
}
