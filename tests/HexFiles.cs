using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Burn.Tests
{
    /// <summary>
    /// Small Intel HEX inputs written to a temporary folder, and the expected encoded text.
    /// </summary>
    static class HexFiles
    {
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "burn-tests");
        public const string End = ":00000001FF";

        /// <summary>
        /// A record from its fields in hex, with the checksum that makes its bytes sum to 0.
        /// </summary>
        public static string Record(string Fields)
        {
            int Sum = 0;
            for (int i = 0; i < Fields.Length; i += 2)
                Sum += Convert.ToByte(Fields.Substring(i, 2), 16);
            return ":" + Fields + ((0x100 - Sum % 0x100) % 0x100).ToString("X2");
        }

        /// <summary>
        /// Count bytes Start, Start+1, ... in hex.
        /// </summary>
        public static string Bytes(int Start, int Count)
        {
            return string.Concat(Enumerable.Range(Start, Count).Select(i => (i & 0xFF).ToString("X2")));
        }

        /// <summary>
        /// Hex bytes passed through the project's encoding table.
        /// </summary>
        public static string Encoded(string Hex)
        {
            StringBuilder Text = new StringBuilder();
            for (int i = 0; i < Hex.Length; i += 2)
                Text.Append(R5F51115ADFL.EncodeArray[Convert.ToByte(Hex.Substring(i, 2), 16)].ToString("X2"));
            return Text.ToString();
        }

        public static string Write(string Name, params string[] Records)
        {
            Directory.CreateDirectory(Folder);
            string Path = System.IO.Path.Combine(Folder, Name);
            File.WriteAllText(Path, string.Join("\r\n", Records) + "\r\n");
            return Path;
        }

        /// <summary>
        /// Form1 with its tools unlocked by the program's password.
        /// </summary>
        public static Form1 UnlockedForm1()
        {
            Form1 Form = new Form1();
            if (!Form.Unlock("PASSWORD_PLACEHOLDER"))
                throw new InvalidOperationException("the password did not unlock the tools");
            return Form;
        }

        /// <summary>
        /// The text of a small ECY that Form1's STM8S105C6T6 tool makes from Code.hex: two data
        /// records, the CRC record and the end record.
        /// </summary>
        public static string SmallEcy(string Code)
        {
            string Main = Write(Code + ".hex", Record("10900000" + Bytes(0, 16)), Record("10901000" + Bytes(16, 16)), End);
            return string.Join("\r\n", Make(UnlockedForm1(), "STM8S105C6T6", "A001", "", "", Main, false));
        }

        /// <summary>
        /// Makes the ECY (or the combined HEX) through Form1 and returns its lines.
        /// </summary>
        public static string[] Make(Form1 Form, string Chip, string Poly, string CRC, string Bootloader, string Main, bool Combine)
        {
            string Message = Form.MakeFile(Chip, Poly, CRC, Bootloader, Main, Combine);
            string Output = System.IO.Path.Combine(Folder, System.IO.Path.GetFileNameWithoutExtension(Main) + (Combine ? "_Combine.hex" : ".ecy"));
            if (!Message.Contains(Output))
                throw new InvalidOperationException(Message);
            return File.ReadAllText(Output).Split(new[] { "\r\n" }, StringSplitOptions.None);
        }
    }
}
