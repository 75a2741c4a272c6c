using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace ValraLor.Tests
{
    /// <summary>
    /// Runs the app from its start on the device stand-in, as the example does, with the web-services
    /// stand-in of the fixture, and types the commands into the device console.
    /// </summary>
    public static class Device
    {
        /// <summary>The commands that log a user in and pass the walkthrough of a first log-in.</summary>
        public static string[] LogIn(string email, string pass) => new[] {
            "type loginEmail " + email, "type loginPassword " + pass, "tap loginButton", "page 3", "tap rlShare" };

        /// <summary>Each screen printed: the first at the start, then one after each command.</summary>
        public static List<string> Run(ServerFixture server, params string[] commands)
        {
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Example.dll"))
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false
            };
            start.Environment["VALRALOR_URLS"] = server.Url + "/mb.geturls.php";
            using Process device = Process.Start(start);
            device.StandardInput.Write(string.Join("\n", commands.Append("quit")) + "\n");
            device.StandardInput.Close();
            string output = device.StandardOutput.ReadToEnd();
            Assert.True(device.WaitForExit(120000));
            var screens = new List<string>();
            foreach (string line in output.Split('\n'))
            {
                if (line.StartsWith("== ") || screens.Count == 0) screens.Add("");
                screens[screens.Count - 1] += line + "\n";
            }
            return screens;
        }

        /// <summary>The line of the screen that holds every one of the parts.</summary>
        public static string Line(string screen, params string[] parts) =>
            screen.Split('\n').FirstOrDefault(l => parts.All(l.Contains)) ?? throw new Xunit.Sdk.XunitException("no line with " + string.Join(", ", parts) + " in\n" + screen);
    }
}
