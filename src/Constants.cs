namespace ValraLor.Droid
{
    public static class Constants
    {
        /// <summary>
        /// The push topics the device subscribes to, each under "/topics/".
        /// </summary>
        public static readonly string[] Topics = { "global" };
        /// <summary>
        /// Beside the service addresses, so VALRALOR_URLS moves it with them.
        /// </summary>
        public static readonly string APISERVICE_process_push_token =
            (System.Environment.GetEnvironmentVariable("VALRALOR_URLS") ?? "https://www.quaneno.example/gnw/services/mb.geturls.php").Replace("mb.geturls.php", "mb.processpushtoken.php/");
    }
}
