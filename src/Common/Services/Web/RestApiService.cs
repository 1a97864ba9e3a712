/*
 * Every Get and Post overload funnels into Send, which waits for the network check, adds the query
 * parameters and bearer token to the URL, runs the given Flurl call and deserializes the response
 * text with Json.NET into the requested type. The overloads differ only in how queries are given
 * (none, one name and value pair, or a dictionary) and in whether a JSON body is sent. Overloads
 * without queries pass an empty dictionary.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Belnono.UI.Common.Services.Config;
using Belnono.UI.Common.Services.NetworkState;
using Flurl;
using Flurl.Http;
using Newtonsoft.Json;

namespace Belnono.UI.Common.Services.Web
{
    /// <summary>
    /// JSON over HTTP with the shop's token from remote config; each call first verifies the
    /// network, so it fails with NoNetworkException when there is none.
    /// </summary>
    public sealed class RestApiService : IRestApiService
    {
        readonly IConfigService _configService;
        readonly INetworkStateService _networkStateService;

        public RestApiService(IConfigService configService, INetworkStateService networkStateService)
        {
            _configService = configService;
            _networkStateService = networkStateService;
        }

        public IObservable<T> Get<T>(string url) => Get<T>(url, new Dictionary<string, string>());

        public IObservable<T> Get<T>(string url, string queryName, string queryValue) =>
            Get<T>(url, new Dictionary<string, string> { [queryName] = queryValue });

        public IObservable<T> Get<T>(string url, IDictionary<string, string> queries) =>
            Send<T>(url, queries, x => x.GetStringAsync());

        public IObservable<TResult> Post<TResult>(string url) => Post<TResult>(url, new Dictionary<string, string>());

        public IObservable<TResult> Post<TResult>(string url, string queryName, string queryValue) =>
            Post<TResult>(url, new Dictionary<string, string> { [queryName] = queryValue });

        public IObservable<TResult> Post<TResult>(string url, IDictionary<string, string> queries) =>
            Send<TResult>(url, queries, x => x.PostAsync().ReceiveString());

        public IObservable<TResult> Post<TBody, TResult>(string url, TBody body) =>
            Post<TBody, TResult>(url, body, new Dictionary<string, string>());

        public IObservable<TResult> Post<TBody, TResult>(string url, TBody body, string queryName, string queryValue) =>
            Post<TBody, TResult>(url, body, new Dictionary<string, string> { [queryName] = queryValue });

        /// <summary>
        /// The body is serialized with Json.NET and posted as text under an explicit JSON
        /// Content-Type header.
        /// </summary>
        public IObservable<TResult> Post<TBody, TResult>(string url, TBody body, IDictionary<string, string> queries) =>
            Send<TResult>(url,
                          queries,
                          x => x.WithHeader("Content-Type", "application/json")
                                .PostStringAsync(JsonConvert.SerializeObject(body))
                                .ReceiveString());

        /// <summary>
        /// send runs only after VerifyNetwork emits, so no request goes out when the check fails,
        /// and SelectMany runs it once for each value the check emits. The token is read from
        /// remote config at each call. A Flurl error status or a JSON parse error ends the
        /// observable with that exception.
        /// </summary>
        IObservable<T> Send<T>(string url, IDictionary<string, string> queries, Func<IFlurlRequest, Task<string>> send) =>
            _networkStateService.VerifyNetwork()
                                .SelectMany(_ => send(url.SetQueryParams(queries)
                                                         .WithOAuthBearerToken(_configService.GetRemoteString(RemoteConfigKeys.AuthTokenCRM))))
                                .Select(JsonConvert.DeserializeObject<T>);
    }
}
