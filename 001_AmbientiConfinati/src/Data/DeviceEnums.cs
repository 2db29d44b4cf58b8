namespace AmbientiConfinati.Data
{
    /// <summary>
    /// Device Settings.
    /// </summary>
    public enum EnumDeviceSettings { Location, MobileData, WiFi }
    /// <summary>
    /// Connectivity.
    /// </summary>
    public enum EnumConnectivity { NOT_SUPPORTED, NOT_CONNECTED, MOBILE_DATA_CONN, WIFI_CONN }
}
