/*
 * Carries an operation's outcome. StreamResult is filled by streaming calls, and Result is used
 * otherwise.
 */
using System;
using System.IO;

namespace CalleVo.DataAccessLayer.Infrastructure
{
    public class CEStatus<T>
    {
        public bool Succeeded { get; set; }
        public CEReturnCode ErrorCode { get; set; }
        public String ErrorMessage { get; set; }
        public Exception Ex { get; set; }
        public T Result { get; set; }
        public Stream StreamResult { get; set; }
    }
}
