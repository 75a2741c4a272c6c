/*
 * Turns JSON from Newtonsoft.Json.Linq into plain data objects: a user profile from one token, and
 * bid statistics from several JSON strings. UserInfo.parse_user reads each field by key, and falls
 * back to defaults only for the number and range values. StatsInfo.parse builds one GiftStat per
 * gift and sorts it into one of three lists by the position of its source string in the input
 * array. The caller therefore has to pass the strings in won, denied, pending order.
 */
using System.Collections.Generic;

namespace ValraLor
{
    public class UserInfo
    {
        private int id;
        private string email;
        private string uname;
        private string usurname;
        private string utelephone;
        private string uaddress;
        private int unumber;
        private string uzipcode;
        private string birthday;
        private double user_range;
        private byte[] user_image;

        /// <summary>
        /// Strings start empty, but email and user_image stay null until parse_user or a setter
        /// assigns them.
        /// </summary>
        public UserInfo()
        {
            id = 0;
            uname = string.Empty;
            usurname = string.Empty;
            utelephone = string.Empty;
            uaddress = string.Empty;
            unumber = 0;
            uzipcode = string.Empty;
            birthday = string.Empty;
            user_range = 0;

        }
        public int Id { get => id; set => id = value; }
        public double User_range { get => user_range; set => user_range = value; }
        public string Birthday { get => birthday; set => birthday = value; }
        public string Uzipcode { get => uzipcode; set => uzipcode = value; }
        public string Uaddress { get => uaddress; set => uaddress = value; }
        public string Utelephone { get => utelephone; set => utelephone = value; }
        public string Uname { get => uname; set => uname = value; }
        public string Usurname { get => usurname; set => usurname = value; }
        public byte[] User_image { get => user_image; set => user_image = value; }
        public int Unumber { get => unumber; set => unumber = value; }
        public string Email { get => email; set => email = value; }

        /// <summary>
        /// A key that is missing makes SelectToken return null, and the following ToString call
        /// then throws. Fields assigned before the failing key keep their new values, so a failed
        /// parse can leave the object partly overwritten.
        /// </summary>
        public void parse_user(Newtonsoft.Json.Linq.JToken arr)
        {
            id = (int)arr.SelectToken("id");
            uname = arr.SelectToken("uname").ToString();
            usurname = arr.SelectToken("usurname").ToString();
            utelephone = arr.SelectToken("utelephone").ToString();
            uaddress = arr.SelectToken("uaddress").ToString();
            try
            {
                // If unumber is absent or is not numeric, the cast throws and the value becomes 0,
                // the same as the constructor default.
                unumber = (int)arr.SelectToken("unumber");
            }catch(System.Exception ex) { unumber = 0; }
            uzipcode = arr.SelectToken("uzipcode").ToString();
            birthday = arr.SelectToken("birthday").ToString();
            try
            {
                // The fallback here is 5, not the constructor's 0, so a parsed user with no usable
                // range ends up with 5.
                user_range = (double)arr.SelectToken("user_range");
            }
            catch (System.Exception ex) { user_range = 5; }
            
            email = arr.SelectToken("email").ToString();
        }

    }

    public class StatsInfo
    {
        private int totalbids;    
        private int totalwins;
        private List<GiftStat> wonOffers;
        private List<GiftStat> deniedOffers;
        private List<GiftStat> pendingOffers;

        public StatsInfo()
        {
            wonOffers = new List<GiftStat>();
            deniedOffers = new List<GiftStat>();
            pendingOffers = new List<GiftStat>();
        }

        public int Totalbids { get => totalbids; set => totalbids = value; }
        public List<GiftStat> WonOffers { get => wonOffers; set => wonOffers = value; }
        public List<GiftStat> DeniedOffers { get => deniedOffers; set => deniedOffers = value; }
        public List<GiftStat> PendingOffers { get => pendingOffers; set => pendingOffers = value; }

        /// <summary>
        /// Each string in rs must be a JSON object holding a gifts_list array. Entries are appended
        /// to the existing lists without clearing them, so a second call adds duplicates.
        /// </summary>
        public void parse(string[] rs)
        {
            for (int i = 0; i < rs.Length; i++)
            {
                Newtonsoft.Json.Linq.JObject obj = Newtonsoft.Json.Linq.JObject.Parse(rs[i]);
                // The token's text is parsed again as a JArray, so gifts_list has to be an array
                // or this line throws.
                Newtonsoft.Json.Linq.JArray arr = Newtonsoft.Json.Linq.JArray.Parse(obj.SelectToken("gifts_list").ToString());
                
                foreach (Newtonsoft.Json.Linq.JToken gift in arr)
                {
                    GiftStat sit = new GiftStat();

                    sit.Offer_id = (int)gift.SelectToken("offer_id");
                    sit.Gift_name = gift.SelectToken("gift_name").ToString();
                    sit.Gift_image_name = gift.SelectToken("gift_image").ToString();
                    sit.Slot_link = gift.SelectToken("slot_link").ToString();
                    try
                    {
                        // If the date is missing or unparsable, the failure is ignored and
                        // Action_time keeps the default DateTime set by the GiftStat constructor.
                        // DateTime.Parse reads the text with the current culture.
                        sit.Action_time = System.DateTime.Parse(gift.SelectToken("action_time").ToString());
                    }catch(System.Exception ex) { }
                    try
                    {
                        sit.Exchanged_date = System.DateTime.Parse(gift.SelectToken("exchanged_date").ToString());
                    }
                    catch { }
                        
                    sit.Gift_code = gift.SelectToken("gift_code").ToString();

                    // The index of the source string picks the list. Index 0 goes to won and 1
                    // goes to denied. Every later index goes to pending, so with four strings both
                    // the third and the fourth go to pending.
                    if (i == 0)
                        wonOffers.Add(sit);
                    else if (i == 1)
                        deniedOffers.Add(sit);
                    else
                        pendingOffers.Add(sit);

                }
            }
        }
    }

    /// <summary>
    /// Gift_image is the only field that parse never fills. It stays null unless set elsewhere,
    /// while Gift_image_name holds the image value from JSON.
    /// </summary>
    public class GiftStat
    {
        private int offer_id;
        private string gift_name;
        private string gift_image_name;
        private byte[] gift_image;
        private string slot_link;
        private System.DateTime action_time;
        private System.DateTime exchanged_date;
        private string gift_code;

        public GiftStat()
        {
            offer_id = 0;
            gift_name = string.Empty;
            gift_image_name = string.Empty;
            slot_link = string.Empty;
            action_time = new System.DateTime();
            exchanged_date = new System.DateTime();
            gift_code = string.Empty;
        }

        public int Offer_id { get => offer_id; set => offer_id = value; }
        public string Gift_name { get => gift_name; set => gift_name = value; }
        public string Gift_image_name { get => gift_image_name; set => gift_image_name = value; }
        public byte[] Gift_image { get => gift_image; set => gift_image = value; }
        public string Slot_link { get => slot_link; set => slot_link = value; }
        public System.DateTime Action_time { get => action_time; set => action_time = value; }
        public System.DateTime Exchanged_date { get => exchanged_date; set => exchanged_date = value; }
        public string Gift_code { get => gift_code; set => gift_code = value; }
    }

    public enum DeviceType { Android, Iphone }
}
