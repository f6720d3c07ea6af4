using System;
using System.IO;
using System.Linq;

namespace Burn.Tests
{
    /// <summary>
    /// One flash as Form2 runs it, against the device stand-in that tests/run.sh sets up.
    /// </summary>
    static class Flash
    {
        /// <summary>
        /// Where the stand-in writes the records it holds when a flash quits.
        /// </summary>
        public static string Flashed
        {
            get { return Environment.GetEnvironmentVariable("BURN_DEVICE_FLASHED"); }
        }

        /// <summary>
        /// Form2's choice of FileType and class for the file's code, then SetDevice, Init and Start.
        /// </summary>
        public static Burn Run(string Connect, string Port, string Data)
        {
            File.Delete(Flashed);
            Form2.ModelName = "GRs";
            string FileType = Form2.GetFileType(Form2.GetCode(Data));
            Burn Job = Form2.NewBurn(FileType);
            Job.SetDevice(Connect);
            Job.Init(Form2.ModelName, FileType, Data, Port);
            Job.Start();
            Job.Disconnect();
            return Job;
        }

        /// <summary>
        /// The records of an ECY text, as the device holds them.
        /// </summary>
        public static string Records(string Ecy)
        {
            return string.Join("\r\n", Ecy.Split(new[] { "\r\n" }, StringSplitOptions.None).Skip(2));
        }
    }
}
