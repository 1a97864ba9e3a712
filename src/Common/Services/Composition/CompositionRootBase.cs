/*
 * Builds the app's object graph by hand. Services, repositories and Firebase plugins are each held
 * in a Lazy field whose factory is one of the Create methods. Each one is therefore built at most
 * once per root, the first time its Value is read, and is then shared by everything that depends
 * on it. Factories read other Lazy fields, so asking for one service pulls in its dependencies on
 * demand. ResolveViewModel maps a view instance to a new view model wired from these shared
 * instances. A platform subclass supplies the abstract factories and the build config stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Belnono.UI.Common.Base;
using Belnono.UI.Common.Models.Sessions;
using Belnono.UI.Common.Repositories;
using Belnono.UI.Common.Services.Analytics;
using Belnono.UI.Common.Services.Audio;
using Belnono.UI.Common.Services.Auth;
using Belnono.UI.Common.Services.Config;
using Belnono.UI.Common.Services.DynamicLink;
using Belnono.UI.Common.Services.Email;
using Belnono.UI.Common.Services.Feedback;
using Belnono.UI.Common.Services.FilePicker;
using Belnono.UI.Common.Services.Migration;
using Belnono.UI.Common.Services.Navigation;
using Belnono.UI.Common.Services.NetworkState;
using Belnono.UI.Common.Services.Permission;
using Belnono.UI.Common.Services.Preferences;
using Belnono.UI.Common.Services.PushNotification;
using Belnono.UI.Common.Services.Scheduler;
using Belnono.UI.Common.Services.Sharing;
using Belnono.UI.Common.Services.Upload;
using Belnono.UI.Common.Services.UserInteraction;
using Belnono.UI.Common.Services.Web;
using Belnono.UI.Features.Account.ViewModels;
using Belnono.UI.Features.Account.Views;
using Belnono.UI.Features.Boards.ViewModels;
using Belnono.UI.Features.Boards.Views;
using Belnono.UI.Features.Dashboard.ViewModels;
using Belnono.UI.Features.Dashboard.Views;
using Belnono.UI.Features.Groups.ViewModels;
using Belnono.UI.Features.Groups.Views;
using Belnono.UI.Features.Record.ViewModels;
using Belnono.UI.Features.Record.Views;
using Belnono.UI.Features.Sessions.Models;
using Belnono.UI.Features.Sessions.ViewModels;
using Belnono.UI.Features.Sessions.Views;
using Belnono.UI.Features.Settings.ViewModels;
using Belnono.UI.Features.Settings.Views;
using Belnono.UI.Features.Web.ViewModels;
using Belnono.UI.Features.Web.Views;
using Genesis.Logging;
using Plugin.Firebase.Analytics;
using Plugin.Firebase.Auth;
using Plugin.Firebase.CloudMessaging;
using Plugin.Firebase.DynamicLinks;
using Plugin.Firebase.Firestore;
using Plugin.Firebase.Functions;
using Plugin.Firebase.RemoteConfig;
using Plugin.Firebase.Storage;
using ReactiveUI;

namespace Belnono.UI.Common.Services.Composition
{
    /// <summary>
    /// A subclass must implement the four abstract members: CreateFilePickerConfig,
    /// GetBuildConfigFileStream, CreateUserInteractionService and CreateFirebaseAnalytics.
    /// </summary>
    public abstract class CompositionRootBase
    {
        readonly Lazy<IAnalyticsService> _analyticsService;
        readonly Lazy<IAudioService> _audioService;
        readonly Lazy<IAuthService> _authService;
        readonly Lazy<IConfigService> _configService;
        readonly Lazy<IDynamicLinkService> _dynamicLinkService;
        readonly Lazy<IEmailService> _emailService;
        readonly Lazy<IEndpointService> _endpointService;
        readonly Lazy<IFeedbackService> _feedbackService;
        readonly Lazy<IFilePickerService> _filePickerService;
        readonly Lazy<INavigationService> _navigationService;
        readonly Lazy<INetworkStateService> _networkStateService;
        readonly Lazy<IPermissionService> _permissionService;
        readonly Lazy<IPreferencesService> _preferencesService;
        readonly Lazy<IPushNotificationService> _pushNotificationService;
        readonly Lazy<IRestApiService> _restApiService;
        /// <summary>
        /// Protected, unlike the other fields, so a platform subclass can reach the shared
        /// schedulers.
        /// </summary>
        protected readonly Lazy<ISchedulerService> _schedulerService;
        readonly Lazy<ISharingService> _sharingService;
        readonly Lazy<IUploadService> _uploadService;
        readonly Lazy<IUserInteractionService> _userInteractionService;

        readonly Lazy<IBoardsRepository> _boardsRepository;
        readonly Lazy<IGroupsRepository> _groupsRepository;
        readonly Lazy<ISessionsRepository> _sessionsRepository;
        readonly Lazy<IUsersRepository> _usersRepository;
        readonly Lazy<IWorkspacesRepository> _workspacesRepository;

        readonly Lazy<IFirebaseAnalytics> _firebaseAnalytics;
        readonly Lazy<IAnalyticsTracker> _firebaseAnalyticsTracker;
        readonly Lazy<IFirebaseAuth> _firebaseAuth;
        readonly Lazy<IFirebaseCloudMessaging> _firebaseCloudMessaging;
        readonly Lazy<IFirebaseDynamicLinks> _firebaseDynamicLinks;
        readonly Lazy<IFirebaseFirestore> _firebaseFirestore;
        readonly Lazy<IFirebaseFunctions> _firebaseFunctions;
        readonly Lazy<IFirebaseRemoteConfig> _firebaseRemoteConfig;
        readonly Lazy<IFirebaseStorage> _firebaseStorage;

        /// <summary>
        /// Only wraps method groups, so nothing is created and no abstract member runs here, and
        /// the order of these assignments has no effect. Lazy&lt;T&gt;(Func&lt;T&gt;) is
        /// thread-safe in ExecutionAndPublication mode: concurrent first reads run the factory
        /// once, and a throwing factory caches its exception, so every later read rethrows it. A
        /// factory that reaches its own Value through a chain of other factories throws
        /// InvalidOperationException, so a new dependency must not form a cycle.
        /// </summary>
        protected CompositionRootBase()
        {
            _analyticsService = new Lazy<IAnalyticsService>(CreateAnalyticsService);
            _audioService = new Lazy<IAudioService>(CreateAudioService);
            _authService = new Lazy<IAuthService>(CreateAuthService);
            _configService = new Lazy<IConfigService>(CreateConfigService);
            _dynamicLinkService = new Lazy<IDynamicLinkService>(CreateDynamicLinkService);
            _emailService = new Lazy<IEmailService>(CreateEmailService);
            _endpointService = new Lazy<IEndpointService>(CreateEndpointService);
            _feedbackService = new Lazy<IFeedbackService>(CreateFeedbackService);
            _filePickerService = new Lazy<IFilePickerService>(CreateFilePickerService);
            _navigationService = new Lazy<INavigationService>(CreateNavigationService);
            _networkStateService = new Lazy<INetworkStateService>(CreateNetworkStateService);
            _permissionService = new Lazy<IPermissionService>(CreatePermissionService);
            _pushNotificationService = new Lazy<IPushNotificationService>(CreatePushNotificationService);
            _preferencesService = new Lazy<IPreferencesService>(CreatePreferencesService);
            _restApiService = new Lazy<IRestApiService>(CreateRestApiService);
            _schedulerService = new Lazy<ISchedulerService>(CreateSchedulerService);
            _sharingService = new Lazy<ISharingService>(CreateSharingService);
            _uploadService = new Lazy<IUploadService>(CreateUploadService);
            _userInteractionService = new Lazy<IUserInteractionService>(CreateUserInteractionService);

            _boardsRepository = new Lazy<IBoardsRepository>(CreateBoardsRepository);
            _groupsRepository = new Lazy<IGroupsRepository>(CreateGroupsRepository);
            _sessionsRepository = new Lazy<ISessionsRepository>(CreateSessionsRepository);
            _usersRepository = new Lazy<IUsersRepository>(CreateUsersRepository);
            _workspacesRepository = new Lazy<IWorkspacesRepository>(CreateWorkspacesRepository);

            _firebaseAnalytics = new Lazy<IFirebaseAnalytics>(CreateFirebaseAnalytics);
            _firebaseAnalyticsTracker = new Lazy<IAnalyticsTracker>(CreateFirebaseAnalyticsTracker);
            _firebaseAuth = new Lazy<IFirebaseAuth>(CreateFirebaseAuth);
            _firebaseCloudMessaging = new Lazy<IFirebaseCloudMessaging>(CreateFirebaseCloudMessaging);
            _firebaseDynamicLinks = new Lazy<IFirebaseDynamicLinks>(CreateFirebaseDynamicLinks);
            _firebaseFirestore = new Lazy<IFirebaseFirestore>(CreateFirebaseFirestore);
            _firebaseFunctions = new Lazy<IFirebaseFunctions>(CreateFirebaseFunctions);
            _firebaseRemoteConfig = new Lazy<IFirebaseRemoteConfig>(CreateFirebaseRemoteConfig);
            _firebaseStorage = new Lazy<IFirebaseStorage>(CreateFirebaseStorage);
        }

        IAnalyticsService CreateAnalyticsService()
        {
            // The preference is read once, when analytics is first resolved; if the key is
            // missing, analytics starts disabled.
            return new AnalyticsService(_preferencesService.Value.GetBool(PreferenceKeys.IsAnalyticsEnabled, false));
        }

        IAudioService CreateAudioService()
        {
            // Resolving audio also builds the permission service if it does not exist yet.
            return new AudioService(_permissionService.Value);
        }

        IAuthService CreateAuthService()
        {
            // Tracing a first read of _authService.Value: analytics builds preferences; config
            // builds remote config and calls the subclass for the build config stream; endpoint
            // reuses that config and builds the REST API, which builds network state; the users
            // repository builds Firestore.
            return new AuthService(_analyticsService.Value,
                                   _configService.Value,
                                   _firebaseAuth.Value,
                                   _endpointService.Value,
                                   _preferencesService.Value,
                                   _usersRepository.Value);
        }

        IConfigService CreateConfigService()
        {
            // GetBuildConfigFileStream is called once per root, on the first config read, and
            // ConfigService reads the whole stream in its constructor.
            return new ConfigService(buildConfigFileStream: GetBuildConfigFileStream(),
                                     _preferencesService.Value,
                                     _firebaseRemoteConfig.Value,
                                     logger: LoggerService.GetLogger(nameof(ConfigService)));
        }

        IDynamicLinkService CreateDynamicLinkService()
        {
            // The dynamic link service is given the task pool scheduler, not the whole scheduler
            // service.
            return new DynamicLinkService(_firebaseDynamicLinks.Value,
                                          _authService.Value,
                                          _navigationService.Value,
                                          _preferencesService.Value,
                                          _pushNotificationService.Value,
                                          _userInteractionService.Value,
                                          taskPoolScheduler: _schedulerService.Value.TaskPool);
        }

        /// <summary>
        /// Static factories need no other dependency; a static method group works the same as an
        /// instance one as a Lazy factory.
        /// </summary>
        static IEmailService CreateEmailService()
        {
            return new EmailService();
        }

        IEndpointService CreateEndpointService()
        {
            // Endpoint and REST API both read _configService, so they share one ConfigService
            // instance.
            return new EndpointService(_configService.Value,
                                       _restApiService.Value);
        }

        IFeedbackService CreateFeedbackService()
        {
            // Each service built with a logger gets one named after its own type.
            return new FeedbackService(_configService.Value,
                                       _navigationService.Value,
                                       _preferencesService.Value,
                                       logger: LoggerService.GetLogger(nameof(FeedbackService)));
        }

        IFilePickerService CreateFilePickerService()
        {
            // CreateFilePickerConfig runs once, when the file picker is first resolved.
            return new FilePickerService(CreateFilePickerConfig());
        }

        /// <summary>
        /// Create file picker config for platform specific configuration.
        /// </summary>
        /// <returns>The file picker config.</returns>
        protected abstract FilePickerConfig CreateFilePickerConfig();

        /// <summary>
        /// Get respectively stream of build config file from platform specific assets folder. 
        /// </summary>
        /// <returns>The build config file stream.</returns>
        protected abstract Stream GetBuildConfigFileStream();

        INavigationService CreateNavigationService()
        {
            // Navigation receives the main-thread scheduler from the shared scheduler service.
            return new NavigationService(_schedulerService.Value.Main);
        }

        static INetworkStateService CreateNetworkStateService()
        {
            return new NetworkStateService();
        }

        static IPermissionService CreatePermissionService()
        {
            return new PermissionService();
        }

        IPushNotificationService CreatePushNotificationService()
        {
            // Resolving push notifications builds the Cloud Messaging and Functions plugins.
            return new PushNotificationService(_firebaseCloudMessaging.Value,
                                               _firebaseFunctions.Value,
                                               logger: LoggerService.GetLogger(nameof(PushNotificationService)));
        }

        static IPreferencesService CreatePreferencesService()
        {
            return new PreferencesService();
        }

        IRestApiService CreateRestApiService()
        {
            // Built from config and network state; config must be resolvable before any REST call
            // is made.
            return new RestApiService(_configService.Value,
                                      _networkStateService.Value);
        }

        static ISchedulerService CreateSchedulerService()
        {
            return new SchedulerService();
        }

        static ISharingService CreateSharingService()
        {
            return new SharingService();
        }

        IUploadService CreateUploadService()
        {
            // Resolving upload builds the whole auth chain described at CreateAuthService, plus
            // Storage.
            return new UploadService(_authService.Value,
                                     _firebaseStorage.Value);
        }

        /// <summary>
        /// Create platform specific user interaction service.
        /// </summary>
        /// <returns>The user interaction service.</returns>
        protected abstract IUserInteractionService CreateUserInteractionService();

        IBoardsRepository CreateBoardsRepository()
        {
            // All repositories read the same Firestore instance through _firebaseFirestore.
            return new BoardsRepository(_firebaseFirestore.Value,
                                        _preferencesService.Value);
        }

        IGroupsRepository CreateGroupsRepository()
        {
            return new GroupsRepository(_firebaseFirestore.Value,
                                        _preferencesService.Value);
        }

        ISessionsRepository CreateSessionsRepository()
        {
            return new SessionsRepository(_firebaseFirestore.Value,
                                          _preferencesService.Value);
        }

        IUsersRepository CreateUsersRepository()
        {
            // The users and workspaces repositories take Firestore only, with no preferences.
            return new UsersRepository(_firebaseFirestore.Value);
        }

        IWorkspacesRepository CreateWorkspacesRepository()
        {
            return new WorkspacesRepository(_firebaseFirestore.Value);
        }

        /// <summary>
        /// Create platform specific firebase analytics service.
        /// </summary>
        /// <returns>The firebase analytics service.</returns>
        protected abstract IFirebaseAnalytics CreateFirebaseAnalytics();

        IAnalyticsTracker CreateFirebaseAnalyticsTracker()
        {
            // Combines the shared analytics service with the platform's Firebase analytics from
            // the subclass.
            return new FirebaseAnalyticsTracker(_analyticsService.Value, _firebaseAnalytics.Value);
        }

        static IFirebaseAuth CreateFirebaseAuth()
        {
            // Returns the plugin's Current instance; the Lazy only delays the first touch until
            // something depends on it.
            return CrossFirebaseAuth.Current;
        }

        static IFirebaseCloudMessaging CreateFirebaseCloudMessaging()
        {
            return CrossFirebaseCloudMessaging.Current;
        }

        static IFirebaseDynamicLinks CreateFirebaseDynamicLinks()
        {
            return CrossFirebaseDynamicLinks.Current;
        }

        static IFirebaseFirestore CreateFirebaseFirestore()
        {
            return CrossFirebaseFirestore.Current;
        }

        static IFirebaseFunctions CreateFirebaseFunctions()
        {
            return CrossFirebaseFunctions.Current;
        }

        static IFirebaseRemoteConfig CreateFirebaseRemoteConfig()
        {
            return CrossFirebaseRemoteConfig.Current;
        }

        static IFirebaseStorage CreateFirebaseStorage()
        {
            return CrossFirebaseStorage.Current;
        }

        /// <summary>
        /// Each call returns a new view model, while the services passed into it are the root's
        /// shared instances.
        /// </summary>
        public ViewModelBase ResolveViewModel(IViewFor viewFor, IEnumerable<object> parameters = null)
        {
            // Parameters are enumerated once. If parameters is null, parameterList is null, so
            // parameterList?[0] yields null and the string cast gives null. A list that is too
            // short throws ArgumentOutOfRangeException, and a non-string element throws
            // InvalidCastException.
            var parameterList = parameters?.ToList();

            // Cases match on runtime type and the first match wins, so a view deriving from a type
            // listed earlier would take that earlier case.
            switch (viewFor)
            {
                case DashboardPage _:
                    // CreateMigrationService is called here rather than read from a Lazy field, so
                    // each dashboard gets its own migration service.
                    return new DashboardViewModel(_analyticsService.Value,
                                                  _authService.Value,
                                                  _configService.Value,
                                                  _dynamicLinkService.Value,
                                                  _feedbackService.Value,
                                                  _filePickerService.Value,
                                                  CreateMigrationService(),
                                                  _navigationService.Value,
                                                  _preferencesService.Value,
                                                  _pushNotificationService.Value,
                                                  _userInteractionService.Value,
                                                  _usersRepository.Value,
                                                  _firebaseAnalyticsTracker.Value,
                                                  _firebaseFunctions.Value,
                                                  logger: LoggerService.GetLogger(nameof(DashboardViewModel)));

                case SignInPage _:
                    return new SignInViewModel(_authService.Value,
                                               _navigationService.Value,
                                               _preferencesService.Value,
                                               _userInteractionService.Value,
                                               _workspacesRepository.Value);

                case SimpleSignInPage _:
                    return new SimpleSignInViewModel(_analyticsService.Value,
                                                     _authService.Value,
                                                     _navigationService.Value,
                                                     _userInteractionService.Value);

                case RecordPage _:
                    return new RecordViewModel(_audioService.Value,
                                               _navigationService.Value,
                                               _userInteractionService.Value);

                case CreateSessionPage _:
                    // Parameter 0 is a JSON string, which SessionFile.FromJson turns into the
                    // session file.
                    return new CreateSessionViewModel(sessionFile: SessionFile.FromJson((string)parameterList?[0]),
                                                      _analyticsService.Value,
                                                      _filePickerService.Value,
                                                      _navigationService.Value,
                                                      _preferencesService.Value,
                                                      _schedulerService.Value,
                                                      _userInteractionService.Value,
                                                      _boardsRepository.Value,
                                                      _groupsRepository.Value,
                                                      _firebaseFunctions.Value);

                case BoardsView _:
                    // BoardsView takes no parameters; any passed in are ignored.
                    return new BoardsViewModel(_schedulerService.Value,
                                               _userInteractionService.Value,
                                               _boardsRepository.Value);

                case GroupsView _:
                    // Parameter 0 is the board id.
                    return new GroupsViewModel(boardId: (string)parameterList?[0],
                                               _schedulerService.Value,
                                               _userInteractionService.Value,
                                               _groupsRepository.Value);

                // CreateSessionCellViewModel is passed as a factory, so the view model can build
                // one cell per Session, each wired to this root's shared services.
                case SessionsView _:
                    // This page takes two parameters, in order: the board id and then the group
                    // id.
                    return new SessionsViewModel(boardId: (string)parameterList?[0],
                                                 groupId: (string)parameterList?[1],
                                                 _schedulerService.Value,
                                                 _userInteractionService.Value,
                                                 _sessionsRepository.Value,
                                                 CreateSessionCellViewModel);

                case SessionDetailPage _:
                    // Parameter 0 is a single string that SessionDetailPageParams.FromParamString
                    // parses.
                    return new SessionDetailViewModel(SessionDetailPageParams.FromParamString((string)parameterList?[0]),
                                                      _analyticsService.Value,
                                                      _configService.Value,
                                                      _filePickerService.Value,
                                                      _navigationService.Value,
                                                      _schedulerService.Value,
                                                      _sharingService.Value,
                                                      _uploadService.Value,
                                                      _userInteractionService.Value,
                                                      _sessionsRepository.Value,
                                                      _firebaseFunctions.Value);

                case WebPage _:
                    // Parameter 0 is the URL to show.
                    return new WebViewModel(url: (string)parameterList?[0],
                                            _navigationService.Value);

                case RemoteHtmlPage _:
                    // Parameter 0 is the remote config key of the HTML. The view model reads remote config
                    // directly, not through the config service.
                    return new RemoteHtmlViewModel(remoteConfigKey: (string)parameterList?[0],
                                                   _navigationService.Value,
                                                   _firebaseRemoteConfig.Value);

                case SettingsView _:
                    // Settings takes no parameters.
                    return new SettingsViewModel(_analyticsService.Value,
                                                 _authService.Value,
                                                 _emailService.Value,
                                                 _navigationService.Value,
                                                 _networkStateService.Value,
                                                 _preferencesService.Value,
                                                 _pushNotificationService.Value,
                                                 _userInteractionService.Value,
                                                 _firebaseAnalyticsTracker.Value);


                default:
                    // A null viewFor matches no type pattern and reaches this line, where
                    // viewFor.GetType() throws NullReferenceException instead of
                    // ArgumentException.
                    throw new ArgumentException($"Couldn't resolve corresponding viewmodel for IViewFor: {viewFor.GetType()}");
            }
        }

        /// <summary>
        /// Not cached: each call builds a new MigrationService over the shared Functions, auth,
        /// preferences and boards instances.
        /// </summary>
        IMigrationService CreateMigrationService()
        {
            return new MigrationService(_firebaseFunctions.Value,
                                        _authService.Value,
                                        _preferencesService.Value,
                                        _boardsRepository.Value);
        }

        /// <summary>
        /// Used as the cell factory for SessionsViewModel; the Session comes from the caller and
        /// the services from this root.
        /// </summary>
        SessionCellViewModel CreateSessionCellViewModel(Session session)
        {
            return new SessionCellViewModel(session,
                                            _navigationService.Value,
                                            _userInteractionService.Value,
                                            _sessionsRepository.Value);
        }

        /// <summary>
        /// These accessors let host code reach singletons without a view; the first call forces
        /// creation, and for config that includes reading the build config stream.
        /// </summary>
        public IConfigService ResolveConfigService()
        {
            return _configService.Value;
        }

        public ISchedulerService ResolveSchedulerService()
        {
            return _schedulerService.Value;
        }

        public IUserInteractionService ResolveUserInteractionService()
        {
            return _userInteractionService.Value;
        }
    }
}
