namespace ValraLor.Droid
{
    /// <summary>
    /// Sent as JSON to the push-token address, so the property names are the server's keys.
    /// </summary>
    public class UserDeviceInfo
    {
        public enum DeviceType { and }

        public string deviceAuthenticationToken { get; set; }
        public string deviceTokenCreationDate { get; set; }
        public DeviceType deviceType { get; set; }
        public bool isActive { get; set; }
        public string os_version { get; set; }
    }
}
