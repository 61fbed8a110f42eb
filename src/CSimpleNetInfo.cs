/*
 * Names the adapter, by Description, whose MAC is used as the source of frames.
 */
using System.Net.Sockets;

namespace MyLib2018
{
    public class CSimpleNetInfo
    {
        public string Description;
        public string IPStr;
    }
}
