/*
 * Web endpoint calls that register a WpCustomer and fetch one by email.
 */
namespace Belnono.UI.Common.Services.Web {
    using System;
    using Belnono.UI.Common.Models;

    public interface IEndpointService {
        IObservable<WpCustomer> RegisterWpCustomer(WpCustomer wpCustomer);
        IObservable<WpCustomer> GetWpCustomer(string email);
    }
}
