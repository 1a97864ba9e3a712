/*
 * Maps a Firebase sign-in method string to SignInMethod: "password" and "emailLink" are
 * recognised, and any other value, including null, gives Register.
 */
namespace Belnono.UI.Common.Services.Auth
{
    public static class SignInMethodExtensions
    {
        public static SignInMethod ToSignInMethod(this string @this)
        {
            switch (@this)
            {
                case "password":
                    return SignInMethod.Password;
                case "emailLink":
                    return SignInMethod.MagicLink;
                default:
                    return SignInMethod.Register;
            }
        }
    }
}
