/*
 * Categories of a session's input, with EnumMember values setting the serialized string of each
 * member.
 */
namespace Belnono.UI.Common.Models.Sessions {
    using System.Runtime.Serialization;

    public enum InputCategory {
        [EnumMember(Value = "undefined")]
        Undefined,
        [EnumMember(Value = "article")]
        Article,
        [EnumMember(Value = "meeting")]
        Meeting,
        [EnumMember(Value = "googlemeet")]
        GoogleMeet
    }
}
