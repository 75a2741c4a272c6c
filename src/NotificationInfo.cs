/*
 * Plain holder for one notification as NotificationsAdapter shows it: text, store name, date,
 * store icon URL and a read flag.
 */
namespace ValraLor.Droid
{
    public class NotificationInfo
    {
        private int id;
        private int storeId;
        private int type;
        private string storeName;
        private string storeUrl;
        private string text;
        private string date;
        /// <summary>
        /// Read only changes how the row is drawn: NotificationsAdapter fades a read row to half
        /// opacity.
        /// </summary>
        private bool read;

        public int Id { get => id; set => id = value; }
        public int StoreId { get => storeId; set => storeId = value; }
        public int Type { get => type; set => type = value; }
        public string StoreName { get => storeName; set => storeName = value; }
        public string StoreUrl { get => storeUrl; set => storeUrl = value; }
        public string Text { get => text; set => text = value; }
        public string Date { get => date; set => date = value; }
        public bool Read { get => read; set => read = value; }
    }
}
