using System;

namespace Welvidor.ACADUtils
{
    /// <summary>
    /// A failed MagiCAD COM call: the message taken from MagiCAD's error XML, the negative result
    /// code, the error XML itself and the call that failed.
    /// </summary>
    public class MagiCOMException : Exception
    {
        public MagiCOMException(string message, int errorCode, string lastError, string callString) : base(message)
        {
            ErrorCode = errorCode;
            LastError = lastError;
            CallString = callString;
        }

        public int ErrorCode { get; }

        public string LastError { get; }

        public string CallString { get; }
    }
}
