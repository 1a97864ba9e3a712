/*
 * Request body that pairs a validation type with a file URL and serializes to the keys
 * validation_type and file_url.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Belnono.UI.Common.Models.Validation
{
    public sealed class ValidationRequestData
    {
        public ValidationRequestData(ValidationType validationType, string fileUrl)
        {
            ValidationType = validationType;
            FileUrl = fileUrl;
        }

        /// <summary>
        /// StringEnumConverter writes the enum member's name instead of its number, so a receiver
        /// sees text such as the member name, not 0 or 1.
        /// </summary>
        [JsonProperty("validation_type")]
        [JsonConverter(typeof(StringEnumConverter))]
        public ValidationType ValidationType { get; private set; }
        
        [JsonProperty("file_url")] public string FileUrl { get; private set; }
        
        public string ToJson() => JsonConvert.SerializeObject(this);
    }
}
