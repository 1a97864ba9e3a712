/*
 * Sign-in paths for an email; Undefined is the zero default value.
 */
namespace Belnono.UI.Common.Services.Auth {
    public enum SignInMethod {
        Undefined,
        Password,
        MagicLink,
        Register
    }
}
