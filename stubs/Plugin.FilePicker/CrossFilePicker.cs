// Stand-in for the Xam.Plugin.FilePicker package (not served by any registry): a plain device
// stand-in whose user picks the file that BELNONO_PICK_FILE names; none named is a cancelled pick.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.FilePicker.Abstractions;

namespace Plugin.FilePicker.Abstractions
{
    public class FileData
    {
        public FileData(string filePath)
        {
            FilePath = filePath;
            FileName = Path.GetFileName(filePath);
        }

        public string FileName { get; }

        public string FilePath { get; }

        public Stream GetStream() => File.OpenRead(FilePath);
    }

    public interface IFilePicker
    {
        /// <summary>
        /// The types are what a phone's picker filters by; the answer is null when nothing was
        /// picked.
        /// </summary>
        Task<FileData> PickFile(string[] allowedTypes = null);
    }
}

namespace Plugin.FilePicker
{
    public static class CrossFilePicker
    {
        public static IFilePicker Current { get; } = new SettingFilePicker();

        sealed class SettingFilePicker : IFilePicker
        {
            public Task<FileData> PickFile(string[] allowedTypes = null)
            {
                var path = Environment.GetEnvironmentVariable("BELNONO_PICK_FILE");
                return Task.FromResult(string.IsNullOrEmpty(path) ? null : new FileData(Path.GetFullPath(path)));
            }
        }
    }
}
