/*
 * Holds one push token and serializes it with Json.NET into a JSON object whose single key is
 * fcm_token.
 */
using Newtonsoft.Json;

namespace Belnono.UI.Common.Models
{
    public sealed class RegisterFcmTokenRequestData
    {
        public RegisterFcmTokenRequestData(string fcmToken)
        {
            FcmToken = fcmToken;
        }
        
        [JsonProperty("fcm_token")] public string FcmToken { get; private set; }
        
        public string ToJson() => JsonConvert.SerializeObject(this);
    }
}
