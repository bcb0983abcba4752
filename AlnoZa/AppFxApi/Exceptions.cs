using System;

namespace AlnoZa.AppFxApi
{
    /// <summary>The application could not be initialized.</summary>
    public class InitException : Exception
    {
        public InitException(string message) : base(message) { }
    }

    /// <summary>A module that the application needs is not installed.</summary>
    public class ModuleMissingException : Exception
    {
        public ModuleMissingException(string message) : base(message) { }
    }

    /// <summary>A failure that has already been reported to the user.</summary>
    public class CaughtAndHandledException : Exception
    {
        public CaughtAndHandledException(string message) : base(message) { }
    }
}
