// Stand-in for Plugin.Firebase's Storage (the service cannot be reached here): files copied under
// storage/ in the data folder, in chunks, each reported as progress; the download URL is the file
// URL of the stored copy.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Plugin.Firebase.Common;

namespace Plugin.Firebase.Storage
{
    public enum StorageTaskStatus
    {
        Progress
    }

    public interface IStorageTaskSnapshot
    {
        long TransferredUnitCount { get; }
        double TransferredFraction { get; }
    }

    public interface IStorageTransferTask
    {
        void AddObserver(StorageTaskStatus status, Action<IStorageTaskSnapshot> observer);
        Task AwaitAsync();
    }

    public interface IStorageReference
    {
        IStorageReference GetChild(string path);
        IStorageTransferTask PutFile(string filePath);
        IStorageTransferTask PutBytes(byte[] bytes);
        IStorageTransferTask PutStream(Stream stream);
        Task<string> GetDownloadUrlAsync();
    }

    public interface IFirebaseStorage
    {
        IStorageReference GetRootReference();
    }

    public static class CrossFirebaseStorage
    {
        public static IFirebaseStorage Current { get; } = new FirebaseStorageImplementation();
    }

    public sealed class FirebaseStorageImplementation : IFirebaseStorage
    {
        public IStorageReference GetRootReference() => new StorageReference("");
    }

    sealed class StorageReference : IStorageReference
    {
        readonly string _path;

        public StorageReference(string path) => _path = path;

        string FullPath => DataFolder.Combine("storage", _path);

        public IStorageReference GetChild(string path) => new StorageReference(_path == "" ? path : $"{_path}/{path}");

        public IStorageTransferTask PutFile(string filePath) => new TransferTask(() => File.OpenRead(filePath), FullPath);

        public IStorageTransferTask PutBytes(byte[] bytes) => new TransferTask(() => new MemoryStream(bytes), FullPath);

        public IStorageTransferTask PutStream(Stream stream) => new TransferTask(() => stream, FullPath);

        /// <summary>
        /// Answers a file URI for the local copy, where Firebase Storage gives an HTTPS download
        /// URL.
        /// </summary>
        public Task<string> GetDownloadUrlAsync() =>
            File.Exists(FullPath)
                ? Task.FromResult(new Uri(FullPath).AbsoluteUri)
                : Task.FromException<string>(new FirebaseException($"Object does not exist: {_path}"));
    }

    /// <summary>
    /// The copy starts when the task is awaited, so observers added before that see every chunk.
    /// </summary>
    sealed class TransferTask : IStorageTransferTask
    {
        const int ChunkSize = 64 * 1024;
        readonly Func<Stream> _openSource;
        readonly string _target;
        readonly List<(StorageTaskStatus status, Action<IStorageTaskSnapshot> observer)> _observers = new List<(StorageTaskStatus, Action<IStorageTaskSnapshot>)>();
        Task _transfer;

        public TransferTask(Func<Stream> openSource, string target)
        {
            _openSource = openSource;
            _target = target;
        }

        public void AddObserver(StorageTaskStatus status, Action<IStorageTaskSnapshot> observer) => _observers.Add((status, observer));

        /// <summary>
        /// Unlike Firebase Storage, where an upload starts as soon as PutFile, PutBytes or
        /// PutStream is called, nothing is copied until AwaitAsync is first called.
        /// </summary>
        public Task AwaitAsync() => _transfer ??= Task.Run(Transfer);

        async Task Transfer()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_target));
            using var source = _openSource();
            using var target = File.Create(_target);
            var total = source.CanSeek ? source.Length : -1;
            var buffer = new byte[ChunkSize];
            long transferred = 0;
            int read;
            while ((read = await source.ReadAsync(buffer, 0, buffer.Length)) > 0)
            {
                await target.WriteAsync(buffer, 0, read);
                transferred += read;
                var snapshot = new Snapshot(transferred, total);
                _observers.FindAll(x => x.status == StorageTaskStatus.Progress).ForEach(x => x.observer(snapshot));
            }
        }

        sealed class Snapshot : IStorageTaskSnapshot
        {
            public Snapshot(long transferred, long total)
            {
                TransferredUnitCount = transferred;
                TotalUnitCount = total;
            }

            public long TransferredUnitCount { get; }
            public long TotalUnitCount { get; }
            public double TransferredFraction => TotalUnitCount > 0 ? (double)TransferredUnitCount / TotalUnitCount : 0;
        }
    }
}
