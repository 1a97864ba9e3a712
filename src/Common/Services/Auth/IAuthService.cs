/*
 * Authentication contract over Firebase Auth: sign-in by password or emailed link, sending such
 * links with the recipient's name, sign-out, and looking up an email's sign-in method or
 * WpCustomer. IsSignInWithEmailLink checks a link synchronously, and the Ticks streams report
 * signed-in and sign-in-running state.
 */
namespace Belnono.UI.Common.Services.Auth {
    using System;
    using System.Reactive;
    using Belnono.UI.Common.Models;
    using Plugin.Firebase.Auth;

    public interface IAuthService {
        IObservable<Unit> SignInWithEmailAndPassword(string email, string password);
        IObservable<Unit> SignInWithEmailLink(string email, string link);
        IObservable<Unit> SendSignInLink(string toEmail,
                                         string firstName,
                                         string lastName);
        IObservable<Unit> SignOut();
        IObservable<SignInMethod> FetchSignInMethod(string email);
        IObservable<WpCustomer> FetchWpCustomer(string email);
        IObservable<User> GetSignedInUser();
        bool IsSignInWithEmailLink(string link);
        IFirebaseUser CurrentFirebaseUser { get; }
        IObservable<bool> IsSignedInTicks { get; }
        IObservable<bool> IsSignInRunningTicks { get; }
    }
}
