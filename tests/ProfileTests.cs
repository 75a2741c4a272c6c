using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ValraLor.Tests
{
    /// <summary>ProfileScreen, SettingsScreen and the app's images on the device.</summary>
    [Collection("server")]
    public class ProfileTests
    {
        readonly ServerFixture server;
        public ProfileTests(ServerFixture server) { this.server = server; }

        // The log-in of a fresh user, then the commands: screens[6] is the first command's.
        async Task<(string token, System.Collections.Generic.List<string> s)> Run(Func<AsyncExecutor, string, Task> setUp, params string[] commands)
        {
            string email = await server.NewUser();
            string token = await server.Login(email, "pw1");
            // The set-up finishes before the device starts, so the app's first load already sees
            // those changes.
            await setUp(await AsyncExecutor.NewInstance(), token);
            return (token, Device.Run(server, Device.LogIn(email, "pw1").Concat(commands).ToArray()));
        }

        static async Task<JObject> Profile(string token) => JObject.Parse(await (await AsyncExecutor.NewInstance()).GetProfileInfo(token));

        [Fact]
        public async Task Profile_ShowsTheServersDataAndSavesOrCancelsEdits()
        {
            // Screens: 6 opens the profile, 7 and 8 edit and cancel, 9 to 12 set a name and a
            // date, 13 to 16 pick an address with one back-out, 17 saves.
            var (token, s) = await Run(async (ex, t) =>
            {
                await ex.SetStoreAsFavorite(3, t, 1);
                await ex.SetCategoryAsFavorite(4, t, 1);
                await ex.UpdateProfileInfo(t, "Maria", "Ioannou", "6911111111", "Athinas", "3", "1992-07-15");
            }, "drawer My profile", "type profile_user_surname Zzz", "menu action_cancel",
               "type profile_user_name Eleni", "tap editDate", "date 5 3 1990", "dialog positive",
               "tap profile_user_address", "back", "tap profile_user_address", "place Home / Patision 10, Athens / 37.99 / 23.73", "menu action_ok");
            Assert.StartsWith("== ProfileScreen", s[6]);
            // Name and surname print as hints, while phone and address print as text.
            Device.Line(s[6], "profile_user_name", "hint=\"Maria\"");
            Device.Line(s[6], "profile_user_surname", "hint=\"Ioannou\"");
            Device.Line(s[6], "profile_user_phone", "\"6911111111\"");
            Device.Line(s[6], "profile_user_address", "\"Athinas\"");
            Device.Line(s[6], "profile_user_email", "@mail.example\"");
            Device.Line(s[6], "editDate", "\"15-07-1992\"");
            Device.Line(s[6], "profile_user_image", "image=1x1");
            // Store 3 and category 4, made favourites in the set-up, appear as Book Corner and
            // Books.
            Device.Line(s[6], "[0] \"Book Corner\"");
            Device.Line(s[6], "[0] \"Books\"");
            Device.Line(s[7], "menu action_cancel");
            // Cancel restores the surname and hides the save action.
            Device.Line(s[8], "profile_user_surname", "\"Ioannou\"");
            Assert.DoesNotContain("menu action_ok", s[8]);
            // The date is entered as day, month and year and printed as dd-MM-yyyy; the server
            // stores it as yyyy-MM-dd, as the final check shows.
            Device.Line(s[12], "editDate", "\"05-03-1990\"");
            Assert.StartsWith("== device: place picker", s[13]);
            // Backing out of the place search leaves the address as it was.
            Assert.StartsWith("== ProfileScreen", s[14]);
            Assert.DoesNotContain("!!", string.Concat(s));
            Device.Line(s[14], "profile_user_address", "\"Athinas\"");
            Device.Line(s[16], "profile_user_address", "\"Patision 10, Athens\"");
            Assert.DoesNotContain("menu action_ok", s[17]);
            var u = await Profile(token);
            Assert.Equal(("Eleni", "Ioannou", "Patision 10, Athens", "1990-03-05"),
                ((string)u["uname"], (string)u["usurname"], (string)u["uaddress"], (string)u["birthday"]));
        }

        [Fact]
        public async Task Profile_OfANewUser_OpensSavesWithoutABirthdayAndItsDrawerBackAndOfflineScreensGoWhereTheyShould()
        {
            // Screens: 6 to 16 move among profile, main screen, settings and walkthrough; 17 and
            // 18 save a name; 19 to 23 repeat moves offline; 24 to 26 log out and go back.
            var (token, s) = await Run((ex, t) => Task.CompletedTask,
                "drawer My profile", "back", "drawer My profile", "drawer Stores near me", "drawer Settings",
                "drawer My profile", "back", "drawer My profile", "drawer Walkthrough", "back", "drawer My profile",
                "type profile_user_name Eleni", "menu action_ok", "net off", "drawer Settings", "seek seekbar1 12",
                "drawer My profile", "drawer Log out", "net on", "drawer Log out", "back");
            Assert.StartsWith("== ProfileScreen", s[6]);
            Assert.DoesNotContain("!!", string.Concat(s));
            // The date field of a user who has no birthday prints no text after its type.
            Assert.EndsWith("editDate TextView", Device.Line(s[6], "editDate"));
            Assert.StartsWith("== TabController", s[7]);
            // Stores near me opened from the profile lands on main-screen page 1.
            Device.Line(s[9], "viewpager", "page=1");
            Assert.StartsWith("== SettingsScreen", s[10]);
            Assert.StartsWith("== ProfileScreen", s[11]);
            // Back from a profile opened from settings returns to settings.
            Assert.StartsWith("== SettingsScreen", s[12]);
            Assert.StartsWith("== WalkthroughScreen", s[14]);
            // Saving without a birthday raises no dialog, and the server keeps the birthday as an
            // empty string.
            Assert.DoesNotContain("dialog", s[18]);
            var saved = await Profile(token);
            Assert.Equal(("Eleni", ""), ((string)saved["uname"], (string)saved["birthday"]));
            // Opened offline, the screens' requests fail with their messages.
            Assert.StartsWith("== SettingsScreen", s[20]);
            Device.Line(s[21], "toast \"Could not save the range\"");
            Assert.StartsWith("== ProfileScreen", s[22]);
            // The screen after the offline log-out attempt carries the profile's load error.
            Device.Line(s[23], "toast \"Could not load your data\"");
            Assert.StartsWith("== LoginScreen", s[25]);
            // Back on the log-in screen ends the app.
            Assert.StartsWith("== ended", s[26]);
        }

        [Fact]
        public async Task Images_ListAndMarkerIconsAndALargePhotoSampledToItsViewUploadedAndShownFromTheServer()
        {
            // Screens: 6 the store list, 7 the map, 8 to 10 the profile and the photo, 11 and 12
            // leaving and reopening the profile.
            string png = Png(2000, 1500);
            var (_, s) = await Run((ex, t) => Task.CompletedTask,
                "page 1", "menu action_list", "drawer My profile", "tap profile_user_image", "photo " + png, "back", "drawer My profile");
            var stores = s[6].Split('\n').Where(l => l.Contains("titleLabelCell")).Count();
            Assert.True(stores > 0);
            // Each store row shows a 1x1 image, one per title cell.
            Assert.Equal(stores, s[6].Split('\n').Count(l => l.Contains("teamImageView ImageView image=1x1")));
            // The markers' icons come through the app's ImageDownloader, scaled to 80x80.
            Assert.Equal(stores, s[7].Split('\n').Count(l => l.Contains("marker") && l.EndsWith("icon=80x80")));
            Assert.StartsWith("== device: image chooser", s[9]);
            // 2000x1500 into the 300x300 px view: sample size 4.
            Device.Line(s[10], "profile_user_image", "image=500x375");
            Device.Line(s[10], "toast \"Image Updated Successful\"");
            // The upload is the sampled image, as the reopened profile shows it from the server.
            Device.Line(s[12], "profile_user_image", "image=500x375");
            File.Delete(png);
        }

        [Fact]
        public async Task Settings_RangeFromAndToTheServerOrItsErrorSwitchesKeptAndGreek()
        {
            // The set-up stores range 7. Screens 7 to 10 move the range online and offline, 11 and
            // 12 switch sound and vibration off, 14 reopens settings, and 15 to 17 switch to
            // Greek.
            var (token, s) = await Run((ex, t) => ex.SetRange(t, 7),
                "drawer Settings", "seek seekbar1 12", "net off", "seek seekbar1 20", "net on",
                "check soundNotSwitch off", "check vibrateNotSwitch off", "back",
                "drawer Settings", "tap languageKeeper", "dialog negative", "drawer Τα δώρα μου");
            Device.Line(s[6], "seekbar1", "progress=7/100");
            Device.Line(s[6], "distancekm", "\"7 km\"");
            Device.Line(s[7], "distancekm", "\"12 km\"");
            Device.Line(s[9], "toast \"Could not save the range\"");
            Assert.StartsWith("== TabController", s[13]);
            // The offline move to 20 is not kept, and the switches turned off stay off.
            Device.Line(s[14], "seekbar1", "progress=12/100");
            Device.Line(s[14], "soundNotSwitch", "off");
            Device.Line(s[14], "vibrateNotSwitch", "off");
            Device.Line(s[14], "notNotSwitch", "on");
            Device.Line(s[15], "button negative \"Greek\"");
            Device.Line(s[16], "toolbar", "\"Ρυθμίσεις\"");
            Device.Line(s[16], "soundNotSwitch", "\"Ήχος\"", "off");
            // The distance unit is translated as well.
            Device.Line(s[16], "distancekm", "\"12 χλμ\"");
            Assert.StartsWith("== TabController", s[17]);
            // The Greek drawer entry opens page 2 of the main screen.
            Device.Line(s[17], "viewpager", "page=2");
            Assert.Equal(12, (int)JObject.Parse(await (await AsyncExecutor.NewInstance()).GetRange(token))["range"]);
        }

        // A real grayscale PNG of w x h in a temp file.
        static string Png(int w, int h)
        {
            // Image data is h rows of one filter byte followed by w gray bytes, all zero; for
            // 2000x1500 that is 1500 × 2001 bytes before compression.
            var z = new MemoryStream();
            // leaveOpen true keeps z readable after disposing zs has flushed the zlib stream that
            // IDAT requires.
            using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(new byte[h * (w + 1)]);
            var png = new MemoryStream();
            // The fixed signature that every PNG file starts with.
            png.Write(new byte[] { 0x89, 80, 78, 71, 13, 10, 26, 10 });
            // Writes one chunk: the data length as a big-endian int, then the type and data, then
            // a CRC-32 computed over the type and data.
            void Chunk(string type, byte[] data)
            {
                var b = new byte[4];
                BinaryPrimitives.WriteInt32BigEndian(b, data.Length);
                png.Write(b);
                byte[] td = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
                png.Write(td);
                uint c = 0xFFFFFFFF;
                // Bitwise CRC-32. The expression 0 - (c & 1) is all ones only when the low bit is
                // set, so the polynomial is XORed in only then, and the result is complemented
                // before it is written.
                foreach (byte x in td) { c ^= x; for (int k = 0; k < 8; k++) c = (c >> 1) ^ (0xEDB88320 & (0 - (c & 1))); }
                BinaryPrimitives.WriteUInt32BigEndian(b, ~c);
                png.Write(b);
            }
            // The 13 IHDR bytes: width, height, bit depth 8, and zeros for colour type
            // (grayscale), compression, filter and interlace.
            var ihdr = new byte[13];
            BinaryPrimitives.WriteInt32BigEndian(ihdr, w);
            BinaryPrimitives.WriteInt32BigEndian(ihdr.AsSpan(4), h);
            ihdr[8] = 8;
            Chunk("IHDR", ihdr);
            Chunk("IDAT", z.ToArray());
            Chunk("IEND", new byte[0]);
            // A unique name in the temp directory; the images test deletes the file at its end.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
            File.WriteAllBytes(path, png.ToArray());
            return path;
        }
    }
}
