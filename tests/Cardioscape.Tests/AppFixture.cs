using System;
using System.IO;
using System.Net.Http;
using System.Text;
using Dravinor.StandIn.Player;
using Dravinor.StandIn.Server;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.UIElements.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cardioscape.Tests
{
    /// <summary>
    /// One server stand-in on a free loopback port and one player for all tests; the app's home,
    /// working directory and settings point at a fresh folder.
    /// </summary>
    public sealed class AppFixture : IDisposable
    {
        public static readonly string WorkDir = Directory.CreateTempSubdirectory("cardioscape-tests-").FullName;
        public ServerHost.Handle Server { get; }
        public PlayerHost Player { get; } = new PlayerHost();

        public AppFixture()
        {
            Environment.SetEnvironmentVariable("HOME", WorkDir);
            Directory.CreateDirectory(Path.Combine(WorkDir, "Downloads"));
            Directory.SetCurrentDirectory(WorkDir);
            Server = ServerHost.Start(QuizTests.QuizzesFile);
            Environment.SetEnvironmentVariable("OBVANEX_CORE_API_URL", Server.CoreApiUrl);
            Environment.SetEnvironmentVariable("OBVANEX_QUIZ_API_URL", Server.QuizApiUrl);
            Environment.SetEnvironmentVariable("OBVANEX_EULA_URL", Server.EulaUrl);
            Environment.SetEnvironmentVariable("OBVANEX_SMTP_HOST", "127.0.0.1");
        }

        /// <summary>
        /// Starts the app as a fresh launch would; prefs survive unless cleared.
        /// </summary>
        public void Start(bool clearPrefs = true)
        {
            if (clearPrefs)
            {
                PlayerPrefs.DeleteAll();
                PlayerPrefs.Save();
            }
            Player.Boot();
            Player.Wait(0.1);
        }

        public string SignUpAccount(string email, string password = "secret-pass-1")
        {
            using var client = new HttpClient();
            var body = $"{{\"email\":\"{email}\",\"password\":\"{password}\",\"display_name\":\"Dr {email}\",\"first_name\":\"Ada\",\"last_name\":\"Lee\",\"institution\":\"Heart Lab\",\"professional_title\":\"Surgeon\"}}";
            var response = client.PostAsync(Server.CoreApiUrl + "/users/sign-up", new StringContent(body, Encoding.UTF8, "application/json")).Result;
            Assert.True(response.IsSuccessStatusCode, response.Content.ReadAsStringAsync().Result);
            return password;
        }

        /// <summary>
        /// Signs up a new account and logs in through the login screen, up to the gallery.
        /// </summary>
        public void LogInToGallery(string email, string password = "secret-pass-1")
        {
            SignUpAccount(email, password);
            Start();
            Do($"type login-email-input {email}", $"type login-password-input {password}", "click login-button");
            Assert.True(Player.WaitUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "DravinorGallery"), "the gallery did not open");
            Player.Wait(0.5);
        }

        /// <summary>
        /// Waits for the licence panel in the gallery and agrees to it there, as a user does.
        /// </summary>
        public void AgreeToLicence()
        {
            Assert.True(Player.WaitUntil(() => UiDriver.Find("license-agreement-toggle") != null), "the licence did not show");
            Do("toggle license-agreement-toggle", "click YesButton");
        }

        /// <summary>
        /// Calls the server stand-in directly (setup and checks), as the given account when a token
        /// is given; returns the reply's JSON object.
        /// </summary>
        public Newtonsoft.Json.Linq.JObject Api(string method, string path, object body = null, string token = null)
        {
            using var client = new HttpClient();
            var request = new HttpRequestMessage(new HttpMethod(method), Server.CoreApiUrl + "/" + path);
            if (token != null)
                request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
            if (body != null)
                request.Content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            var response = client.Send(request);
            var text = response.Content.ReadAsStringAsync().Result;
            Assert.True(response.IsSuccessStatusCode, $"{method} {path}: {text}");
            return Newtonsoft.Json.Linq.JToken.Parse(text) as Newtonsoft.Json.Linq.JObject;
        }

        /// <summary>
        /// Uploads a file's bytes through the server's file flow, as the app does: its PUT URL, the
        /// bytes, then the completion with checksum and size.
        /// </summary>
        public void UploadFile(string fileId, byte[] bytes, string token)
        {
            var putUrl = (string)Api("GET", $"files/{fileId}", token: token)["file"]["put_presigned_url"];
            using (var client = new HttpClient())
                Assert.True(client.PutAsync(putUrl, new ByteArrayContent(bytes)).Result.IsSuccessStatusCode, "PUT " + putUrl);
            Api("PATCH", $"files/{fileId}", new { checksum = Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(bytes)), size = bytes.Length.ToString() }, token);
        }

        public string ApiToken(string email, string password = "secret-pass-1") =>
            (string)Api("POST", "users/login", new { email, password })["data"]["access_token"];

        public void Do(params string[] commands)
        {
            foreach (var command in commands)
            {
                var output = Player.Execute(command);
                Assert.False(output.StartsWith("error") || output.StartsWith("unknown"), command + ": " + output);
            }
        }

        public T Find<T>(string name) where T : VisualElement
        {
            return Assert.IsAssignableFrom<T>(UiDriver.Find(name));
        }

        public string Text(string name) => Find<Label>(name).text;

        public string Value(string name) => ((INotifyValueChanged<string>)UiDriver.Find(name)).value;

        public bool WaitForText(string name, string fragment) =>
            Player.WaitUntil(() => UiDriver.Find(name) is Label label && label.text != null && label.text.Contains(fragment));

        public void Dispose()
        {
            Server.Dispose();
        }
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }
}
