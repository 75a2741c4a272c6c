/*
 * Holds one store's details as plain get/set properties, while its favourite, open and active
 * states are boolean fields that can only be filled from the server's integer flags through the
 * Set methods.
 */
namespace ValraLor.Droid
{
    /// <summary>
    /// The int setters take the server's flags: 1 means true, anything else false.
    /// </summary>
    public class StoreInfo
    {
        private int code;
        private int catId;
        private string name;
        private string address;
        private string kmString;
        private string category;
        private string imageURL;
        private string ssid;
        private string tel;
        private string websiteUrl;
        private double lat;
        private double lon;
        private bool isFav;
        private bool isOpen;
        private bool isActive;

        public int Code { get => code; set => code = value; }
        public int CatId { get => catId; set => catId = value; }
        public string Name { get => name; set => name = value; }
        public string Address { get => address; set => address = value; }
        public string KmString { get => kmString; set => kmString = value; }
        public string Category { get => category; set => category = value; }
        public string ImageURL { get => imageURL; set => imageURL = value; }
        public string Ssid { get => ssid; set => ssid = value; }
        public string Tel { get => tel; set => tel = value; }
        public string WebsiteUrl { get => websiteUrl; set => websiteUrl = value; }
        public double Lat { get => lat; set => lat = value; }
        public double Lon { get => lon; set => lon = value; }
        /// <summary>
        /// This property is read-only from outside, and its value comes only from SetFav, so a
        /// caller holding a bool must turn it into 1 or another number first.
        /// </summary>
        public bool IsFav { get => isFav; }
        public bool IsOpen { get => isOpen; }

        /// <summary>
        /// Only exactly 1 counts as true: SetFav(1) marks the store as a favourite, while 0, 2 or
        /// -1 all clear it.
        /// </summary>
        public void SetFav(int fav) { isFav = fav == 1; }
        public void SetOpen(int open) { isOpen = open == 1; }
        public void setActive(int active) { isActive = active == 1; }
    }
}
