/*
 * Runs Xamarin.Forms without a screen. A single background thread named "main" takes posted
 * actions from a queue in order. BeginInvokeOnMainThread, the timers and the ticker's signals all
 * add to that queue, and IsInvokeRequired compares the caller against that same thread. Layout
 * questions get fixed answers: named font sizes, a light theme, default colors, small native sizes
 * and a 1080×1920 screen at scale 3. Isolated storage becomes a cache folder under the data
 * folder.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Belnono.Host
{
    /// <summary>
    /// What a phone platform gives Xamarin.Forms, without drawing: one main thread that runs what
    /// is posted to it, timers and a ticker on that thread, and screen facts.
    /// </summary>
    public sealed class PlatformServices : IPlatformServices
    {
        readonly BlockingCollection<Action> _mainQueue = new BlockingCollection<Action>();
        readonly Thread _mainThread;

        public PlatformServices()
        {
            _mainThread = new Thread(() =>
            {
                // GetConsumingEnumerable blocks until an action arrives and ends only after
                // CompleteAdding, once the queue is empty. A throwing action is printed to the
                // error stream and the loop goes on, so one failure does not stop the main thread.
                foreach (var action in _mainQueue.GetConsumingEnumerable())
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine($"main thread: {e}");
                    }
                }
            }) { IsBackground = true, Name = "main" };
            // As a background thread, it does not keep the process alive once Main returns.
            _mainThread.Start();
        }

        /// <summary>
        /// Any other thread must post its work, including the thread that created these services.
        /// </summary>
        public bool IsInvokeRequired => Thread.CurrentThread != _mainThread;

        public string RuntimePlatform => "Host";

        public void BeginInvokeOnMainThread(Action action) => _mainQueue.Add(action);

        public Ticker CreateTicker() => new HostTicker(this);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        /// <summary>
        /// The input's UTF-8 bytes are hashed with MD5 and written as 32 uppercase hex characters.
        /// </summary>
        public string GetHash(string input) => Convert.ToHexString(MD5.HashData(System.Text.Encoding.UTF8.GetBytes(input)));

        string IPlatformServices.GetMD5Hash(string input) => GetHash(input);

        /// <summary>
        /// Micro is 10, Small is 12, Large is 20, and Default, Medium and any other size are 14.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 12,
            NamedSize.Large => 20,
            _ => 14
        };

        public Color GetNamedColor(string name) => Color.Default;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        /// <summary>
        /// Each native view measures at most 100 by 40. For example, constraints of 300 by infinity
        /// give 100 by 40, and constraints of 60 by 20 give 60 by 20.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(Math.Min(widthConstraint, 100), Math.Min(heightConstraint, 40)));

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
            await new HttpClient().GetStreamAsync(uri, cancellationToken);

        /// <summary>
        /// HostApp.Start sets BELNONO_DATA to the full data path. Without that variable, the cache
        /// goes under a relative "data" folder in the working directory.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() =>
            new FolderStorage(Path.Combine(Environment.GetEnvironmentVariable("BELNONO_DATA") ?? "data", "cache"));

        public void OpenUriAction(Uri uri) => Console.WriteLine($"open: {uri}");

        /// <summary>
        /// This ends the main loop once the actions already queued have run. After that, adding to
        /// the queue throws InvalidOperationException.
        /// </summary>
        public void QuitApplication() => _mainQueue.CompleteAdding();

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            // Ticks come from the thread pool and each one posts the callback to the main queue.
            // With a 1 second interval, the callback runs about 1, 2 and 3 seconds after the
            // start, until it returns false and the timer is disposed.
            timer = new Timer(_ => BeginInvokeOnMainThread(() =>
            {
                if (!callback())
                {
                    timer.Dispose();
                }
            }), null, interval, interval);
        }

        /// <summary>
        /// Signals every 16 ms on the main thread, so animations run to their end.
        /// </summary>
        sealed class HostTicker : Ticker
        {
            readonly PlatformServices _platform;
            Timer _timer;

            public HostTicker(PlatformServices platform) => _platform = platform;

            /// <summary>
            /// Signals start at once and repeat every 16 ms. Each one runs SendSignals on the main
            /// thread, alongside the other posted actions.
            /// </summary>
            protected override void EnableTimer() =>
                _timer = new Timer(_ => _platform.BeginInvokeOnMainThread(() => SendSignals()), null, 0, 16);

            /// <summary>
            /// Does nothing when the timer was never enabled.
            /// </summary>
            protected override void DisableTimer() => _timer?.Dispose();
        }
    }

    /// <summary>
    /// The app's own store (Forms keeps its image cache there), a folder in the data folder.
    /// </summary>
    sealed class FolderStorage : IIsolatedStorageFile
    {
        readonly string _root;

        public FolderStorage(string root) => _root = Directory.CreateDirectory(root).FullName;

        /// <summary>
        /// Paths are relative to the root. An absolute path replaces the root, because Path.Combine
        /// keeps the last rooted part.
        /// </summary>
        string Full(string path) => Path.Combine(_root, path);

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTime(Full(path))));

        /// <summary>
        /// These work synchronously and return completed tasks. The caller gets the open
        /// FileStream.
        /// </summary>
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }

    public sealed class HostDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// 1080 by 1920 pixels is the scaled 360 by 640 times the factor of 3.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 3;
    }

    public sealed class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
