// Stand-in for the Cider Expert web service: the program that serves it on the URL in setting CIDEREXPERT_API.
using System;
using System.Threading;
using CalleVo.DataAccessLayer.Infrastructure;

namespace CiderExpert.Server
{
    public static class Program
    {
        public static void Main()
        {
            string url = NetworkConstants.UrlBase;
            using (ServiceStandIn.Start(url, Console.WriteLine))
            {
                Console.WriteLine("Cider Expert service stand-in on " + url + " (log in with the user name as password, e.g. dana / dana). Ctrl+C stops it.");
                new ManualResetEventSlim().Wait();
            }
        }
    }
}
