using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Belnono.UI.Common.Models;
using Belnono.UI.Common.Services.Config;

namespace Belnono.UI.Common.Services.Web
{
    /// <summary>
    /// The shop's customers API, at the address remote config names.
    /// </summary>
    public sealed class EndpointService : IEndpointService
    {
        readonly IConfigService _configService;
        readonly IRestApiService _restApiService;

        public EndpointService(IConfigService configService, IRestApiService restApiService)
        {
            _configService = configService;
            _restApiService = restApiService;
        }

        /// <summary>
        /// The shop answers the customers with this e-mail; none is WpCustomerNotFoundException.
        /// </summary>
        public IObservable<WpCustomer> GetWpCustomer(string email) =>
            _restApiService.Get<List<WpCustomer>>(CustomersUrl, "email", email)
                           .Select(x => x?.FirstOrDefault() ?? throw new WpCustomerNotFoundException(email));

        public IObservable<WpCustomer> RegisterWpCustomer(WpCustomer wpCustomer) =>
            _restApiService.Post<WpCustomer>(CustomersUrl, wpCustomer.ToQueryDict());

        string CustomersUrl => _configService.GetRemoteString(RemoteConfigKeys.BaseUrlCRM);
    }
}
