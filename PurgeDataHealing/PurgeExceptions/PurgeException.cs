/*
 * An exception that carries only a message and derives from ApplicationException.
 */
using System;

namespace PurgeDataHealing.PurgeExceptions
{
    public class PurgeException : ApplicationException
    {
        public PurgeException(String message) : base(message)
        {
        }

    }
}
