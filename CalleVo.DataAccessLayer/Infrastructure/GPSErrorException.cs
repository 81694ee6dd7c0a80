/*
 * Exception type that takes only a message, so GPS failures can be caught apart from other errors.
 */
using System;

namespace CalleVo.DataAccessLayer.Infrastructure
{
    public class GPSErrorException : Exception
    {
        public GPSErrorException(String message) : base(message) { }
    }
}
