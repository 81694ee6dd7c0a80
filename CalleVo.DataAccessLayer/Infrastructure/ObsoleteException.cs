/*
 * Exception type that takes only a message, so this condition can be caught by type.
 */
using System;

namespace CalleVo.DataAccessLayer.Infrastructure
{
    public class ObsoleteException : Exception
    {
        public ObsoleteException(String message) : base(message) { }
    }
}
