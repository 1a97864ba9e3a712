// Stand-in for Plugin.Firebase's Functions (the backend cannot be reached here): the app's
// callable functions, done on the Firestore stand-in for the signed-in user. Speech-to-text is
// not rebuilt: nothing moves a session past "uploaded".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Firebase.Auth;
using Plugin.Firebase.Common;
using Plugin.Firebase.Firestore;

namespace Plugin.Firebase.Functions
{
    public interface IHttpsCallable
    {
        Task CallAsync(string dataJson = null);
        Task<T> CallAsync<T>(string dataJson = null);
    }

    public interface IFirebaseFunctions
    {
        IHttpsCallable GetHttpsCallable(string name);
    }

    public static class CrossFirebaseFunctions
    {
        public static IFirebaseFunctions Current { get; } = new FirebaseFunctionsImplementation();
    }

    public sealed class FirebaseFunctionsImplementation : IFirebaseFunctions
    {
        static readonly string[] MediaFileEndings = { ".wav", ".mp3", ".ogg", ".mpeg", ".mp4", ".webm", ".mov" };

        static readonly Dictionary<string, Func<JObject, JObject>> _functions = new Dictionary<string, Func<JObject, JObject>>
        {
            ["createSessionDetail"] = CreateSessionDetail,
            ["handleSessionFileUploadResult"] = HandleSessionFileUploadResult,
            ["validateData"] = ValidateData,
            ["copySessionsToDefaultBoard"] = CopySessionsToDefaultBoard,
            ["registerFcmToken"] = x => ChangeFcmTokens(x, (tokens, token) => tokens.Append(token)),
            ["unregisterFcmToken"] = x => ChangeFcmTokens(x, (tokens, token) => tokens.Where(y => y != token))
        };

        public IHttpsCallable GetHttpsCallable(string name) => new HttpsCallable(name);

        sealed class HttpsCallable : IHttpsCallable
        {
            readonly string _name;

            public HttpsCallable(string name) => _name = name;

            public Task CallAsync(string dataJson = null) => CallAsync<JObject>(dataJson);

            public Task<T> CallAsync<T>(string dataJson = null) =>
                Task.Run(() =>
                {
                    if (!_functions.TryGetValue(_name, out var function))
                    {
                        throw new FirebaseException($"NOT_FOUND: no function {_name}");
                    }
                    // The argument JSON is parsed locally, and the handler's JObject is converted
                    // to T with no network request; an unknown name throws here with a NOT_FOUND
                    // message.
                    return function(dataJson == null ? new JObject() : JObject.Parse(dataJson)).ToObject<T>();
                });
        }

        static IFirebaseUser SignedInUser =>
            CrossFirebaseAuth.Current.CurrentUser ?? throw new FirebaseException("UNAUTHENTICATED: no user is signed in");

        /// <summary>
        /// Stores the detail and its summary under the workspace, board and group (creating the
        /// board and group documents when missing) with status created; answers the session id.
        /// </summary>
        static JObject CreateSessionDetail(JObject data)
        {
            var user = SignedInUser;
            var id = Guid.NewGuid().ToString("N");
            var workspaceId = (string)data["workspace_id"];
            var board = (JObject)data["board"];
            var group = (JObject)data["group"];
            var now = JToken.FromObject(DateTimeOffset.Now);
            Store.Change(store =>
            {
                var boardPath = $"workspaces/{workspaceId}/boards/{board["id"]}";
                var groupPath = $"{boardPath}/groups/{group["id"]}";
                if (store[boardPath] == null)
                {
                    store[boardPath] = board;
                }
                if (store[groupPath] == null)
                {
                    store[groupPath] = group;
                }
                store[$"session_details/{id}"] = new JObject
                {
                    ["title"] = data["title"],
                    ["workspace_id"] = workspaceId,
                    ["firebase_status"] = "created",
                    ["creation_date"] = now,
                    ["board"] = board,
                    ["group"] = group,
                    ["creator"] = store[$"users/{user.Uid}"] ?? new JObject { ["id"] = user.Uid, ["email"] = user.Email },
                    ["input"] = data["input"]
                };
                store[$"{groupPath}/sessions/{id}"] = new JObject
                {
                    ["title"] = data["title"],
                    ["creation_date"] = now,
                    ["firebase_status"] = "created"
                };
            });
            return new JObject { ["session_id"] = id };
        }

        /// <summary>
        /// Uploaded with the file URL, or upload failed when there is none, in both documents.
        /// </summary>
        static JObject HandleSessionFileUploadResult(JObject data)
        {
            var sessionId = (string)data["session_id"];
            var fileUrl = (string)data["file_url"];
            Store.Change(store =>
            {
                var detail = store[$"session_details/{sessionId}"] as JObject
                             ?? throw new FirebaseException($"NOT_FOUND: no session {sessionId}");
                var summary = store[$"workspaces/{detail["workspace_id"]}/boards/{detail["board"]?["id"]}/groups/{detail["group"]?["id"]}/sessions/{sessionId}"] as JObject;
                foreach (var document in new[] { detail, summary }.Where(x => x != null))
                {
                    document["firebase_status"] = fileUrl == null ? "upload_failed" : "uploaded";
                    document["file_url"] = fileUrl;
                }
            });
            return new JObject();
        }

        /// <summary>
        /// Valid when the URL names a file of an audio or video type the app accepts.
        /// </summary>
        static JObject ValidateData(JObject data)
        {
            var isValid = Uri.TryCreate((string)data["file_url"], UriKind.Absolute, out var uri) &&
                          MediaFileEndings.Contains(Path.GetExtension(uri.AbsolutePath).ToLowerInvariant());
            return new JObject { ["is_valid"] = isValid };
        }

        /// <summary>
        /// Sessions kept directly under the signed-in user's workspace, as before boards and groups,
        /// move into the default board and group.
        /// </summary>
        static JObject CopySessionsToDefaultBoard(JObject data)
        {
            var workspacePath = $"workspaces/{SignedInUser.Email}";
            Store.Change(store =>
            {
                var now = JToken.FromObject(DateTimeOffset.Now);
                var boardPath = $"{workspacePath}/boards/default";
                var groupPath = $"{boardPath}/groups/default";
                store[boardPath] ??= new JObject { ["id"] = "default", ["title"] = "Default", ["creation_date"] = now };
                store[groupPath] ??= new JObject { ["id"] = "default", ["title"] = "Default", ["creation_date"] = now };
                foreach (var session in store.Properties().Where(x => Store.Parent(x.Name) == $"{workspacePath}/sessions").ToList())
                {
                    var id = Store.Id(session.Name);
                    store[$"{groupPath}/sessions/{id}"] = session.Value;
                    if (store[$"session_details/{id}"] is JObject detail)
                    {
                        detail["board"] = store[boardPath].DeepClone();
                        detail["group"] = store[groupPath].DeepClone();
                    }
                    session.Remove();
                }
            });
            return new JObject();
        }

        static JObject ChangeFcmTokens(JObject data, Func<IEnumerable<string>, string, IEnumerable<string>> change)
        {
            var uid = SignedInUser.Uid;
            Store.Change(store =>
            {
                var user = store[$"users/{uid}"] as JObject ?? throw new FirebaseException($"NOT_FOUND: no user {uid}");
                var tokens = (user["fcm_tokens"] as JArray)?.Values<string>() ?? Enumerable.Empty<string>();
                user["fcm_tokens"] = new JArray(change(tokens, (string)data["fcm_token"]).Distinct());
            });
            return new JObject();
        }
    }
}
