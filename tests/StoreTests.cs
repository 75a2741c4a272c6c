/*
 * Runs one scripted device session for a new user and checks the returned screens by index. It
 * covers two offers played from Pizza Roma's profile, the pending gift list, a server query of the
 * same gifts, and Kafe Syntagma's profile opened from the map.
 */
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ValraLor.Tests
{
    /// <summary>A store's screens on the device: BusinessProfileScreen and OfferScreen.</summary>
    [Collection("server")]
    public class StoreTests
    {
        readonly ServerFixture server;
        public StoreTests(ServerFixture server) { this.server = server; }

        [Fact]
        public async Task StoreProfiles_FromListAndMap_ShowOffersThatPlay()
        {
            // A new user keeps the won gift out of every other test's lists.
            string email = await server.NewUser();
            var s = Device.Run(server, Device.LogIn(email, "pw1").Concat(new[] { "tap tabs 1", "item lvInterfaces 0",
                "item offersList 0", "tap playButton", "dialog positive", "back", "item offersList 1", "tap playButton",
                "dialog positive", "back", "back", "tap tabs 2", "tap tabs 1", "menu action_list", "marker 1", "infowindow" }).ToArray());
            Assert.StartsWith("== BusinessProfileScreen", s[7]);
            Device.Line(s[7], "storeName", "\"Pizza Roma\"");
            Device.Line(s[7], "[0] \"Free slice\"");
            Device.Line(s[7], "[1] \"Family pizza\"");
            Assert.StartsWith("== OfferScreen", s[8]);
            Device.Line(s[8], "offerTitle", "\"Free slice\"");
            Assert.Equal(3, s[8].Split('\n').Count(l => l.Contains("slotImage ImageView")));
            Device.Line(s[9], "dialog AlertDialog \"You won!\"");
            Device.Line(s[9], "message \"Slice of pizza\\nCode: ");
            Assert.StartsWith("== BusinessProfileScreen", s[11]);
            Device.Line(s[11], "storeName", "\"Pizza Roma\"");
            Device.Line(s[13], "dialog AlertDialog \"No luck\"");
            Assert.StartsWith("== TabController", s[16]);
            Device.Line(Pending(s[17]), "\"Slice of pizza\"");
            // The second offer ended in "No luck", so its reward must not be listed.
            Assert.DoesNotContain("Family pizza", s[17]);
            // Checks the server against the screen: a fresh login by the same user must return
            // only the one reward won.
            var pending = JArray.Parse(await (await AsyncExecutor.NewInstance()).GetGiftStats(await server.Login(email, "pw1"), "3"));
            Assert.Equal(new[] { "Slice of pizza" }, pending.Select(g => (string)g["rew_name"]));

            Assert.StartsWith("== BusinessProfileScreen", s[21]);
            Device.Line(s[21], "storeName", "\"Kafe Syntagma\"");
            Device.Line(s[21], "storeOpen", "\"Open\"");
            Device.Line(s[21], "[0] \"Free espresso\"");
        }

        /// <summary>
        /// Cuts the text from "pending RecyclerView" up to "denied RecyclerView", so the checks see
        /// only the pending list. For example, markers at 10 and 50 give 40 characters starting at
        /// 10. Both markers must be present, in that order.
        /// </summary>
        static string Pending(string screen) =>
            screen.Substring(screen.IndexOf("pending RecyclerView"), screen.IndexOf("denied RecyclerView") - screen.IndexOf("pending RecyclerView"));
    }
}
