/*
 * Checks that a frame with non-ASCII text survives StringToByteArray and ByteArrayToString
 * unchanged, and that bytes invalid as UTF-8 decode to null.
 */
using CommProtocol;
using Xunit;

namespace MyLib2018.Tests
{
    public class MyConvertTests
    {
        [Fact]
        public void FrameSurvivesTheRoundTripAndInvalidBytesGiveNull()
        {
            string frame = "<AA:BB:CC:DD:EE:01>,+NAME:模块\r\n";
            Assert.Equal(frame, MyConvert.ByteArrayToString(MyConvert.StringToByteArray(frame)));
            Assert.Null(MyConvert.ByteArrayToString(new byte[] { 0x41, 0xFF, 0xFE }));
        }
    }
}
