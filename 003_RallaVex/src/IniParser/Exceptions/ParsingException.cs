using System;

namespace IniParser.Exceptions
{
    public class ParsingException : Exception
    {
        /// <summary>
        /// Every message is prefixed so parser failures are recognisable in logs.
        /// </summary>
        public ParsingException(string msg) : base("Parsing Error: " + msg)
        {
        }

        public ParsingException(string msg, Exception innerException) : base("Parsing Error: " + msg, innerException)
        {
        }
    }
}
