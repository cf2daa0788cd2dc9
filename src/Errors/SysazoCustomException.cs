using System;

namespace Errors
{
    /// <summary>
    /// A failure of the data layer or the parsers; the cause is always kept as InnerException.
    /// </summary>
    public class SysazoCustomException : Exception
    {
        public SysazoCustomException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
