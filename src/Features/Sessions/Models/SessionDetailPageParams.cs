/*
 * Holds the session detail page's parameters, a session id and an optional session file, and
 * converts them to and from JSON under the keys session_id and file. If parsing fails, the whole
 * string is taken as a bare session id.
 */
using System;
using Belnono.UI.Common.Models.Sessions;
using Newtonsoft.Json;

namespace Belnono.UI.Features.Sessions.Models
{
  public sealed class SessionDetailPageParams
  {
    [JsonProperty("session_id")] public string        SessionId { get; }
    [JsonProperty("file")]       public SessionFile File      { get; }


    /// <summary>
    /// Any exception from the deserializer falls back to the plain-id form. For example, the input
    /// abc is not JSON, so it yields SessionId "abc" and File null.
    /// </summary>
    public static SessionDetailPageParams FromParamString(string paramString)
    {
      try
      {
        return JsonConvert.DeserializeObject<SessionDetailPageParams>(paramString);
      }
      catch (Exception)
      {
        return new SessionDetailPageParams(paramString);
      }
    }


    public SessionDetailPageParams(string sessionId = null, SessionFile file = null)
    {
      SessionId = sessionId;
      File      = file;
    }


    public string ToJson()
    {
      return JsonConvert.SerializeObject(this);
    }
  }
}
