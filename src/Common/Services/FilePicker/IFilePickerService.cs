/*
 * File picking limited to the given FilePickerType filters, each either a wildcard or one format
 * for audio or video, with the picked file exposed through PickedFileData.
 */
namespace Belnono.UI.Common.Services.FilePicker {
    using System.Threading.Tasks;
    using Plugin.FilePicker.Abstractions;

    public enum FilePickerType {
        AudioWildCard,
        AudioWav,
        VideoWildCard,
        VideoMP4
    }

    public interface IFilePickerService {
        Task<FileData> PickFileAsync(params FilePickerType[] allowedTypes);
        FileData PickedFileData { get; }
    }
}
