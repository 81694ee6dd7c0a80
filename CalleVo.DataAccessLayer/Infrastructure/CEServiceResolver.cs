/*
 * Holds static, process-wide registrations: a list of analytics services plus two settable shared
 * objects.
 */
using System.Collections.Generic;
using System.Linq;
using CalleVo.DataAccessLayer.Interfaces;

namespace CalleVo.DataAccessLayer.Infrastructure
{
    public static class CEServiceResolver
    {
        private static List<IAnalytics> _services = new List<IAnalytics>();

        public static void RegisterService(IAnalytics service)
        {
            // No duplicate check: registering the same service twice makes it appear twice in
            // GetAnalyticsServices.
            _services.Add(service);
        }

        public static IEnumerable<IAnalytics> GetAnalyticsServices()
        {
            // Returns the list itself, so a registration made later is visible to someone still
            // enumerating it.
            return _services;
        }

        public static T GetAnalyticsService<T>() where T : class
        {
            // Returns the first registered service that is a T, or null when none is.
            return _services.FirstOrDefault(s => s is T) as T;
        }

        public static ILocalSettings LocalSettings { get; set; }

        public static IDeviceCharactheristics ScreenDimensions { get; set; }
    }
}
