using System;

namespace CalleVo.Pages
{
    // An exception the data layer has already reported: the page shows the failure without reporting it again.
    public class ReportedException : Exception
    {
        /// <summary>
        /// The inner exception is kept, so its stack trace stays available.
        /// </summary>
        public ReportedException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
