using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ValraLor.Tests
{
    /// <summary>The main screen on the device: TabController and its four fragments, the connection banner, location.</summary>
    [Collection("server")]
    public class MainScreenTests
    {
        readonly ServerFixture server;
        public MainScreenTests(ServerFixture server) { this.server = server; }

        /// <summary>Logs in and runs the commands; [0] is the main screen after log-in, then one per command.</summary>
        List<string> Run(string email, string pass, params string[] commands) =>
            Device.Run(server, Device.LogIn(email, pass).Concat(commands).ToArray()).Skip(5).ToList();

        /// <summary>
        /// The fixture's preset account. Tests that change favourites or search history log in a
        /// new user instead.
        /// </summary>
        List<string> Anna(params string[] commands) => Run(ServerFixture.Anna, ServerFixture.AnnaPass, commands);

        /// <summary>The lines of the list item whose first line holds head, up to the next item.</summary>
        static string Item(string screen, string head)
        {
            // Skips to the first line holding head; an empty result means no such item was
            // printed.
            var lines = screen.Split('\n').SkipWhile(l => !l.Contains(head)).ToList();
            Assert.NotEmpty(lines);
            // Keeps that line and the lines after it until one starts, after trimming indentation,
            // with "[", which opens the next item. The added newline lets callers match a line's
            // end, as in "bookmark ImageView\n".
            return string.Join("\n", lines.Take(1).Concat(lines.Skip(1).TakeWhile(l => !l.TrimStart().StartsWith("[")))) + "\n";
        }

        [Fact]
        public void MainScreen_TabsDrawerLogoutAndBack()
        {
            // Screens follow the commands: 1 to 4 are the drawer's tab entries, 5 and 6 profile
            // and back, 7 and 8 settings and back, 9 to 11 the walkthrough, 12 to 15 the offline
            // and the online logout, 16 to 18 the new log-in, 19 back.
            var s = Anna("drawer Stores near me", "drawer My prizes", "drawer Notifications", "drawer Categories",
                "drawer My profile", "back", "drawer Settings", "back", "drawer Walkthrough", "page 3", "tap rlShare",
                "net off", "drawer Log out", "net on", "drawer Log out",
                "type loginEmail " + ServerFixture.Anna, "type loginPassword " + ServerFixture.AnnaPass, "tap loginButton", "back");
            Assert.StartsWith("== TabController", s[0]);
            foreach (var icon in new[] { "[0] tab icon=drawable/recomended selected", "[1] tab icon=drawable/nearumap", "[2] tab icon=drawable/favheart", "[3] tab icon=drawable/map" })
                Assert.Contains(icon, s[0]);
            // Stores near me, My prizes and Notifications open pages 1 to 3 and Categories opens
            // page 0, which is why i % 4 maps 1, 2, 3, 4 to 1, 2, 3, 0.
            for (int i = 1; i <= 4; i++) Assert.Contains("viewpager ViewPager page=" + i % 4, s[i]);
            Assert.StartsWith("== ProfileScreen", s[5]);
            Assert.StartsWith("== SettingsScreen", s[7]);
            Assert.StartsWith("== WalkthroughScreen", s[9]);
            Assert.StartsWith("== TabController", s[11]);
            // Offline the logout fails: the user stays, told so.
            Assert.StartsWith("== TabController", s[13]);
            Assert.Contains("toast \"Failed to load data from the server\"", s[13]);
            // Only the logout made after "net on" succeeds, and it returns the log-in form with an
            // empty email field. Logging in again reaches the main screen at 18 with no
            // walkthrough commands in between.
            Assert.StartsWith("== LoginScreen", s[15]);
            Device.Line(s[15], "loginEmail EditText \"\"");
            // Back on the main screen ends the app.
            Assert.StartsWith("== TabController", s[18]);
            Assert.StartsWith("== ended", s[19]);
        }

        [Fact]
        public async Task Search_HistoryWithoutRepeats_PlacePicker_EnterKey()
        {
            // A fresh user, so the history starts as "[]" and ends up holding only this test's
            // four searches.
            string email = await server.NewUser();
            // Screens: 1 to 4 search pizza, 5 to 7 repeat it from the history, 8 to 12 pick a
            // place with one back-out, 13 to 15 search books with the enter key, 16 to 18 search
            // "Tea & Cake".
            var s = Run(email, "pw1", "menu action_search", "type et_search pizza", "tap btn_search", "page 1",
                "menu action_search", "item da_search_list 0", "tap btn_search",
                "menu action_search", "tap parent_location", "back", "tap parent_location", "place Piraeus / Akti / 37.9420 / 23.6470",
                "type et_search books", "enter et_search", "page 1", "menu action_search", "type et_search Tea & Cake", "tap btn_search");
            Assert.Contains("da_search_list ListView", s[1]);
            // A new user's empty history "[]" shows no row.
            Assert.DoesNotContain("[0]", s[1].Substring(s[1].IndexOf("da_search_list")));
            Assert.StartsWith("== TabController", s[3]);
            Assert.DoesNotContain("dialog", s[3]);
            // Only Pizza Roma matches, 0.42 km from the device's position.
            Device.Line(s[4], "[0] \"Pizza Roma\"", "\"0.42 Km\"");
            Assert.DoesNotContain("[1] \"", s[4]);
            // Picking history row 0 copies its text into the search field.
            Device.Line(s[6], "et_search EditText \"pizza\"");
            // The history "[pizza,pizza]" shows pizza once.
            Device.Line(s[8], "[0] \"pizza\"");
            Assert.DoesNotContain("[1] \"pizza\"", s[8]);
            Assert.StartsWith("== device: place picker", s[9]);
            // Backing out of the place picker leaves the search dialog as it was.
            Assert.DoesNotContain("!!", string.Concat(s));
            // Before any place is picked the location field prints only its hint.
            Device.Line(s[10], "location_place TextView", "hint=");
            Device.Line(s[12], "location_place TextView \"Piraeus, Akti, \"");
            Assert.StartsWith("== TabController", s[14]);
            Assert.DoesNotContain("dialog", s[14]);
            // Distances from the picked place: the books shop there first, Book Corner 8.5 km away.
            Device.Line(s[15], "[0] \"Piraeus Books\"", "\"0 Km\"");
            Device.Line(s[15], "[1] \"Book Corner\"", "\"8.5 Km\"");
            Assert.DoesNotContain("[2] \"", s[15]);
            // The whole text is searched for and kept in the history.
            var history = JObject.Parse(await (await AsyncExecutor.NewInstance()).GetSearchHistory(await server.Login(email, "pw1")))["history"];
            Assert.Equal("[pizza,pizza,books,Tea & Cake]", (string)history);
        }

        [Fact]
        public async Task NearbyStores_FavouriteOnServer_RefreshAtNewPosition()
        {
            string email = await server.NewUser();
            // Screens: 1 the nearby list, 2 to 4 bookmark taps, 5 a new position, 6 a pull
            // refresh, 7 opening the first store.
            var s = Run(email, "pw1", "page 1", "tap bookmark 1", "tap bookmark 2", "tap bookmark 2",
                "at 37.9420 23.6470", "refresh lvInterfaces", "item lvInterfaces 0");
            Device.Line(s[1], "[0] \"Pizza Roma\" \"Ermou 20\" \"0.42 Km\" \"Open\"");
            Device.Line(s[1], "[3] \"Book Corner\"", "\"1.12 Km\" \"Closed\"");
            Device.Line(s[1], "[5] \"Coffee Lab\"");
            // A store that is not a favourite prints its bookmark at alpha 0.1. Tapping bookmark 2
            // twice toggles Fashion Point on and back off, so only Kafe Syntagma stays a
            // favourite.
            Assert.Contains("bookmark ImageView alpha=0.1", Item(s[1], "[1] \"Kafe Syntagma\""));
            Assert.Contains("bookmark ImageView\n", Item(s[2], "[1] \"Kafe Syntagma\""));
            Assert.Contains("bookmark ImageView\n", Item(s[3], "[2] \"Fashion Point\""));
            Assert.Contains("bookmark ImageView alpha=0.1", Item(s[4], "[2] \"Fashion Point\""));
            var executor = await AsyncExecutor.NewInstance();
            var favs = JObject.Parse(await executor.GetFavStores(await server.Login(email, "pw1")))["stores"];
            Assert.Equal(new[] { "Kafe Syntagma" }, favs.Select(f => (string)f["name"]));
            // Refreshed at Piraeus: only the store there is within the 5 km range.
            Device.Line(s[6], "[0] \"Piraeus Books\"");
            Assert.DoesNotContain("Pizza Roma", s[6]);
            // The refresh indicator is gone once the new list is shown.
            Assert.DoesNotContain("refreshing", s[6]);
            Device.Line(s[7], "storeCategory", "\"Books\"");
        }

        [Fact]
        public void StoresMap_SwitchRefusedOffline_CircleMarkersInfoWindow()
        {
            // The first switch to the map, made offline, is refused; the second, at 5, shows it; 6
            // taps marker 1; 7 switches back to the list.
            var s = Anna("page 1", "net off", "menu action_list", "net on", "menu action_list", "marker 1", "menu action_list");
            Assert.Contains("toast \"No network\"", s[3]);
            Assert.Contains("lvInterfaces RecyclerView", s[3]);
            // The circle is centred on the device's position with radius 5000, matching the 5 km
            // range.
            Assert.Contains("circle 37.9755,23.7348 radius=5000", s[5]);
            // Marker titles number the stores from 1 while marker indices start at 0, so marker 1
            // is "2. Kafe Syntagma".
            Device.Line(s[5], "[0] marker \"1. Pizza Roma\" 37.9762,23.7301 icon=80x80");
            Device.Line(s[5], "[5] marker \"6. Coffee Lab\"", "icon=80x80");
            Assert.DoesNotContain("[6] marker", s[5]);
            Device.Line(s[6], "info window \"2. Kafe Syntagma\" \"Mitropoleos 5\"");
            Device.Line(s[6], "infoDistance TextView \"0.51 Km\"");
            Assert.Contains("lvInterfaces RecyclerView", s[7]);
            Assert.DoesNotContain("bgMap", s[7]);
        }

        [Fact]
        public async Task Categories_GridList_FavouriteOnServer_PickedStores()
        {
            string email = await server.NewUser();
            // Screens: 1 and 2 toggle grid and list, 3 to 5 favourite taps, 6 and 7 pick Coffee
            // and Books, 8 and 9 apply and show stores, 10 to 13 repeat with none picked and GPS
            // off.
            var s = Run(email, "pw1", "menu action_grid", "menu action_grid", "tap favorite 1", "tap favorite 3", "tap favorite 3",
                "item daList 1", "item daList 3", "tap fab", "page 1", "page 0", "gps off", "tap fab", "page 1");
            Assert.Contains("daGrid RecyclerView", s[1]);
            Assert.DoesNotContain("daList", s[1]);
            Assert.Contains("daList RecyclerView", s[2]);
            Assert.DoesNotContain("daGrid", s[2]);
            // A favourite category's button prints without alpha. Books, tapped twice, is back at
            // 0.1, so the server keeps only Coffee.
            Assert.Contains("favorite Button\n", Item(s[3], "[1] \"Coffee\""));
            Assert.Contains("favorite Button\n", Item(s[4], "[3] \"Books\""));
            Assert.Contains("favorite Button alpha=0.1", Item(s[5], "[3] \"Books\""));
            var executor = await AsyncExecutor.NewInstance();
            var favs = JObject.Parse(await executor.GetFavCats(await server.Login(email, "pw1")))["categories"];
            Assert.Equal(new[] { "Coffee" }, favs.Select(c => (string)c["cat_name"]));
            Assert.Contains("picked ImageView image=mipmap/selected", Item(s[7], "[3] \"Books\""));
            // Coffee and Books picked: only their stores.
            Assert.StartsWith("== TabController", s[8]);
            // Store rows are the lines indented ten spaces before "["; the text between the first
            // pair of quotes is the store name.
            var picked = s[9].Split('\n').Where(l => l.StartsWith("          [")).Select(l => l.Split('"')[1]).ToArray();
            Assert.Equal(new[] { "Kafe Syntagma", "Book Corner", "Coffee Lab", "Piraeus Books" }, picked);
            // None picked, location off: the passive provider's last fix, every category's stores.
            Assert.StartsWith("== TabController", s[12]);
            // With location off the list is already loaded when the fab closes the picker, with no
            // loading message left.
            Assert.DoesNotContain("Loading stores", s[12]);
            Device.Line(s[13], "[0] \"Pizza Roma\"", "\"0.42 Km\"");
            foreach (var name in new[] { "Pizza Roma", "Kafe Syntagma", "Fashion Point", "Book Corner", "Piraeus Books" })
                Device.Line(s[13], "] \"" + name + "\"");
        }

        [Fact]
        public void Prizes_WonPendingDenied_ExpiredPending_CodeDialog()
        {
            // Screens: 1 the prizes page, 2 the dialog of pending item 1, 3 after its positive
            // button.
            var s = Anna("page 2", "tap containerLay 1", "dialog positive");
            Device.Line(s[1], "[0] \"Espresso\"", "\"Code: 1\"");
            // The won Espresso and Slice of pizza are not marked expired.
            Assert.DoesNotContain("Expired", Device.Line(s[1], "[0] \"Espresso\""));
            Assert.DoesNotContain("Expired", Device.Line(s[1], "[0] \"Slice of pizza\""));
            // The pending prize past its expiration is marked expired; a denied one always is.
            Device.Line(s[1], "[1] \"Leather bookmark\"", "\"Valid until: Expired\"");
            Device.Line(s[1], "[0] \"10% discount\"", "\"Code: 10%\"", "\"Valid until: Expired\"");
            // Tapping the expired pending prize opens a dialog with its code and its expired date.
            Device.Line(s[2], "dialog AlertDialog \"Leather bookmark\"");
            Device.Line(s[2], "dialog_code TextView \"Code: 1\"");
            Device.Line(s[2], "dialog_dateConsumed TextView \"Valid until: Expired\"");
            Assert.DoesNotContain("dialog AlertDialog", s[3]);
        }

        [Fact]
        public void Notifications_FirstLoadFromServer_PullToRefresh()
        {
            // Screen 1 is the first load of the notifications page and screen 2 a pull refresh of
            // its list.
            var s = Anna("page 3", "refresh daList");
            // The first load shows the long date, the refresh the short one.
            foreach (var (screen, date) in new[] { (s[1], "Monday, 01 December 2025"), (s[2], "01-12-2025") })
            {
                Device.Line(screen, "[0] \"We are open late this Friday\" \"Pizza Roma\" \"" + date + "\"");
                Device.Line(screen, "[1] \"Free espresso with every breakfast\" \"Kafe Syntagma\"");
                Device.Line(screen, "[3] \"Two pizzas for the price of one today\" \"Pizza Roma\"");
                // Four notifications are listed, none beyond [3].
                Assert.DoesNotContain("[4] \"", screen);
            }
            Assert.DoesNotContain("refreshing", s[2]);
            Assert.DoesNotContain("toast", s[2]);
        }

        [Fact]
        public void ConnectionBanner_RedOfflineGreenOnline_TapReopens()
        {
            // Screens: 1 online with no banner, 2 and 3 the banner going red and then green, 4 a
            // tap on the green banner, 5 to 7 a tap while offline and reconnecting, 8 to 11 a
            // search.
            var s = Anna("page 3", "net off", "net on", "tap conn_failed1",
                "net off", "tap conn_failed1", "net on", "menu action_search", "type et_search pizza", "tap btn_search", "page 1");
            Assert.DoesNotContain("conn_failed1", s[1]);
            Device.Line(s[2], "conn_failed1 TextView \"You are offline\" bg=#cc0000");
            Device.Line(s[3], "conn_failed1 TextView \"Back online\" bg=#009900");
            // Faded, then the screen reopens on its first tab, without the banner.
            Assert.StartsWith("== TabController", s[4]);
            Assert.Contains("viewpager ViewPager page=0", s[4]);
            Assert.DoesNotContain("conn_failed1", s[4]);
            // Reopened offline, the screen searches once the connection is back.
            Assert.DoesNotContain("!!", string.Concat(s));
            // The search made after reconnecting finds Pizza Roma.
            Device.Line(s[11], "[0] \"Pizza Roma\"");
        }

        [Fact]
        public void Location_FixSavedInPreferences_GpsOffDialogOpensSettings()
        {
            // A screen opened without coordinates takes the saved fix; with GPS off it asks for location.
            var s = Anna("at 37.9420 23.6470", "gps off", "drawer Walkthrough", "page 3", "tap rlShare",
                "dialog positive", "back", "page 1", "menu action_list");
            Device.Line(s[5], "dialog AlertDialog \"Please turn on location\"");
            Device.Line(s[5], "button positive \"OK\"");
            Assert.StartsWith("== device: location settings", s[6]);
            Assert.StartsWith("== TabController", s[7]);
            Assert.DoesNotContain("dialog", s[7]);
            // Only the leading digits are matched, so the check does not depend on how the saved
            // coordinates are printed.
            Assert.StartsWith("circle 37.942", Device.Line(s[9], "circle ").Trim());
            Assert.Contains(",23.64", Device.Line(s[9], "circle "));
        }
    }
}
