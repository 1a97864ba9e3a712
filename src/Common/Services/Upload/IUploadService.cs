/*
 * Uploads keyed by id from a file path, a byte array or a stream with extension, then per id
 * exposes the download URL, progress fractions and whether its job is running.
 */
namespace Belnono.UI.Common.Services.Upload {
    using System;
    using System.IO;
    using System.Reactive;

    public interface IUploadService {
        IObservable<Unit> StartUpload(string id, string filePath);
        IObservable<Unit> StartUpload(string id, byte[] bytes, string fileExtension);
        IObservable<Unit> StartUpload(string id, Stream stream, string fileExtension);
        IObservable<string> GetDownloadUrl(string id);
        IObservable<double> GetProgressFractions(string id);
        bool IsJobRunning(string id);
    }
}
