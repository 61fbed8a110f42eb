namespace MyLib2018
{
    /// <summary>
    /// One module found by discovery, kept in CNetMomitor2._dicCDviceInfo under its MAC.
    /// </summary>
    public class CDeviceInfo
    {
        public string MAC;
        public string IP;
        public string Ver;
        public string DeviceName;
        public string linkStat;
    }
}
