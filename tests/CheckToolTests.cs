using System.Text;
using Xunit;

namespace Burn.Tests
{
    public class CheckToolTests
    {
        /// <summary>
        /// A bootloader version reply: 3A 08 41, the version, the checksum.
        /// </summary>
        static byte[] Reply(string Version)
        {
            byte[] Data = new byte[12];
            Data[0] = 0x3A;
            Data[1] = 0x08;
            Data[2] = 0x41;
            Encoding.ASCII.GetBytes(Version.PadRight(8), 0, 8, Data, 3);
            Data[11] = CheckTool.Checksum(Data);
            return Data;
        }

        [Fact]
        public void CheckVersionAcceptsOnlyTheFileTypesBootloader()
        {
            bool First = false;
            Assert.True(CheckTool.CheckVersion("AS01", Reply("JC01"), ref First));
            Assert.True(CheckTool.CheckVersion("GRab", Reply("jc93"), ref First));
            Assert.True(CheckTool.CheckVersion("ATSB", Reply("JC11"), ref First));
            Assert.True(CheckTool.CheckVersion("LD0N", Reply("JC90"), ref First));
            Assert.False(CheckTool.CheckVersion("LD0N", Reply("JC92"), ref First));
            Assert.False(First);
            Assert.False(CheckTool.CheckVersion("AS01", Reply("JC00"), ref First));
            Assert.True(First);

            First = false;
            Assert.True(CheckTool.CheckVersion("GRab", new byte[] { 0x3A, 0x01, 0x41, 0x00, 0xBE }, ref First));
            Assert.False(CheckTool.CheckVersion("LD00", new byte[] { 0x3A, 0x01, 0x41, 0x00, 0xBE }, ref First));
            Assert.False(CheckTool.CheckVersion("GRab", new byte[] { 0x3A, 0x01, 0x41, 0xFF, 0xBF }, ref First));
            Assert.False(First);
        }
    }
}
