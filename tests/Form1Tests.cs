using System.IO;
using System.Linq;
using Xunit;
using static Burn.Tests.HexFiles;

namespace Burn.Tests
{
    /// <summary>
    /// The HEX/ECY tools, each converter called as Form1 calls it, behind the password.
    /// </summary>
    public class Form1Tests
    {
        /// <summary>
        /// The CRC's bytes, last first.
        /// </summary>
        static string Reversed(string CRC)
        {
            return CRC.Substring(6, 2) + CRC.Substring(4, 2) + CRC.Substring(2, 2) + CRC.Substring(0, 2);
        }

        /// <summary>
        /// The encoded block of 16 words that ends with the 24-bit CRC, the words before it erased.
        /// </summary>
        static string CRCBlock(string Address, string CRC)
        {
            return Record("2080" + Address + Encoded(string.Concat(Enumerable.Repeat("FFFFFF00", 7)) + Reversed(CRC)));
        }

        [Fact]
        public void WrongPasswordLeavesToolsLocked()
        {
            Form1 Form = UnlockedForm1();
            string Main = Write("Locked.hex", Record("10900000" + Bytes(0, 16)), End);
            Assert.False(Form.Unlock("password"));
            Assert.Equal("Locked", Form.MakeFile("STM8S105C6T6", "A001", "", "", Main, false));
            Assert.False(File.Exists(Path.Combine(Folder, "Locked.ecy")));
        }

        [Fact]
        public void BadInputIsReportedAndNothingWritten()
        {
            Form1 Form = UnlockedForm1();
            string Good = Write("Good.hex", Record("10900000" + Bytes(0, 16)), End);
            string Bad = Write("Bad.hex", Record("10900000" + Bytes(0, 16)), "10901000", End);
            Assert.Equal("CRC Poly is empty!", Form.MakeFile("STM8S105C6T6", "", "", "", Good, false));
            Assert.Equal("Load HEX file fail!", Form.MakeFile("STM8S105C6T6", "A001", "", "", Bad, false));
            Assert.False(File.Exists(Path.Combine(Folder, "Good.ecy")));
            Assert.False(File.Exists(Path.Combine(Folder, "Bad.ecy")));
        }

        [Fact]
        public void STM8S105C6T6()
        {
            Form1 Form = UnlockedForm1();
            string CRC = Write("STM8_CRC.hex", Record("02FFFE000000"), End);
            string Bootloader = Write("STM8_Boot.hex", Record("10800000" + Bytes(0x80, 16)), End);
            string Main = Write("STM8.hex", Record("10900000" + Bytes(0, 16)), Record("10901000" + Bytes(16, 16)), End);
            string[] Ecy = Make(Form, "STM8S105C6T6", "A001", CRC, Bootloader, Main, false);
            string Sum = Ecy[1].Substring(3);
            Assert.Equal(new[] { "~STM8", "~0x" + Sum, ":10809000A2D9390EC35A5720F92810113533090BCC",
                Record("10809010" + Encoded(Bytes(16, 16))), Record("0280FFFE" + Encoded(Sum)), Record("0081FFFF") }, Ecy);
            string[] Hex = Make(Form, "STM8S105C6T6", "A001", CRC, Bootloader, Main, true);
            Assert.Equal(new[] { Record("02FFFE000000"), Record("10800000" + Bytes(0x80, 16)), Record("10900000" + Bytes(0, 16)),
                Record("10901000" + Bytes(16, 16)), Record("02FFFE00" + Sum), End }, Hex);
            // A record that starts below FFFE and runs past FFFD.
            string Top = Write("STM8Top.hex", Record("10FFF000" + Bytes(0x40, 16)), End);
            Assert.Equal(Record("1080FFF0" + Encoded(Bytes(0x40, 16))), Make(Form, "STM8S105C6T6", "A001", CRC, Bootloader, Top, false)[2]);
            Assert.Contains(Record("10FFF000" + Bytes(0x40, 16)), Make(Form, "STM8S105C6T6", "A001", CRC, Bootloader, Top, true));
        }

        [Fact]
        public void PIC33F64GS606()
        {
            Form1 Form = UnlockedForm1();
            string CRC = Write("P33F_CRC.hex", Record("020000040000"), Record("10000000" + Bytes(0x40, 16)), End);
            string Bootloader = Write("P33F_Boot.hex", Record("020000040000"), Record("10100000" + Bytes(0x50, 16)), End);
            string Main = Write("P33F.hex", Record("10180000" + Bytes(0, 16)), Record("10181000" + Bytes(16, 16)), Record("10182000" + Bytes(32, 16)), End);
            string[] Ecy = Make(Form, "PIC33F64GS606", "04C11DB7", CRC, Bootloader, Main, false);
            string Sum = Ecy[1].Substring(3);
            Assert.Equal(new[] { "~P33F", "~0x" + Sum, Record("20800C00" + Encoded(Bytes(0, 32))),
                Record("20800C10" + Encoded(Bytes(32, 16) + string.Concat(Enumerable.Repeat("FFFFFF00", 4)))), CRCBlock("ABF0", Sum), ":008100007F" }, Ecy);
            string[] Hex = Make(Form, "PIC33F64GS606", "04C11DB7", CRC, Bootloader, Main, true);
            Assert.Equal(new[] { Record("020000040000"), Record("10000000" + Bytes(0x40, 16)), Record("020000040000"), Record("10100000" + Bytes(0x50, 16)),
                Record("10180000" + Bytes(0, 16)), Record("10181000" + Bytes(16, 16)), Record("10182000" + Bytes(32, 16)),
                Record("020000040001"), Record("0457FC00" + Reversed(Sum)) }, Hex.Take(9));
            Assert.Equal(End, Hex.Last());
        }

        [Fact]
        public void PIC33EP64MC204()
        {
            Form1 Form = UnlockedForm1();
            string Main = Write("P33E.hex", Record("020000040000"), Record("08000000" + Bytes(0xA0, 8)), Record("10400000" + Bytes(0, 16)),
                Record("10401000" + Bytes(16, 16)), Record("10402000" + Bytes(32, 16)), End);
            string[] Ecy = Make(Form, "PIC33EP64MC204", "04C11DB7", "", "", Main, false);
            string Sum = Ecy[1].Substring(3);
            Assert.Equal(new[] { "~P33E", "~0x" + Sum, Record("20802000" + Encoded(Bytes(0, 32))),
                Record("20802010" + Encoded(Bytes(32, 16) + string.Concat(Enumerable.Repeat("FFFFFF00", 4)))), CRCBlock("A7F0", Sum), ":008100007F" }, Ecy);
            string[] Hex = Make(Form, "PIC33EP64MC204", "04C11DB7", "", "", Main, true);
            Assert.Equal(new[] { Record("020000040000"), Record("08000000" + Bytes(0xA0, 8)), Record("10400000" + Bytes(0, 16)),
                Record("10401000" + Bytes(16, 16)), Record("10402000" + Bytes(32, 16)), Record("020000040000"), Record("020000040001"),
                Record("044FFC00" + Reversed(Sum)), End }, Hex);
        }

        [Fact]
        public void PIC32MX575F256H()
        {
            Form1 Form = UnlockedForm1();
            string CRC = Write("P32_CRC.hex", Record("020000040000"), Record("020000041FC0"), Record("10000000" + Bytes(0x40, 16)), End);
            string Bootloader = Write("P32_Boot.hex", Record("020000040000"), Record("020000041FC0"), Record("10050000" + Bytes(0x50, 16)), End);
            string Main = Write("P32.hex", Record("020000041D00"), Record("10200000" + Bytes(0, 16)), Record("10201000" + Bytes(16, 16)), End);
            string[] Ecy = Make(Form, "PIC32MX575F256H", "04C11DB7", CRC, Bootloader, Main, false);
            string Sum = Ecy[1].Substring(3);
            Assert.Equal(new[] { "~P32", "~0x" + Sum, Record("028400009D00"), Record("20802000" + Encoded(Bytes(0, 32))),
                Record("028400009D03"), Record("0480FFFC" + Encoded(Reversed(Sum))), ":008100007F" }, Ecy);
            string[] Hex = Make(Form, "PIC32MX575F256H", "04C11DB7", CRC, Bootloader, Main, true);
            Assert.Equal(new[] { Record("020000040000"), Record("020000041FC0"), Record("10000000" + Bytes(0x40, 16)),
                Record("020000040000"), Record("020000041FC0"), Record("10050000" + Bytes(0x50, 16)),
                Record("020000041D00"), Record("10200000" + Bytes(0, 16)), Record("10201000" + Bytes(16, 16)), End }, Hex);
            // The segment's first record lies below the Main range, the next one inside it.
            string Low = Write("P32Low.hex", Record("020000041D00"), Record("10000000" + Bytes(0x60, 16)), Record("10200000" + Bytes(0, 16)), End);
            Assert.Equal(new[] { Record("020000041D00"), Record("10200000" + Bytes(0, 16)), End },
                Make(Form, "PIC32MX575F256H", "04C11DB7", CRC, Bootloader, Low, true).Skip(6));
        }

        [Fact]
        public void PIC32MX575F256H_USB()
        {
            Form1 Form = UnlockedForm1();
            string CRC = Write("P32U_CRC.hex", Record("020000040000"), Record("020000041FC0"), Record("10000000" + Bytes(0x40, 16)), End);
            string Bootloader = Write("P32U_Boot.hex", Record("020000040000"), Record("020000041FC0"), Record("10050000" + Bytes(0x50, 16)), End);
            string Main = Write("P32U.hex", Record("020000041D00"), Record("10700000" + Bytes(0, 16)), Record("10701000" + Bytes(16, 16)), End);
            string[] Ecy = Make(Form, "PIC32MX575F256H_USB", "04C11DB7", CRC, Bootloader, Main, false);
            string Sum = Ecy[1].Substring(3);
            Assert.Equal(new[] { "~P32U", "~0x" + Sum, Record("028400009D00"), Record("20807000" + Encoded(Bytes(0, 32))),
                Record("028400009D03"), Record("0480FFFC" + Encoded(Reversed(Sum))), ":008100007F" }, Ecy);
            string[] Hex = Make(Form, "PIC32MX575F256H_USB", "04C11DB7", CRC, Bootloader, Main, true);
            Assert.Contains(Record("10701000" + Bytes(16, 16)), Hex);
            // The segment's first record lies below the Main range, the next one inside it.
            string Low = Write("P32ULow.hex", Record("020000041D00"), Record("10000000" + Bytes(0x60, 16)), Record("10700000" + Bytes(0, 16)), End);
            string[] LowHex = Make(Form, "PIC32MX575F256H_USB", "04C11DB7", CRC, Bootloader, Low, true);
            Assert.Equal(Record("020000041D00"), LowHex[System.Array.IndexOf(LowHex, Record("10700000" + Bytes(0, 16))) - 1]);
            Assert.Equal(new[] { Record("020000040000"), Record("020000041D03"), Record("04FFFC00" + Reversed(Sum)), End }, Hex.Skip(Hex.Length - 4));
        }

        /// <summary>
        /// One object converts twice: the 003F page record and the HEX come out once each time.
        /// </summary>
        [Fact]
        public void TMS320F28035()
        {
            Form1 Form = UnlockedForm1();
            string Main = Write("T35.hex", Record("02000004003E"), Record("10800000" + Bytes(0, 16)), Record("10800800" + Bytes(16, 16)),
                Record("02000004003F"), Record("045FFE0000000000"), End);
            string[] Ecy = Make(Form, "TMS320F28035", "04C11DB7", "", "", Main, false);
            string Sum = Ecy[1].Substring(3);
            Assert.Equal(new[] { "~T35", "~0x" + Sum, Record("02840000003E"), Record("10808000" + Encoded(Bytes(0, 16))),
                Record("10808008" + Encoded(Bytes(16, 16))), Record("02840000003F"),
                Record("04805FFE" + Encoded(Sum.Substring(4, 4) + Sum.Substring(0, 4))), ":008100007F" }, Ecy);
            Assert.Equal(Ecy, Make(Form, "TMS320F28035", "04C11DB7", "", "", Main, false));
            string[] Hex = Make(Form, "TMS320F28035", "04C11DB7", "", "", Main, true);
            Assert.Equal(new[] { Record("02000004003E"), Record("10800000" + Bytes(0, 16)), Record("10800800" + Bytes(16, 16)),
                Record("02000004003F"), Record("045FFE00" + Sum.Substring(4, 4) + Sum.Substring(0, 4)), End, "" }, Hex);
            // Data at 5FFE of page 003E, and a record that runs past 003F5FFD.
            string Edges = Write("T35Edges.hex", Record("02000004003E"), Record("045FFE0011223344"), Record("02000004003F"),
                Record("085FFC00" + Bytes(0x40, 8)), Record("045FFE0000000000"), End);
            Assert.Contains(Record("08805FFC" + Encoded(Bytes(0x40, 8))), Make(Form, "TMS320F28035", "04C11DB7", "", "", Edges, false));
            Assert.Contains(Record("045FFE0011223344"), Make(Form, "TMS320F28035", "04C11DB7", "", "", Edges, true));
        }

        [Fact]
        public void TMS320F2808()
        {
            Form1 Form = UnlockedForm1();
            string Main = Write("T08.hex", Record("02000004003E"), Record("10800000" + Bytes(0, 16)), Record("10800800" + Bytes(16, 16)), End);
            string[] Ecy = Make(Form, "TMS320F2808", "04C11DB7", "", "", Main, false);
            string Sum = Ecy[1].Substring(3);
            Assert.Equal(new[] { "~T08", "~0x" + Sum, Record("02840000003E"), Record("10808000" + Encoded(Bytes(0, 16))),
                Record("10808008" + Encoded(Bytes(16, 16))), Record("02840000003F"),
                Record("04803FFE" + Encoded(Sum.Substring(4, 4) + Sum.Substring(0, 4))), ":008100007F" }, Ecy);
            // Page 003F first, with a record that runs past 3F3FFD, then back to page 003E.
            string Back = Write("T08Back.hex", Record("02000004003F"), Record("083FFC00" + Bytes(0x40, 8)), Record("02000004003E"),
                Record("10800000" + Bytes(0, 16)), End);
            Ecy = Make(Form, "TMS320F2808", "04C11DB7", "", "", Back, false);
            Sum = Ecy[1].Substring(3);
            Assert.Equal(new[] { "~T08Back", "~0x" + Sum, Record("02840000003F"), Record("08803FFC" + Encoded(Bytes(0x40, 8))),
                Record("02840000003E"), Record("10808000" + Encoded(Bytes(0, 16))), Record("02840000003F"),
                Record("04803FFE" + Encoded(Sum.Substring(4, 4) + Sum.Substring(0, 4))), ":008100007F" }, Ecy);
        }

        [Fact]
        public void R5F51115ADFL()
        {
            Form1 Form = UnlockedForm1();
            string Main = Write("R5F.hex", Record("02000004FFFE"), Record("108C0000" + Bytes(0, 16)), Record("108C1000" + Bytes(16, 16)), End);
            string[] Ecy = Make(Form, "R5F51115ADFL", "04C11DB7", "", "", Main, false);
            string Sum = Ecy[1].Substring(3);
            Assert.Equal(new[] { "~R5F", "~0x" + Sum, Record("02840000FFFE"), Record("10808C00" + Encoded(Bytes(0, 16))),
                Record("10808C10" + Encoded(Bytes(16, 16))), Record("02840000FFFF"), Record("0480DFFC" + Encoded(Reversed(Sum))), ":008100007F" }, Ecy);
        }
    }
}
