/*
 * Lets the user pick one file of the given kinds and then checks its extension against a fixed
 * list per kind. The kinds become picker type strings through FilePickerConfig; after picking, the
 * extension is checked again here, and the accepted file is kept in PickedFileData. Cancelling and
 * a wrong extension are reported as separate exception types.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;

namespace Belnono.UI.Common.Services.FilePicker
{
    public sealed class FilePickerTypeException : System.Exception
    {
        public FilePickerTypeException(string message) : base(message) {}
    }
    
    public sealed class NoFilePickedException : System.Exception
    {
        public NoFilePickedException() : base("The user didn't pick a file") {}
    }

    public sealed class FilePickerService : IFilePickerService
    {
        private readonly FilePickerConfig _config;

        public FilePickerService(FilePickerConfig config) => _config = config;
        
        /// <summary>
        /// Holds the last accepted file; a cancelled pick or a rejected file leaves it null.
        /// </summary>
        public FileData PickedFileData { get; private set; }

        public async Task<FileData> PickFileAsync(params FilePickerType[] allowedTypes)
        {
            PickedFileData = await CrossFilePicker.Current.PickFile(_config.GetTypes(allowedTypes).ToArray());
            if(PickedFileData == null)
            {
                throw new NoFilePickedException();
            }
            // For example, Song.MP3 with AudioWildCard gives .mp3 after lowering and is accepted,
            // while with AudioWav only .wav matches and it is rejected.
            if(IsFileAllowed(PickedFileData, allowedTypes)) return PickedFileData;
            
            var fileName = PickedFileData.FileName;
            PickedFileData = null;
            throw new FilePickerTypeException($"File type is not allowed: {fileName}");

        }

        private static bool IsFileAllowed(FileData fileData, IEnumerable<FilePickerType> allowedTypes)
        {
            var allowedFileEndings = allowedTypes.SelectMany(GetAllowedFileEndings);
            // A name without an extension gives an empty string, and a call with no allowed types
            // gives no endings, so both cases are rejected.
            return allowedFileEndings.Contains(Path.GetExtension(fileData.FileName)?.ToLower());
        }

        private static IEnumerable<string> GetAllowedFileEndings(FilePickerType type)
        {
            switch(type)
            {
                case FilePickerType.AudioWildCard:
                    yield return ".wav";
                    yield return ".mp3";
                    yield return ".ogg";
                    break;

                case FilePickerType.AudioWav:
                    yield return ".wav";
                    break;

                case FilePickerType.VideoWildCard:
                    yield return ".mpeg";
                    yield return ".mp4";
                    yield return ".webm";
                    yield return ".mov";
                    break;

                case FilePickerType.VideoMP4:
                    yield return ".mp4";
                    break;
            }
        }
    }
}
