/*
 * Media kinds of a session's input file, serialized as their EnumMember strings.
 */
namespace Belnono.UI.Common.Models.Sessions {
    using System.Runtime.Serialization;

    public enum InputFileType {
        [EnumMember(Value = "undefined")]
        Undefined,
        [EnumMember(Value = "audio")]
        Audio,
        [EnumMember(Value = "video")]
        Video
    }
}
