/*
 * Wraps one Firebase Storage upload from a file path, a byte array or a stream, and reports its
 * progress as fractions. The factory methods each fill one source. Start begins the put for the
 * first non-null source in the order path, bytes, stream. It also hooks a progress observer that
 * pushes into a behavior subject and returns an observable that completes with the upload task.
 * ProgressFractions hands new subscribers the latest fraction, starting at 0. GetDownloadUrl asks
 * the same storage reference the upload writes to.
 */
using Plugin.Firebase.Storage;
using System;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;

namespace Belnono.UI.Common.Services.Upload
{
    public sealed class UploadJob
    {
        private readonly IStorageReference _storageReference;

        private readonly string _filePath;
        private readonly byte[] _bytes;
        private readonly Stream _stream;

        /// <summary>
        /// Seeded with 0.0 and never completed, so progress subscribers get no completion signal
        /// when the upload ends.
        /// </summary>
        private readonly ISubject<double> _progressFractionSubject;

        public static UploadJob FromFilePath(IStorageReference reference, string filePath)
        {
            return new UploadJob(reference, filePath);
        }

        public static UploadJob FromBytes(IStorageReference reference, byte[] bytes)
        {
            return new UploadJob(reference, bytes: bytes);
        }

        public static UploadJob FromStream(IStorageReference reference, Stream stream)
        {
            return new UploadJob(reference, stream: stream);
        }

        private UploadJob(IStorageReference storageReference, string filePath = null, byte[] bytes = null,
            Stream stream = null)
        {
            _storageReference = storageReference;
            _filePath = filePath;
            _bytes = bytes;
            _stream = stream;
            _progressFractionSubject = new BehaviorSubject<double>(0.0);
        }

        public IObservable<Unit> Start()
        {
            // StartAsync runs when Start is called, not on subscription. Calling Start twice
            // begins two puts.
            return StartAsync().ToObservable();
        }

        private Task StartAsync()
        {
            if (_filePath != null) return UploadViaFilePathAsync();
            if (_bytes != null) return UploadViaBytesAsync();
            if (_stream != null) return UploadViaStreamAsync();

            // Reached only when every source is null, for example FromFilePath(reference, null).
            // It throws synchronously from Start rather than as an observable error.
            throw new ArgumentNullException();
        }

        private Task UploadViaFilePathAsync()
        {
            var uploadTask = _storageReference.PutFile(_filePath);
            uploadTask.AddObserver(StorageTaskStatus.Progress,
                (IStorageTaskSnapshot x) => { _progressFractionSubject.OnNext(x.TransferredFraction); }
            );

            return uploadTask.AwaitAsync();
        }

        private Task UploadViaBytesAsync()
        {
            var uploadTask = _storageReference.PutBytes(_bytes);
            uploadTask.AddObserver(StorageTaskStatus.Progress,
                (IStorageTaskSnapshot x) => { _progressFractionSubject.OnNext(x.TransferredFraction); }
            );

            return uploadTask.AwaitAsync();
        }

        private Task UploadViaStreamAsync()
        {
            var uploadTask = _storageReference.PutStream(_stream);
            // The stream fraction is computed from transferred bytes over the stream length. For
            // example, 512 of 2048 gives 0.25, so the stream must report a Length.
            uploadTask.AddObserver(StorageTaskStatus.Progress,
                (IStorageTaskSnapshot x) => { _progressFractionSubject.OnNext((double) x.TransferredUnitCount / _stream.Length); }
            );

            return uploadTask.AwaitAsync();
        }

        public IObservable<string> GetDownloadUrl()
        {
            return _storageReference.GetDownloadUrlAsync().ToObservable();
        }

        public IObservable<double> ProgressFractions => _progressFractionSubject.AsObservable();
    }
}
