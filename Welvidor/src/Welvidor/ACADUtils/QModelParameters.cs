using System;
using System.Collections.Generic;

namespace Welvidor.ACADUtils
{
    /// <summary>
    /// Parameters of a QModel (a cabinet of a DDQ file) given as "NAME=value" pairs separated by
    /// semicolons, such as "HBX=800;WBX=600".
    /// </summary>
    public class QModelParameters
    {
        private readonly Dictionary<string, string> parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public QModelParameters(string qModelParams)
        {
            foreach (string pair in (qModelParams ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int separator = pair.IndexOf('=');
                if (separator > 0)
                    parameters[pair.Substring(0, separator).Trim()] = pair.Substring(separator + 1).Trim();
            }
        }

        /// <summary>
        /// The value of the parameter, or null when it is not given.
        /// </summary>
        public string GetQModelParam(string name)
        {
            string value;
            return parameters.TryGetValue(name, out value) ? value : null;
        }
    }
}
