using System;

namespace DG.Exceptions
{
    /// <summary>An error meant for the user to read: a rule the input broke, not a fault in the program.</summary>
    public class InformationalException : Exception
    {
        public InformationalException(string message)
            : base(message)
        {
        }
    }
}
