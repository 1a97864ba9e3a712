/*
 * Translates FilePickerType values into the picker type strings supplied at construction, one
 * string per value, in the order given.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Belnono.UI.Common.Services.FilePicker
{
    public sealed class FilePickerConfig
    {
        public FilePickerConfig(string audioWildCard, string audioWav, string videoWildCard, string videoMp4)
        {
            AudioWildCard = audioWildCard;
            AudioWav = audioWav;
            VideoWildCard = videoWildCard;
            VideoMP4 = videoMp4;
        }

        public string AudioWildCard { get; }
        public string AudioWav { get; }
        public string VideoWildCard { get; }
        public string VideoMP4 { get; }

        /// <summary>
        /// Select is deferred, so an unknown type throws its ArgumentException only when the result
        /// is enumerated, not when GetTypes is called.
        /// </summary>
        public IEnumerable<string> GetTypes(IEnumerable<FilePickerType> types) => types.Select(GetPickerType);

        /// <summary>
        /// Any value outside the four handled cases reaches the discard arm.
        /// </summary>
        private string GetPickerType(FilePickerType type) => type switch {
            FilePickerType.AudioWildCard => AudioWildCard,
            FilePickerType.AudioWav => AudioWav,
            FilePickerType.VideoWildCard => VideoWildCard,
            FilePickerType.VideoMP4 => VideoMP4,
            _ => throw new ArgumentException($"Unknown FilePickerType: {type}")
        };
    }
}
