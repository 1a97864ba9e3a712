// Stand-in for the Plugin.AudioRecorder package (not served by any registry): a plain device
// stand-in with no microphone, which writes a WAV file of silence as long as the recording ran.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace Plugin.AudioRecorder
{
    public class AudioRecorderService
    {
        const int SampleRate = 16000;
        readonly Stopwatch _stopwatch = new Stopwatch();
        TaskCompletionSource<string> _recording;

        public bool StopRecordingOnSilence { get; set; }

        public bool StopRecordingAfterTimeout { get; set; }

        public bool IsRecording { get; private set; }

        public string FilePath { get; private set; }

        /// <summary>
        /// Raised with the file path once a recording has stopped and its file is written.
        /// </summary>
        public event EventHandler<string> AudioInputReceived;

        /// <summary>
        /// Completes once recording runs; the task it gives completes with the file path when the
        /// recording stops.
        /// </summary>
        public Task<Task<string>> StartRecording()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Environment.GetEnvironmentVariable("BELNONO_DATA") ?? "data", "recordings")).FullName;
            FilePath = Path.Combine(folder, $"recording-{DateTime.Now:yyyyMMdd-HHmmss-fff}.wav");
            _recording = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            IsRecording = true;
            _stopwatch.Restart();
            return Task.FromResult(_recording.Task);
        }

        public Task StopRecording(bool continueProcessing = true)
        {
            if (!IsRecording)
            {
                return Task.CompletedTask;
            }
            _stopwatch.Stop();
            IsRecording = false;
            WriteSilence(FilePath, (int)(_stopwatch.Elapsed.TotalSeconds * SampleRate));
            if (continueProcessing)
            {
                AudioInputReceived?.Invoke(this, FilePath);
            }
            _recording.SetResult(FilePath);
            return Task.CompletedTask;
        }

        /// <summary>
        /// A mono 16-bit PCM WAV file of the given number of zero samples.
        /// </summary>
        static void WriteSilence(string path, int samples)
        {
            using var writer = new BinaryWriter(File.Create(path));
            var dataSize = samples * 2;
            writer.Write("RIFF"u8.ToArray());
            writer.Write(36 + dataSize);
            writer.Write("WAVEfmt "u8.ToArray());
            writer.Write(16);
            writer.Write((short)1);
            writer.Write((short)1);
            writer.Write(SampleRate);
            writer.Write(SampleRate * 2);
            writer.Write((short)2);
            writer.Write((short)16);
            writer.Write("data"u8.ToArray());
            writer.Write(dataSize);
            writer.Write(new byte[dataSize]);
        }
    }
}
