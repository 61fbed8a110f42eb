using System.Collections.Generic;

namespace MyLib2018
{
    /// <summary>
    /// One network adapter of this computer, as CReadNetCard lists it.
    /// </summary>
    public class NetCardInfo
    {
        public string fCardType;
        public NetAdapterInfo adapter = new NetAdapterInfo();
        public List<string> IPv4List = new List<string>();
    }
}
