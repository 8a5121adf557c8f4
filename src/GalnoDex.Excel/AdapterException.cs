/*
 * Exception raised by the Excel adapter for unsupported requests or unexpected values, optionally
 * wrapping a cause.
 */
using System;

namespace GalnoDex.Excel
{
    public class AdapterException : Exception
    {
        public AdapterException(string message) : base(message)
        {
        }

        public AdapterException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
