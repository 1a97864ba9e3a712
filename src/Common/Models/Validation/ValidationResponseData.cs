/*
 * Wraps a single is_valid flag and serializes it with Json.NET under that key.
 */
using Newtonsoft.Json;

namespace Belnono.UI.Common.Models.Validation
{
    public sealed class ValidationResponseData
    {
        public ValidationResponseData(bool isValid)
        {
            IsValid = isValid;
        }
        
        [JsonProperty("is_valid")] public bool IsValid { get; private set; }
        
        public string ToJson() => JsonConvert.SerializeObject(this);
    }
}
