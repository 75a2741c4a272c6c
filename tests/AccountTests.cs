using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace ValraLor.Tests
{
    /// <summary>The account's screens on the device: SplashScreen, LoginScreen, the walkthrough.</summary>
    [Collection("server")]
    public class AccountTests
    {
        readonly ServerFixture server;
        public AccountTests(ServerFixture server) { this.server = server; }

        [Fact]
        public async Task LogIn_OpensTheWalkthroughFirstThenTheMainScreen()
        {
            // A fresh address each run, so registering is never refused because an earlier run
            // against the shared server already took it.
            string email = Guid.NewGuid().ToString("N") + "@mail.example";
            // screens[0] is the start screen and each command adds one; Device.LogIn adds five, so
            // its main screen lands at 7 + 5 = 12.
            var screens = Device.Run(server, new[] { "type loginEmail " + email, "tap registerButton", "type loginPassword pw1",
                "tap registerButton", "tap registerButton", "type loginPassword wrong", "tap loginButton" }
                .Concat(Device.LogIn(email, "pw1")).Concat(new[] { "drawer Log out", "type loginEmail " + email,
                "type loginPassword pw1", "tap loginButton", "tap tabs 1" }).ToArray());
            Assert.StartsWith("== LoginScreen", screens[0]);
            // The first register tap has only the e-mail filled in.
            Assert.Contains("toast \"Please fill in both fields\"", screens[2]);
            Assert.Contains("toast \"Registered. Please log in.\"", screens[4]);
            // The account really exists on the server, not only in the toast.
            Assert.NotNull(await server.Login(email, "pw1"));
            Assert.Contains("toast \"This e-mail is already registered\"", screens[5]);
            Assert.Contains("toast \"Wrong e-mail or password\"", screens[7]);
            // A new account's first log-in goes through the walkthrough; the second log-in at [16]
            // goes straight to the main screen.
            Assert.StartsWith("== WalkthroughScreen", screens[10]);
            Assert.StartsWith("== TabController", screens[12]);
            Assert.StartsWith("== LoginScreen", screens[13]);
            Assert.StartsWith("== TabController", screens[16]);
            Device.Line(screens[17], "\"Pizza Roma\"", "\"Open\"");
        }

        [Fact]
        public async Task ForgottenPassword_TheMailedCodeSetsANewOne()
        {
            string email = await server.NewUser();
            string[] change = { "type secretCode ", "type newPassword new1", "type confirmPassword new1", "tap changePassword" };
            var first = Device.Run(server, new[] { "tap forgot", "type emailToSend " + email, "tap next", "dialog positive" }
                .Concat(change.Select(c => c.Replace("Code ", "Code x"))).ToArray());
            Assert.StartsWith("== NewPasswordScreen", first[4]);
            Assert.Contains("toast \"The code or the passwords are wrong\"", first[8]);

            // "tap already" mails no new code, so the code mailed in the first run must still work
            // after the wrong attempt with "x".
            var second = Device.Run(server, new[] { "tap forgot", "type emailToSend " + email, "tap already" }
                .Concat(change.Select(c => c.Replace("Code ", "Code " + server.MailedCode(email))))
                .Concat(new[] { "type loginEmail " + email, "type loginPassword new1", "tap loginButton" }).ToArray());
            Assert.StartsWith("== LoginScreen", second[7]);
            Assert.Contains("toast \"Your password was changed\"", second[7]);
            Assert.StartsWith("== WalkthroughScreen", second[10]);
            // The old password no longer logs in.
            Assert.Null(await server.Login(email, "pw1"));
        }

        [Fact]
        public async Task ForgotScreen_SendsACodeToAKnownEmailOnly()
        {
            string email = await server.NewUser();
            var screens = Device.Run(server, "tap forgot", "tap next", "type emailToSend nobody@mail.example", "tap next",
                "net off", "type emailToSend " + email, "tap next", "net on", "tap next");
            Assert.StartsWith("== ForgotScreen", screens[1]);
            Assert.Contains("toast \"Please enter your registered e-mail\"", screens[2]);
            Assert.Contains("toast \"Please enter your registered e-mail\"", screens[4]);
            Assert.Contains("toast \"No internet connection\"", screens[7]);
            // The offline tap must send no mail, so the address gets exactly one mail across both
            // taps.
            Assert.Single(server.Output.Split('\n'), l => l.StartsWith("mail to " + email + ":"));
            Device.Line(screens[9], "dialog AlertDialog \"Code sent\"");
        }

        [Fact]
        public void Push_TokenSubscribesAndTheNotificationOpensTheApp()
        {
            var screens = Device.Run(server, new[] { "token", "type loginEmail someone", "push Sale / Half price today", "notification" }
                .Concat(Device.LogIn(ServerFixture.Anna, ServerFixture.AnnaPass)).Concat(new[] { "push Sale / Half price today", "notification" }).ToArray());
            Assert.Contains("gcm subscribed /topics/global token=device-token-2", screens[1]);
            Assert.Contains("push token device-token-2", server.Output);
            Assert.Contains("notification \"Sale\" \"Half price today\"", screens[3]);
            // The notification opens the app on the login screen, and the e-mail typed earlier is
            // gone.
            Assert.StartsWith("== LoginScreen", screens[4]);
            Device.Line(screens[4], "loginEmail", "\"\"");
            // A logged-in user's kept session logs in at once.
            Assert.StartsWith("== TabController", screens[11]);
        }
    }
}
