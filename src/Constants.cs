namespace ValraLor.Droid
{
    public static class Constants
    {
        /// <summary>
        /// The push topics the device subscribes to, each under "/topics/".
        /// </summary>
        public static readonly string[] Topics = { "global" };
        public const string APISERVICE_process_push_token = "http://www.quaneno.example/gnw/services/mb.processpushtoken.php/";
    }
}
