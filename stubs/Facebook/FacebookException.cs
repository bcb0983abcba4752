// Stand-in for the Facebook developer toolkit: the error that the service reports.
using System;

namespace Facebook.Utility
{
    public class FacebookException : Exception
    {
        public FacebookException(string message)
            : this(message, 0, null)
        {
        }

        public FacebookException(string message, int errorCode, string errorXml)
            : base(message)
        {
            ErrorCode = errorCode;
            ErrorXml = errorXml;
        }

        public string ErrorType { get { return GetType().Name; } }
        public int ErrorCode { get; private set; }
        public string ErrorXml { get; private set; }
    }
}
