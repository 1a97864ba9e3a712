/*
 * Exception with a fixed message for a missing network connection.
 */
using System;

namespace Belnono.UI.Common.Services.NetworkState
{
    public sealed class NoNetworkException : Exception
    {
        public NoNetworkException() : base("There is no network connection") {}
    }
}
