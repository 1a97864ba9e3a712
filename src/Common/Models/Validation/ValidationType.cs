/*
 * Kinds of data validation, serialized by their EnumMember strings, such as upload_url.
 */
namespace Belnono.UI.Common.Models.Validation {
    using System.Runtime.Serialization;

    public enum ValidationType {
        [EnumMember(Value = "undefined")]
        Undefined,
        [EnumMember(Value = "upload_url")]
        UploadUrl
    }
}
