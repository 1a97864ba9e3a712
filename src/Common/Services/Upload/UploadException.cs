/*
 * Thrown by UploadService when an id has no upload job.
 */
using System;

namespace Belnono.UI.Common.Services.Upload
{
    public sealed class UploadException : Exception
    {
        public UploadException(string message) : base(message)
        {
        }
    }
}
