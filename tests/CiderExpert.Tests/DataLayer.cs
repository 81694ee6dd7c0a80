using System;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using CalleVo.DataAccessLayer.Data;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.Internal;
using CalleVo.DataAccessLayer.Utility;
using UITest.Utilities.Infrastructure;
using Xunit;

// The data layer keeps its database and settings in statics (SQLDatabase.Current, CEServiceResolver): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CiderExpert.Tests
{
    // Joins the data layer as the app does: FormsCiderRepository over WebServiceWrapper, with UITest.Utilities' TestHttpClient as the
    // service and the SQLite database in a data folder under the temp dir. Start() again is a restart over the same folder.
    public sealed class DataLayer : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "CiderExpert.Tests", Guid.NewGuid().ToString("N"));
        public readonly TestHttpClient Service = new TestHttpClient();
        public bool Unreachable;
        WebServiceWrapper _firstLogin;

        public async Task<FormsCiderRepository> Start()
        {
            // The folder must exist before the database file is opened in it.
            Directory.CreateDirectory(Folder);
            CEServiceResolver.LocalSettings = new TestLocalSettings();
            var telemetry = new AnalyticsCoordinator(CEServiceResolver.GetAnalyticsServices());
            var serviceWrapper = new WebServiceWrapper(ServiceSwitch.Create(this), telemetry);
            // Only the first Start logs in through the service. Later starts reuse its token, so a
            // restart works while Unreachable is set.
            if (_firstLogin == null)
            {
                Assert.Equal(LoginResult.Success, await serviceWrapper.ValidateUserWithAccessToken("dana", "dana"));
                _firstLogin = serviceWrapper;
            }
            else
                serviceWrapper.TokenVerificationInfo = _firstLogin.TokenVerificationInfo;
            // A static, replaced on each start. The same path on a restart reopens the same
            // database file.
            SQLDatabase.Current = new SQLiteLocalDatabase(Path.Combine(Folder, "ciderexpert.db"));
            // The last argument runs each action at once and returns a completed task.
            var repo = new FormsCiderRepository("android", new TestDataSource(), serviceWrapper, telemetry, null, new TestLocalSettings(), null,
                new TestPositionLocator(), act => { act(); return Task.CompletedTask; });
            // Both lists are loaded before the repository is handed out.
            await repo.IsCiderListAvailable(false);
            await repo.IsCideryListAvailable(false);
            return repo;
        }

        public void Dispose()
        {
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }

        // Passes the calls to the TestHttpClient, or answers as an unreachable network does.
        public class ServiceSwitch : DispatchProxy
        {
            DataLayer _owner;

            public static ICEHttpClient Create(DataLayer owner)
            {
                // DispatchProxy builds the proxy with no arguments, so the owner is set once it
                // exists.
                var client = Create<ICEHttpClient, ServiceSwitch>();
                ((ServiceSwitch)(object)client)._owner = owner;
                return client;
            }

            protected override object Invoke(MethodInfo method, object[] args)
            {
                // Calls returning a CEStatus<string> get a failed status with NetworkTimeout.
                // Every other call throws TaskCanceledException.
                if (_owner.Unreachable && method.ReturnType == typeof(Task<CEStatus<string>>))
                    return Task.FromResult(new CEStatus<string> { Succeeded = false, ErrorCode = CEReturnCode.NetworkTimeout, Ex = new TaskCanceledException() });
                if (_owner.Unreachable)
                    throw new TaskCanceledException();
                // Reflection wraps what the client throws. The inner exception is rethrown with
                // its own stack trace, and the bare throw only satisfies the compiler.
                try { return method.Invoke(_owner.Service, args); }
                catch (TargetInvocationException ex) { ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); throw; }
            }
        }
    }
}
