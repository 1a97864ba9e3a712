using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Belnono.UI.Common.Services.Analytics;
using Plugin.Firebase.Auth;

namespace Belnono.UI.Common.Services.Auth
{
    public sealed partial class AuthService
    {
        /// <summary>
        /// Marks sign-in as running, signs in, registers the shop customer when needed, stores the
        /// workspace id and publishes the signed-in user. Errors reach the caller; running ends
        /// either way.
        /// </summary>
        IObservable<Unit> SignInWithTask(Task<IFirebaseUser> signInTask)
        {
            _isSignInRunningSubject.OnNext(true);
            return signInTask.ToObservable()
                             .SelectMany(HandleWpCustomerRegistration)
                             .Do(x =>
                             {
                                 SetDefaultWorkspaceId(x);
                                 _currentFirebaseUserSubject.OnNext(x);
                                 _analyticsService.TrackEvent(AnalyticsEvents.UserSignedIn());
                             })
                             .ToUnit()
                             .Finally(() => _isSignInRunningSubject.OnNext(false));
        }
    }
}
