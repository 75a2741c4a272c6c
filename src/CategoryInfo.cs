namespace ValraLor.Droid
{
    /// <summary>
    /// Picked is the user's local choice on the categories tab; it is never sent to the server.
    /// </summary>
    public class CategoryInfo
    {
        private int code;
        private string name;
        private string image;
        private bool isFav;
        private bool picked;

        public int Code { get => code; set => code = value; }
        public string Name { get => name; set => name = value; }
        public string Image { get => image; set => image = value; }
        public bool IsFav { get => isFav; }
        public bool Picked { get => picked; set => picked = value; }

        public void SetFav(int fav) { isFav = fav == 1; }
    }
}
