using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;
using ValraLor.Server;
using Xunit;

namespace ValraLor.Tests
{
    /// <summary>
    /// Starts the web-services stand-in on a free loopback port and points VALRALOR_URLS at it before
    /// the first AsyncExecutor is made; keeps what the server writes to its output (the "e-mails").
    /// </summary>
    public class ServerFixture : IAsyncLifetime
    {
        public const string Anna = "anna@valralor.example", AnnaPass = "anna123";
        public WebApplication App;
        public string Url;
        readonly StringBuilder output = new StringBuilder();

        public async Task InitializeAsync()
        {
            Console.SetOut(new TeeWriter(Console.Out, output));
            App = ServerApp.Build(new[] { "--urls", "http://127.0.0.1:0" });
            await App.StartAsync();
            Url = App.Urls.First();
            Environment.SetEnvironmentVariable("VALRALOR_URLS", Url + "/mb.geturls.php");
        }

        public Task DisposeAsync() => App.StopAsync();

        public string Output { get { lock (output) return output.ToString(); } }

        /// <summary>The code that the server "e-mailed" last to this address.</summary>
        public string MailedCode(string email) =>
            Output.Split('\n').Last(l => l.StartsWith("mail to " + email + ":")).Split(' ').Last().Trim();

        /// <summary>A new user with the password "pw1", so a test's changes reach no other test.</summary>
        public async Task<string> NewUser()
        {
            string email = Guid.NewGuid().ToString("N") + "@mail.example";
            Assert.Equal(1, (int)JObject.Parse(await (await AsyncExecutor.NewInstance()).UserRegister(email, "pw1"))["rs"]);
            return email;
        }

        public async Task<string> Login(string email = Anna, string pass = AnnaPass)
        {
            var executor = await AsyncExecutor.NewInstance();
            return (string)JObject.Parse(await executor.UserLogin(email, pass, 37.9755, 23.7348))["token"];
        }

        class TeeWriter : StringWriter
        {
            readonly TextWriter first; readonly StringBuilder copy;
            public TeeWriter(TextWriter first, StringBuilder copy) { this.first = first; this.copy = copy; }
            public override void Write(char value) { first.Write(value); lock (copy) copy.Append(value); }
            public override void Write(string value) { first.Write(value); lock (copy) copy.Append(value); }
            public override void WriteLine(string value) => Write(value + "\n");
        }
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture> { }
}
