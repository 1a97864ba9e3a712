/*
 * Feeds incoming deep links from three sources into one handler: links the Firebase dynamic-links
 * plugin reports (starting with the one it already holds), tapped push notifications whose data
 * carries a dynamic_link_path entry, and strings passed to OnDynamicLinkReceived. Register builds
 * and subscribes the pipeline, so nothing is handled before it is called, and disposing its result
 * stops handling. Each link is either an email sign-in link, which signs the user in with the
 * email saved in preferences, or a path handed to the navigation service.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using Belnono.UI.Common.Services.Auth;
using Belnono.UI.Common.Services.Navigation;
using Belnono.UI.Common.Services.Preferences;
using Belnono.UI.Common.Services.PushNotification;
using Belnono.UI.Common.Services.UserInteraction;
using Plugin.Firebase.Auth;
using Plugin.Firebase.DynamicLinks;
using Unit = System.Reactive.Unit;
using static Belnono.UI.Resources.Localization;

namespace Belnono.UI.Common.Services.DynamicLink
{
    public sealed class DynamicLinkService : IDynamicLinkService
    {
        private readonly IFirebaseDynamicLinks _dynamicLinks;
        private readonly IAuthService _authService;
        private readonly INavigationService _navigationService;
        private readonly IPreferencesService _preferencesService;
        private readonly IPushNotificationService _pushNotificationService;
        private readonly IUserInteractionService _userInteractionService;
        private readonly IScheduler _taskPoolScheduler;
        /// <summary>
        /// Carries links from OnDynamicLinkReceived; a plain Subject keeps no history, so links
        /// pushed before Register subscribes are lost.
        /// </summary>
        private readonly ISubject<string> _receivedLinkSubject;

        public DynamicLinkService(IFirebaseDynamicLinks dynamicLinks, 
                                  IAuthService authService,
                                  INavigationService navigationService,
                                  IPreferencesService preferencesService,
                                  IPushNotificationService pushNotificationService,
                                  IUserInteractionService userInteractionService,
                                  IScheduler taskPoolScheduler)
        {
            _dynamicLinks = dynamicLinks;
            _authService = authService;
            _navigationService = navigationService;
            _preferencesService = preferencesService;
            _pushNotificationService = pushNotificationService;
            _userInteractionService = userInteractionService;
            _taskPoolScheduler = taskPoolScheduler;
            _receivedLinkSubject = new Subject<string>();
        }
        
        /// <summary>
        /// GetDynamicLink is called once, while Register builds the chain, and its result is
        /// emitted first. DistinctUntilChanged drops a link equal to the one just before it, such
        /// as that initial link arriving again as the first event. The subject is merged after
        /// WhereNotEmpty, DistinctUntilChanged and ObserveOn, so manually passed links skip all
        /// three.
        /// </summary>
        public IDisposable Register() =>
            Observable.Merge(Observable.FromEventPattern<Plugin.Firebase.DynamicLinks.EventArgs.DynamicLinkReceivedEventArgs>(_dynamicLinks, "DynamicLinkReceived")
                                       .Select(x => x.EventArgs.Link)
                                       .StartWith(_dynamicLinks.GetDynamicLink()),
                             GetDynamicLinkFromPushNotifications())
                      .ObserveOn(_taskPoolScheduler)
                      .WhereNotEmpty()
                      .DistinctUntilChanged()
                      .Merge(_receivedLinkSubject)
                      .SelectMany(HandleDynamicLink)
                      .SubscribeSafe();

        private IObservable<string> GetDynamicLinkFromPushNotifications()
        {
            // Notifications without data or without the key are filtered out before indexing, so
            // the Select never looks up a missing key.
            return _pushNotificationService.NotificationTapped
                                           .Where(x => x?.Data?.ContainsKey("dynamic_link_path") == true)
                                           .Select(x => x.Data["dynamic_link_path"]);
        }

        private IObservable<Unit> HandleDynamicLink(string link)
        {
            // Navigation errors go through CatchAndLogException inside this one link's observable,
            // within SelectMany.
            if(!_authService.IsSignInWithEmailLink(link)) return _navigationService.GoToAsync(link).ToObservable().CatchAndLogException();
            return SignInWithEmailLink(link);
        }

        private IObservable<Unit> SignInWithEmailLink(string link) =>
            _authService.SignInWithEmailLink(_preferencesService.GetString(PreferenceKeys.SignInLinkEmail, null), link)
                        .DoOnError((Exception e) => _userInteractionService.ShowErrorDialogAsync(DialogTitleUnexpectedError, e))
                        .CatchAndLogException();

        public void OnDynamicLinkReceived(string link) => _receivedLinkSubject.OnNext(link);
    }
}
