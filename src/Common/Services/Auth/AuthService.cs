/*
 * Handles the app's Firebase sign-in: email/password and email-link sign-in, sending sign-in
 * links, sign-out, and choosing which sign-in method an email should use. It links signed-in users
 * to a customer record from the endpoint service, registering one if needed, and stores that link
 * in the user repository. The current Firebase user lives in a BehaviorSubject. A user counts as
 * signed in only while a workspace id is stored in preferences, and sign-out clears that id along
 * with the sign-in-link details. Analytics events are tracked for link sending, registration and
 * sign-out.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using Belnono.UI.Common.Models;
using Belnono.UI.Common.Repositories;
using Belnono.UI.Common.Services.Analytics;
using Belnono.UI.Common.Services.Config;
using Belnono.UI.Common.Services.Preferences;
using Belnono.UI.Common.Services.Web;
using Plugin.Firebase.Auth;
using static System.Reactive.Unit;

namespace Belnono.UI.Common.Services.Auth
{
    public sealed partial class AuthService : IAuthService
    {
        readonly IAnalyticsService _analyticsService;
        readonly IConfigService _configService;
        readonly IFirebaseAuth _firebaseAuth;
        readonly IEndpointService _endpointService;
        readonly IPreferencesService _preferencesService;
        readonly IUsersRepository _usersRepository;
        /// <summary>
        /// Holds null while signed out. GetSignedInUser, IsSignedInTicks and CurrentFirebaseUser
        /// all derive from it.
        /// </summary>
        readonly BehaviorSubject<IFirebaseUser> _currentFirebaseUserSubject;
        /// <summary>
        /// Starts at false and is exposed through IsSignInRunningTicks.
        /// </summary>
        readonly ISubject<bool> _isSignInRunningSubject;

        public AuthService(IAnalyticsService analyticsService,
                           IConfigService configService,
                           IFirebaseAuth firebaseAuth,
                           IEndpointService endpointService,
                           IPreferencesService preferencesService,
                           IUsersRepository usersRepository)
        {
            _analyticsService = analyticsService;
            _configService = configService;
            _firebaseAuth = firebaseAuth;
            _endpointService = endpointService;
            _preferencesService = preferencesService;
            _usersRepository = usersRepository;
            _currentFirebaseUserSubject = new BehaviorSubject<IFirebaseUser>(null);
            _isSignInRunningSubject = new BehaviorSubject<bool>(false);
            InitCurrentUserSubject();
        }

        /// <summary>
        /// Runs once from the constructor to restore a Firebase session that survived from an
        /// earlier launch.
        /// </summary>
        void InitCurrentUserSubject()
        {
            if (_firebaseAuth.CurrentUser != null)
            {
                // A restored Firebase user is published only if a workspace id is stored.
                // Otherwise the session is treated as incomplete.
                if (_preferencesService.ContainsKey(PreferenceKeys.WorkspaceId))
                {
                    _currentFirebaseUserSubject.OnNext(_firebaseAuth.CurrentUser);
                }
                else
                {
                    // The Firebase sign-out is started without waiting for it, and the subject
                    // stays null.
                    _firebaseAuth.SignOutAsync().Ignore();
                }
            }
        }

        /// <summary>
        /// Hands the pending Firebase sign-in task to SignInWithTask, which builds the resulting
        /// observable.
        /// </summary>
        public IObservable<Unit> SignInWithEmailAndPassword(string email, string password)
        {
            return SignInWithTask(_firebaseAuth.SignInWithEmailAndPasswordAsync(email, password));
        }

        /// <summary>
        /// Looks up the customer by email and registers a new one only on
        /// WpCustomerNotFoundException; other errors pass through. It then writes the customer onto
        /// the user document and emits the same Firebase user.
        /// </summary>
        IObservable<IFirebaseUser> HandleWpCustomerRegistration(IFirebaseUser firebaseUser)
        {
            return FetchWpCustomer(firebaseUser.Email)
                  .Catch((WpCustomerNotFoundException _) => RegisterWpCustomer(firebaseUser.Email))
                  .SelectMany(x => UpdateUserWithWpCustomer(firebaseUser.Uid, x))
                  .Select(_ => firebaseUser);
        }

        /// <summary>
        /// Uses the first and last name saved by SendSignInLink. Each is null if nothing was saved.
        /// </summary>
        IObservable<WpCustomer> RegisterWpCustomer(string email)
        {
            var firstName = _preferencesService.GetString(PreferenceKeys.SignInLinkFirstName, null);
            var lastName = _preferencesService.GetString(PreferenceKeys.SignInLinkLastName, null);
            return _endpointService.RegisterWpCustomer(new WpCustomer(email, firstName, lastName))
                                   .Do(_ => _analyticsService.TrackEvent(AnalyticsEvents.UserRegistered()));
        }

        /// <summary>
        /// FirstAsync takes a single user snapshot, so the update runs once and is not triggered
        /// again by later changes to the user.
        /// </summary>
        IObservable<Unit> UpdateUserWithWpCustomer(string userId, WpCustomer wpCustomer)
        {
            return _usersRepository.GetUser(userId)
                                   .FirstAsync()
                                   .SelectMany(x => _usersRepository.UpdateUser(x.Id, User.Update.WpCustomer(wpCustomer)));
        }

        /// <summary>
        /// The workspace id is the user's email. InitCurrentUserSubject checks for this key on the
        /// next launch.
        /// </summary>
        void SetDefaultWorkspaceId(IFirebaseUser firebaseUser)
        {
            _preferencesService.Set(PreferenceKeys.WorkspaceId, firebaseUser.Email);
        }

        public IObservable<Unit> SignInWithEmailLink(string email, string link)
        {
            return SignInWithTask(_firebaseAuth.SignInWithEmailLinkAsync(email, link));
        }

        /// <summary>
        /// The event is tracked before sending, so it is counted even if the send fails.
        /// </summary>
        public IObservable<Unit> SendSignInLink(string toEmail, string firstName, string lastName)
        {
            _analyticsService.TrackEvent(AnalyticsEvents.SendSignInEmailLink());
            var sendSignInLinkObservable = _firebaseAuth.SendSignInLink(toEmail, CreateActionCodeSettings())
                                                        .ToObservable();
            // The email and names are stored only after Firebase reports the link as sent.
            return sendSignInLinkObservable.Do(_ =>
            {
                _preferencesService.Set(PreferenceKeys.SignInLinkEmail, toEmail);
                _preferencesService.Set(PreferenceKeys.SignInLinkFirstName, firstName);
                _preferencesService.Set(PreferenceKeys.SignInLinkLastName, lastName);
            });
        }

        ActionCodeSettings CreateActionCodeSettings()
        {
            var dynamicLinkCredentials = _configService.BuildConfig.DynamicLinkCredentials;
            var actionCodeSettings = new ActionCodeSettings
            {
                Url = dynamicLinkCredentials.Url,
                HandleCodeInApp = true,
                IOSBundleId = dynamicLinkCredentials.iOSBundleId
            };
            actionCodeSettings.SetAndroidPackageName(dynamicLinkCredentials.AndroidPackageName, true, "21");
            return actionCodeSettings;
        }

        public IObservable<Unit> SignOut()
        {
            // Local sign-out runs only after Firebase sign-out succeeds.
            return _firebaseAuth.SignOutAsync().ToObservable().Do(_ => HandleUserSignedOut());
        }

        /// <summary>
        /// Publishing null makes GetSignedInUser emit null and IsSignedInTicks emit false. Removing
        /// the workspace id stops the next launch from restoring the session.
        /// </summary>
        void HandleUserSignedOut()
        {
            _currentFirebaseUserSubject.OnNext(null);
            _preferencesService.Remove(PreferenceKeys.WorkspaceId);
            _preferencesService.Remove(PreferenceKeys.SignInLinkEmail);
            _preferencesService.Remove(PreferenceKeys.SignInLinkFirstName);
            _preferencesService.Remove(PreferenceKeys.SignInLinkLastName);
            _analyticsService.TrackEvent(AnalyticsEvents.UserSignedOut());
        }

        /// <summary>
        /// Combines Firebase's sign-in methods with a customer lookup. Example: an email with no
        /// Firebase methods but an existing customer gives Password, while ["emailLink"] gives
        /// MagicLink whether or not a customer exists.
        /// </summary>
        public IObservable<SignInMethod> FetchSignInMethod(string email)
        {
            return FetchSignInMethods(email)
                  .Select(x => x != null ? x.FirstOrDefault().ToSignInMethod() : SignInMethod.Register)
                  .CombineLatest(FetchWpCustomer(email).Catch((WpCustomerNotFoundException _) => Observable.Return<WpCustomer>(null)),
                                 (x, y) => (signInMethod: x, wpCustomer: y))
                  .Select(x => x.wpCustomer != null && x.signInMethod == SignInMethod.Register
                                ? SignInMethod.Password
                                : x.signInMethod);
        }

        IObservable<string[]> FetchSignInMethods(string email)
        {
            return _firebaseAuth.FetchSignInMethodsAsync(email).ToObservable();
        }

        public IObservable<WpCustomer> FetchWpCustomer(string email)
        {
            return _endpointService.GetWpCustomer(email);
        }

        /// <summary>
        /// Switch drops the previous user's stream whenever the Firebase user changes, and a null
        /// user gives a single null User.
        /// </summary>
        public IObservable<User> GetSignedInUser()
        {
            return _currentFirebaseUserSubject.Select(x => x == null ? Observable.Return<User>(null) : _usersRepository.GetUser(x.Uid))
                                              .Switch();
        }

        public bool IsSignInWithEmailLink(string link)
        {
            return _firebaseAuth.IsSignInWithEmailLink(link);
        }

        /// <summary>
        /// Returns the latest user at once, without subscribing.
        /// </summary>
        public IFirebaseUser CurrentFirebaseUser => _currentFirebaseUserSubject.Value;

        public IObservable<bool> IsSignedInTicks => _currentFirebaseUserSubject.Select(x => x != null);

        public IObservable<bool> IsSignInRunningTicks => _isSignInRunningSubject.AsObservable();
    }
}
