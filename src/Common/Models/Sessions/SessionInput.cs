/*
 * An immutable description of what a session should process and which outputs to produce. It is
 * serialized with snake_case keys and enum names.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Belnono.UI.Common.Models.Sessions
{
    public sealed class SessionInput
    {
        /// <summary>
        /// Only the category is required. By default there is one speaker and all three outputs are
        /// requested.
        /// </summary>
        public SessionInput(InputCategory inputCategory, InputFileType fileType = InputFileType.Undefined, string fileUrl = null, long numberOfSpeakers = 1, bool shouldOutputImages = true, bool shouldOutputCategories = true, bool shouldOutputKeywords = true)
        {
            InputCategory = inputCategory;
            FileType = fileType;
            FileUrl = fileUrl;
            NumberOfSpeakers = numberOfSpeakers;
            // Images are always dropped for audio input. For example, FileType Audio with
            // shouldOutputImages true stores false.
            ShouldOutputImages = shouldOutputImages && FileType != InputFileType.Audio;
            ShouldOutputCategories = shouldOutputCategories;
            ShouldOutputKeywords = shouldOutputKeywords;
        }

        /// <summary>
        /// StringEnumConverter writes the enum member name instead of its number.
        /// </summary>
        [JsonProperty("input_category"), JsonConverter(typeof(StringEnumConverter))]
        public InputCategory InputCategory { get; private set; }

        [JsonProperty("file_url")]
        public string FileUrl { get; private set; }

        [JsonProperty("file_type"), JsonConverter(typeof(StringEnumConverter))]
        public InputFileType FileType { get; private set; }

        [JsonProperty("number_of_speakers")]
        public long NumberOfSpeakers { get; private set; }

        [JsonProperty("should_output_images")]
        public bool ShouldOutputImages { get; private set; }

        [JsonProperty("should_output_categories")]
        public bool ShouldOutputCategories { get; private set; }

        [JsonProperty("should_output_keywords")]
        public bool ShouldOutputKeywords { get; private set; }
    }
}
