namespace MyLib2018
{
    /// <summary>
    /// The adapter's own properties, each as text.
    /// </summary>
    public class NetAdapterInfo
    {
        public string Id;
        public string Name;
        public string Description;
        public string NetworkInterfaceType;
        public string IsReceiveOnly;
        public string SupportsMulticast;
        public string Speed;
        public string GetPhysicalAddress;
    }
}
