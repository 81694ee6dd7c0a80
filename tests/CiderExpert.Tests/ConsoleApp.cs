using System;
using System.IO;
using System.Runtime.CompilerServices;
using CalleVo;
using CiderExpert.Server;
using UITest.Utilities.Infrastructure;
using Xamarin.Forms.Platform.Console;

namespace CiderExpert.Tests
{
    // Runs the app as the console program does (its platform services, new App() on the console platform) against
    // the service stand-in: one per test process, on a free loopback port that CIDEREXPERT_API names before anything
    // reads it. Each ConsoleApp gets a fresh service state (a new fake behind the same URL), so no test sees another's.
    // The app's data folder lies under the temp dir; Restart() starts the app again over the same folder and service.
    public sealed class ConsoleApp : IDisposable
    {
        /// <summary>
        /// The service starts on first use, at the URL the module initializer put in the
        /// environment.
        /// </summary>
        internal static readonly Lazy<ServiceStandIn> Service = new Lazy<ServiceStandIn>(() => ServiceStandIn.Start(Environment.GetEnvironmentVariable("CIDEREXPERT_API")));

        public readonly string Folder = Path.Combine(Path.GetTempPath(), "CiderExpert.Tests", Guid.NewGuid().ToString("N"));
        readonly Func<App> _createApp;

        /// <summary>
        /// It runs before any code of the test assembly, so the URL is set before anything can read
        /// it.
        /// </summary>
        [ModuleInitializer]
        internal static void NameTheService()
        {
            Environment.SetEnvironmentVariable("CIDEREXPERT_API", ServiceStandIn.FreeLoopbackUrl());
        }

        public ConsoleApp(Func<App> createApp = null)
        {
            _createApp = createApp ?? (() => new App());
            // A new fake behind the same URL, so no state carries over from an earlier test.
            Service.Value.Service = new TestHttpClient();
            // This clears an unreachable setting a previous test may have left.
            Service.Value.Unreachable = null;
            Start();
        }

        public ConsoleSession Session { get; private set; }

        void Start()
        {
            // The service is running before the app reads its URL.
            _ = Service.Value;
            // It is set before the app starts, so the app keeps its data in this test's folder.
            Environment.SetEnvironmentVariable("CIDEREXPERT_DATA", Folder);
            CiderExpert.Console.Program.RegisterPlatformServices();
            Session = ConsoleSession.Start(_createApp);
        }

        public void Restart()
        {
            // The old session ends before a new one opens the same folder.
            Session.Dispose();
            Start();
        }

        // Starts the app and logs in, the password being the user name (the service stand-in's rule).
        public static ConsoleApp LoggedIn(string user = "dana")
        {
            var app = new ConsoleApp();
            app.LogIn(user, user);
            return app;
        }

        // Logs in on the login page and returns the screen once the main page shows.
        public string LogIn(string user, string password)
        {
            Session.Type("UsernameEntry", user);
            Session.Type("PasswordEntry", password);
            Session.Tap("Login");
            return Session.Wait("(CiderHomePage)");
        }

        public void Dispose()
        {
            Session?.Dispose();
            // A file still held open may stop the delete, and that does not fail the test.
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
