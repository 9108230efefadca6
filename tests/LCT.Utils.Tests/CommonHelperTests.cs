/*
 * Pins CommonHelper conversions to fixed samples. These cover mapping a status byte to an HDR or
 * PQ mode, the receiving-card text built from a port, three indices and a 32-bit value made of two
 * 16-bit halves, the hex dump layout, and two-byte int conversion.
 */
using LCT.Utils.Helpers;
using Nova.LCT.GigabitSystem.Common;
using Xunit;

namespace LCT.Utils.Tests
{
    public class CommonHelperTests
    {
        [Fact]
        public void GetHDRModeAndGetPQMode_FromStatusByte()
        {
            Assert.Equal(HDReModeState.always, CommonHelper.GetHDRMode(88));
            Assert.Equal(HDReModeState.start, CommonHelper.GetHDRMode(120));
            Assert.Equal(HDReModeState.none, CommonHelper.GetHDRMode(0));
            Assert.Equal(PQMode.ensure, CommonHelper.GetPQMode(88));
            Assert.Equal(PQMode.benchmark, CommonHelper.GetPQMode(120));
            Assert.Equal(PQMode.unused88, CommonHelper.GetPQMode(7));
        }

        [Fact]
        public void GetStringByTG_ShowsAddressBuiltFromTwoHalves()
        {
            // GetUIntByUShort(0x1234, 0xABCD) puts the first argument in the high half, giving
            // 0x1234ABCD, which the text shows as uppercase hex after "0x".
            string text = CommonHelper.GetStringByTG("COM3", 1, 2, 3, CommonHelper.GetUIntByUShort(0x1234, 0xABCD));

            Assert.Equal("接收卡序号详情：【COM3-1-2-3-0x1234ABCD】", text);
        }

        [Fact]
        public void GetHexString_BreaksLineAfter32Bytes()
        {
            // 33 bytes make the dump break once: each byte is two hex digits plus a space (33 × 3
            // = 99 chars), plus one "\r\n" after the 32nd byte, 101 in all.
            byte[] data = new byte[33];
            data[0] = 0xAB;
            data[32] = 0x0F;

            string text = CommonHelper.GetHexString(data);

            Assert.StartsWith("AB 00 ", text);
            Assert.EndsWith("00 \r\n0F ", text);
            Assert.Equal(33 * 3 + 2, text.Length);
        }

        [Fact]
        public void IntToBytesAndBytesToInt_LowByteFirst_RoundTrip()
        {
            // 0x1234 becomes { 0x34, 0x12 }: two bytes, low byte first, and BytesToInt reads them
            // back in the same order.
            byte[] bytes = CommonHelper.IntToBytes(0x1234);

            Assert.Equal(new byte[] { 0x34, 0x12 }, bytes);
            Assert.Equal(0x1234, CommonHelper.BytesToInt(bytes));
        }
    }
}
