/*
 * Declares an HTTP client contract that returns results as observables of the response type. Each
 * verb has overloads taking no query, one name-value pair or a dictionary of queries, and POST
 * adds variants that carry a typed body.
 */
using System;
using System.Reactive.Linq;
using System.Collections.Generic;
using System.Reactive.Subjects;
using Flurl.Http;

namespace Belnono.UI.Common.Services.Web
{
    public interface IRestApiService
    {
        IObservable<T> Get<T>(string url);
        IObservable<T> Get<T>(string url, string queryName, string queryValue);
        IObservable<T> Get<T>(string url, IDictionary<string, string> queries);

        IObservable<TResult> Post<TResult>(string url);
        IObservable<TResult> Post<TResult>(string url, string queryName, string queryValue);

        IObservable<TResult> Post<TResult>(string url, IDictionary<string, string> queries);

        /// <summary>
        /// The result type cannot be inferred from the arguments, so callers must name both type
        /// arguments.
        /// </summary>
        IObservable<TResult> Post<TBody, TResult>(string url, TBody body);
        IObservable<TResult> Post<TBody, TResult>(string url, TBody body, string queryName, string queryValue);

        IObservable<TResult> Post<TBody, TResult>(string url, TBody body, IDictionary<string, string> queries);
    }
}
