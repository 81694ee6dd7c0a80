/*
 * Exception type adding no members to Exception, so callers can catch it by type.
 */
using System;

namespace CalleVo.Infrastructure
{
    public class NoCameraAccessException : Exception
    {
    }
}
