/*
 * A compound database that can't be used as it is; its message is what the user reads.
 */
using System;

namespace MetaScope
{
    public class MetaScopeDatabaseException : Exception
    {
        public MetaScopeDatabaseException(string message) : base(message)
        {
        }

        public MetaScopeDatabaseException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
