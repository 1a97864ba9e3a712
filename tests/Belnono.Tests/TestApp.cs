using System;
using System.IO;
using System.Linq;
using System.Threading;
using Belnono.Host;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Belnono.Tests
{
    /// <summary>
    /// The app started through host/ on a data folder of its own, with the shop stand-in beside
    /// it, as the README's start command does.
    /// </summary>
    public sealed class TestApp : IDisposable
    {
        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(20);
        public const string ShopToken = "local-shop-token";
        readonly StringWriter _output = new StringWriter();

        public TestApp(Action<TestApp> prepare = null, bool optInAnswered = true)
        {
            Data = Path.Combine(Path.GetTempPath(), "belnono-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Data);
            Environment.SetEnvironmentVariable("BELNONO_DATA", Data);
            Shop = ShopServer.Program.Create("http://127.0.0.1:0", ShopToken, Data);
            Shop.StartAsync().GetAwaiter().GetResult();
            WriteJson("remote_config.json", new JObject { ["base_url_crm"] = $"{Shop.Urls.First()}/customers" });
            if (optInAnswered)
            {
                SetPreference("did_show_analytics_opt_in_dialog", true);
            }
            prepare?.Invoke(this);
        }

        public string Data { get; }

        public WebApplication Shop { get; }

        public HostApp Host { get; private set; }

        public string Output => _output.ToString();

        public TestApp Start(string link = null)
        {
            Host = HostApp.Start(Data, link, TextWriter.Synchronized(_output));
            return this;
        }

        /// <summary>
        /// An account, signed in, with its user document and stored workspace, as after a
        /// sign-in.
        /// </summary>
        public TestApp SignedIn(string uid = "u1", string email = "anna@example.com", string firstName = "Anna", string lastName = "Berg")
        {
            WriteJson("auth.json", new JObject
            {
                ["accounts"] = new JArray(new JObject { ["uid"] = uid, ["email"] = email }),
                ["current_uid"] = uid
            });
            ChangeJson("firestore.json", x => x[$"users/{uid}"] = new JObject
            {
                ["id"] = uid, ["email"] = email, ["first_name"] = firstName, ["last_name"] = lastName
            });
            SetPreference("workspace_id", email);
            SetPreference("migration_version", 1);
            return this;
        }

        public void SetPreference(string key, object value) => ChangeJson("preferences.json", x => x[key] = JToken.FromObject(value));

        /// <summary>
        /// Reads again while the app is in the middle of writing the file.
        /// </summary>
        public JObject ReadJson(string name)
        {
            var path = Path.Combine(Data, name);
            for (var i = 0; ; i++)
            {
                try
                {
                    return File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
                }
                catch (Newtonsoft.Json.JsonReaderException) when (i < 50)
                {
                    Thread.Sleep(10);
                }
            }
        }

        public void WriteJson(string name, JObject json) => File.WriteAllText(Path.Combine(Data, name), json.ToString());

        public void ChangeJson(string name, Action<JObject> change)
        {
            var json = ReadJson(name);
            change(json);
            WriteJson(name, json);
        }

        /// <summary>
        /// The texts in the outbox of this kind (mail, share, signin-link), oldest first.
        /// </summary>
        public string[] Outbox(string kind) =>
            Directory.Exists(Path.Combine(Data, "outbox"))
                ? Directory.GetFiles(Path.Combine(Data, "outbox"), $"*-{kind}.txt").OrderBy(x => x).Select(File.ReadAllText).ToArray()
                : new string[0];

        public Dialog NextDialog() => Host.NextDialog(Timeout);

        /// <summary>
        /// The next dialog, which must have this title.
        /// </summary>
        public Dialog NextDialog(string title)
        {
            var dialog = NextDialog();
            Assert.True(dialog.Title == title, $"Expected {title}, shown: {dialog}\n{Output}");
            return dialog;
        }

        public void WaitUntil(Func<bool> condition, string what)
        {
            try
            {
                Host.WaitUntil(condition, Timeout, what);
            }
            catch (TimeoutException e)
            {
                throw new TimeoutException($"{e.Message}; the app printed:\n{Output}");
            }
        }

        /// <summary>
        /// Until then the app uses its default remote config, which names no shop here.
        /// </summary>
        public void WaitForRemoteConfig() => WaitUntil(() => File.Exists(Path.Combine(Data, "remote_config_activated.json")), "the remote config fetch");

        public void WaitForLog(string text, string what) =>
            WaitUntil(() => Directory.GetFiles(Path.Combine(Data, "logs")).Any(x => File.ReadAllText(x).Contains(text)), what);

        public void WaitForPage<TPage>() => WaitUntil(() => Host.CurrentPage is TPage, typeof(TPage).Name);

        public TViewModel ViewModel<TViewModel>() => (TViewModel)Host.OnMain(() => Host.CurrentPage.BindingContext);

        public void Dispose()
        {
            Host?.Stop();
            Shop.StopAsync().GetAwaiter().GetResult();
            Environment.SetEnvironmentVariable("BELNONO_PICK_FILE", null);
            Environment.SetEnvironmentVariable("BELNONO_DENIED_PERMISSIONS", null);
            // The app's background work may still write into the folder for a moment.
            Thread.Sleep(100);
        }
    }
}
