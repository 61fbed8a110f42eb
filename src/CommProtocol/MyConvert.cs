using System.Text;

namespace CommProtocol
{
    /// <summary>
    /// Turns the text frames of the AT protocol into bytes and back, as UTF-8.
    /// </summary>
    public class MyConvert
    {
        private static readonly Encoding strictUtf8 = new UTF8Encoding(false, true);

        public static byte[] StringToByteArray(string str)
        {
            return strictUtf8.GetBytes(str);
        }

        /// <summary>
        /// Returns null for bytes that are not valid UTF-8, so that the caller can drop the packet.
        /// </summary>
        public static string ByteArrayToString(byte[] data)
        {
            try
            {
                return strictUtf8.GetString(data);
            }
            catch (DecoderFallbackException)
            {
                return null;
            }
        }
    }
}
