// Stand-in for Plugin.Firebase's Auth (the service cannot be reached here): accounts kept in
// auth.json in the data folder ({"accounts": [{"uid", "email", "password"}]}, which an
// administrator may add to by hand); a sent sign-in link is written to the outbox and works once,
// for the e-mail it was sent to; a signed-in account without a users/{uid} document gets one, as
// the backend's trigger writes it for a new account.
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json.Linq;
using Plugin.Firebase.Common;
using Plugin.Firebase.Firestore;

namespace Plugin.Firebase.Auth
{
    public interface IFirebaseUser
    {
        string Uid { get; }
        string Email { get; }
    }

    public sealed class ActionCodeSettings
    {
        public string Url { get; set; }
        public bool HandleCodeInApp { get; set; }
        public string IOSBundleId { get; set; }
        /// <summary>
        /// The link opens the app running here; there is no store to install it from.
        /// </summary>
        public void SetAndroidPackageName(string packageName, bool installIfNotAvailable, string minimumVersion)
        {
        }
    }

    public interface IFirebaseAuth
    {
        IFirebaseUser CurrentUser { get; }
        Task<IFirebaseUser> SignInWithEmailAndPasswordAsync(string email, string password);
        Task<IFirebaseUser> SignInWithEmailLinkAsync(string email, string link);
        Task SendSignInLink(string toEmail, ActionCodeSettings actionCodeSettings);
        bool IsSignInWithEmailLink(string link);
        Task<string[]> FetchSignInMethodsAsync(string email);
        Task SignOutAsync();
    }

    public static class CrossFirebaseAuth
    {
        public static IFirebaseAuth Current { get; } = new FirebaseAuthImplementation();
    }

    public sealed class FirebaseAuthImplementation : IFirebaseAuth
    {
        const string FileName = "auth.json";

        sealed class FirebaseUser : IFirebaseUser
        {
            public FirebaseUser(JToken account)
            {
                Uid = (string)account["uid"];
                Email = (string)account["email"];
            }

            public string Uid { get; }
            public string Email { get; }
        }

        public IFirebaseUser CurrentUser
        {
            get
            {
                var auth = DataFolder.ReadJson(FileName);
                var account = Accounts(auth).FirstOrDefault(x => (string)x["uid"] == (string)auth["current_uid"]);
                return account == null ? null : new FirebaseUser(account);
            }
        }

        public Task<IFirebaseUser> SignInWithEmailAndPasswordAsync(string email, string password) =>
            Task.Run(() => CreateUserDocument(DataFolder.Change(FileName, auth =>
            {
                var account = FindAccount(auth, email);
                if (account == null || account["password"] == null || (string)account["password"] != password)
                {
                    throw new FirebaseException("The e-mail or the password is wrong");
                }
                return SignIn(auth, account);
            })));

        /// <summary>
        /// Only a code sent to this e-mail, and only once; an unknown e-mail gets a new account.
        /// </summary>
        public Task<IFirebaseUser> SignInWithEmailLinkAsync(string email, string link) =>
            Task.Run(() => CreateUserDocument(DataFolder.Change(FileName, auth =>
                {
                    var code = Code(link);
                    var issued = auth["links"]?[code ?? ""];
                    if (issued == null || (bool)issued["used"] || !string.Equals((string)issued["email"], email, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new FirebaseException("The sign-in link is invalid, was used already, or was sent to another e-mail");
                    }
                    issued["used"] = true;
                    var account = FindAccount(auth, email);
                    if (account == null)
                    {
                        account = new JObject { ["uid"] = Guid.NewGuid().ToString("N"), ["email"] = email };
                        Accounts(auth).Add(account);
                    }
                    return SignIn(auth, account);
                })));

        public Task SendSignInLink(string toEmail, ActionCodeSettings actionCodeSettings) =>
            Task.Run(() =>
            {
                var code = Guid.NewGuid().ToString("N");
                DataFolder.Change(FileName, auth =>
                {
                    if (!(auth["links"] is JObject links))
                    {
                        auth["links"] = links = new JObject();
                    }
                    links[code] = new JObject { ["email"] = toEmail, ["used"] = false };
                    return 0;
                });
                var separator = actionCodeSettings.Url.Contains('?') ? "&" : "?";
                DataFolder.WriteToOutbox("signin-link", $"To: {toEmail}\n\n{actionCodeSettings.Url}{separator}mode=signIn&oobCode={code}");
            });

        public bool IsSignInWithEmailLink(string link) => Code(link) != null;

        public Task<string[]> FetchSignInMethodsAsync(string email) =>
            Task.Run(() =>
            {
                var account = FindAccount(DataFolder.ReadJson(FileName), email);
                return account == null ? new string[0] : new[] { account["password"] != null ? "password" : "emailLink" };
            });

        public Task SignOutAsync() =>
            Task.Run(() => DataFolder.Change(FileName, auth => auth.Remove("current_uid")));

        static IFirebaseUser SignIn(JObject auth, JToken account)
        {
            auth["current_uid"] = account["uid"];
            return new FirebaseUser(account);
        }

        static JArray Accounts(JObject auth)
        {
            if (!(auth["accounts"] is JArray accounts))
            {
                auth["accounts"] = accounts = new JArray();
            }
            return accounts;
        }

        static JToken FindAccount(JObject auth, string email) =>
            Accounts(auth).FirstOrDefault(x => string.Equals((string)x["email"], email, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// The one-time code of a sign-in link, or null when the text is no such link.
        /// </summary>
        static string Code(string link)
        {
            if (!Uri.TryCreate(link ?? "", UriKind.Absolute, out var uri))
            {
                return null;
            }
            var query = HttpUtility.ParseQueryString(uri.Query);
            return query["mode"] == "signIn" ? query["oobCode"] : null;
        }

        /// <summary>
        /// The account's user document, when it has none yet: the backend's trigger writes it for
        /// a new account, and here also for one an administrator added by hand.
        /// </summary>
        static IFirebaseUser CreateUserDocument(IFirebaseUser user)
        {
            Store.Change(x => x[$"users/{user.Uid}"] ??= new JObject { ["id"] = user.Uid, ["email"] = user.Email });
            return user;
        }
    }
}
