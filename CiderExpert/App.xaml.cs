/*
 * Builds the app's shared services when the platform creates it, chooses the first page, and hands
 * out the data repository and a few saved app properties. The constructor must run before anything
 * else here, because it fills the static local file, settings, analytics coordinator, login
 * manager and position locator that OnStart and AllocateRepositoryAsync use.
 * AllocateRepositoryAsync opens the SQLite database in the data folder and builds the repository
 * over the same login manager and analytics. ClearRepository only drops the static reference.
 */
using System;
using System.Threading.Tasks;
using CalleVo.DataAccessLayer.Data;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.Internal;
using CalleVo.DataAccessLayer.Utility;
using CalleVo.Infrastructure;
using CalleVo.Pages.Account;
using Xamarin.Forms;

namespace CalleVo
{
    /// <summary>
    /// The composition root the platform starts: registers the services, creates the login manager over the web
    /// service client and the repository after login, keeps the cached token and opens the first page.
    /// </summary>
    public partial class App : Application
    {
        private const string _cachedTokenKey = "CachedUserAccessToken";
        private const string _inProgressPictureKey = "InProgressPicture";
        private const string _inProgressPictureKindKey = "InProgressPictureKind";
        private const string _turnOnTwitterShareKey = "TurnOnTwitterShare";

        /// <summary>
        /// Set once by the constructor and read later by AllocateRepositoryAsync, which depends on
        /// the constructor having run.
        /// </summary>
        private static ILocalFile _localFile;
        private static AnalyticsCoordinator _telemetry;
        private static IDataRepository _repository;

        public static ListViewCachingStrategy ListElementCaching { get; } = ListViewCachingStrategy.RecycleElement;
        public static DateTime AppStartTime { get; private set; }
        public static IPositionLocator PositionLocator { get; private set; }
        public static ILocalSettings LocalSettings { get; private set; }
        public static ILoginManager LoginMgr { get; private set; }
        public static IDeviceCharactheristics ScreenDim { get; private set; }

        public App()
        {
            AppStartTime = DateTime.Now;
            InitializeComponent();

            _localFile = DependencyService.Get<ILocalFile>();
            LocalSettings = new Infrastructure.LocalSettings();
            // A fixed size of 400 by 800, not measured from the screen.
            ScreenDim = new DeviceCharactheristics { Width = 400, Height = 800 };
            CEServiceResolver.LocalSettings = LocalSettings;
            LocalSettings.AddSetting("ceAppPlatform", Device.RuntimePlatform);
            LocalSettings.AddSetting("ceAppVersion", typeof(App).Assembly.GetName().Version.ToString(3));
            CEServiceResolver.ScreenDimensions = ScreenDim;
            // The trace logger is registered before the coordinator below is built, so it is among
            // the services that coordinator receives.
            if (CEServiceResolver.GetAnalyticsService<DebugTraceFileLogger>() == null)
                CEServiceResolver.RegisterService(new DebugTraceFileLogger(_localFile));

            _telemetry = new AnalyticsCoordinator(CEServiceResolver.GetAnalyticsServices());
            LoginMgr = new WebServiceWrapper(new CEHttpClient(new NetworkingHelper()), _telemetry);
            PositionLocator = new Infrastructure.PositionLocator();
        }

        protected override void OnStart()
        {
            // A missing key and a value that is not a string both count as no cached token.
            var token = Current.Properties.TryGetValue(_cachedTokenKey, out object cached) ? cached as string : null;
            if (token != null)
                MainPage = new LoginPageWithUserCredentials(LoginMgr, token);
            else
                MainPage = new LoginPageNew(LoginMgr);
        }

        public static Task<IDataRepository> AllocateRepositoryAsync()
        {
            var dataSource = new DataSource(_localFile);
            SQLDatabase.Current = new SQLiteLocalDatabase(dataSource.GetDatabasePath());
            // The cast requires LoginMgr to be the WebServiceWrapper that the constructor made.
            var repository = new FormsCiderRepository(Device.RuntimePlatform, dataSource, (WebServiceWrapper)LoginMgr, _telemetry,
                _localFile, LocalSettings, new CryptoProvider(), PositionLocator, InvokeOnMainThreadAsync);
            ((Infrastructure.PositionLocator)PositionLocator).Init(repository);
            _repository = repository;
            return Task.FromResult<IDataRepository>(repository);
        }

        public static Task ClearRepository()
        {
            _repository = null;
            return Task.CompletedTask;
        }

        public static void StoreCachedUserAccessToken(string token)
        {
            SetProperty(_cachedTokenKey, token);
        }

        public static string GetInProgressPicture()
        {
            return Current.Properties.TryGetValue(_inProgressPictureKey, out object file) ? file as string : null;
        }

        public static string GetInProgressPictureKind()
        {
            return Current.Properties.TryGetValue(_inProgressPictureKindKey, out object kind) ? kind as string : null;
        }

        public static void SetInProgressPicture(string file, string kind)
        {
            // The file name is stored without saving, and SetProperty on the next line saves both
            // keys. Passing null for both clears the in-progress picture.
            Current.Properties[_inProgressPictureKey] = file;
            SetProperty(_inProgressPictureKindKey, kind);
        }

        public static bool CheckTurnOnTwitterShare()
        {
            // True only when a bool true is stored; a missing key or any other value reads as
            // false.
            return Current.Properties.TryGetValue(_turnOnTwitterShareKey, out object on) && on is bool turnOn && turnOn;
        }

        public static void SetTurnOnTwitterShare(bool turnOn)
        {
            SetProperty(_turnOnTwitterShareKey, turnOn);
        }

        private static void SetProperty(string key, object value)
        {
            Current.Properties[key] = value;
            // The save is started but not awaited, so the caller returns before it finishes.
            Current.SavePropertiesAsync();
        }

        private static Task InvokeOnMainThreadAsync(Action action)
        {
            // The returned task completes only after the action has run on the main thread, and it
            // carries the action's exception if it threw.
            var done = new TaskCompletionSource<bool>();
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    action();
                    done.SetResult(true);
                }
                catch (Exception ex)
                {
                    done.SetException(ex);
                }
            });
            return done.Task;
        }
    }
}
