using System;

namespace Belnono.UI.Common.Services.Web
{
    /// <summary>
    /// The shop has no customer with the e-mail that was looked up.
    /// </summary>
    public sealed class WpCustomerNotFoundException : Exception
    {
        public WpCustomerNotFoundException(string email) : base($"No shop customer with the e-mail {email}") {}
    }
}
