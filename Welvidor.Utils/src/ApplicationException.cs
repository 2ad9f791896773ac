using System;

namespace Welvidor.Utils
{
    /// <summary>
    /// An error of the application whose message is meant for the user.
    /// </summary>
    public class ApplicationException : Exception
    {
        public ApplicationException(string message) : base(message)
        {
        }
    }
}
