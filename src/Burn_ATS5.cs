/*
 * Probes for the bootloader by sending a three-byte prompt and comparing the reply with a fixed
 * four-byte pattern. On RS232 it tries each of four baud rates until one matches; on USB_Feature
 * it makes a single attempt. EnterBootloaderThread makes one attempt and records a match in
 * InBootloader. NextAction_EnterBootloader then either advances BaudRateIndex or sets Action to
 * "Bootloader version" and clears EnterBootloader, with a Kernel.Set configuration call between
 * two waits on USB_Feature. Init resets the shared fields.
 */
using System;
using System.Threading;

namespace Burn
{
    class Burn_ATS5 : Burn
    {
        /// <summary>
        /// 9600 is tried first, and the index advances only after an attempt without a match.
        /// </summary>
        private string[] BaudRate = { "9600", "38400", "2400", "4800" };
        private int BaudRateIndex = 0;
        private bool InBootloader = false;

        public override void EnterBootloaderThread()
        {
            switch (Action)
            {
                case "Bootloader":
                    byte[] ReceByte = null;
                    // Rate changes apply to RS232 only; USB_Feature keeps its link as it is.
                    if (Kernel.GetConnectType == "RS232")
                    {
                        Kernel.ReSetBaudRate(BaudRate[BaudRateIndex]);
                    }
                    SendByte = new byte[] { Convert.ToByte('L'), Convert.ToByte('e'), Convert.ToByte(13) };
                    Kernel.SetSendByte = SendByte;
                    if (Kernel.GetConnectType == "RS232")
                    {
                        Kernel.Start(4, 30, Interval, 0, 4, false, false);
                    }
                    if (Kernel.GetConnectType == "USB_Feature")
                    {
                        Kernel.Start(4, 120, Interval, 0, 1, false, false);
                    }
                    Connection = Kernel.GetIsReceiveByte;

                    // A differing byte fails the run and a full match sets InBootloader. A reply
                    // of another length leaves both untouched, so the next rate is tried.
                    if (Kernel.GetErrorCount != 3)
                    {
                        ReceByte = Kernel.GetReceByte;
                        byte[] TargetByte = new byte[] { 0x21, 0x4c, 0x65, 0x0d };
                        if (TargetByte.Length == ReceByte.Length)
                        {
                            for (int i = 0; i < TargetByte.Length; i++)
                            {
                                if (TargetByte[i] != ReceByte[i])
                                {
                                    Fail = true;
                                    Stop = true;
                                    break;
                                }
                            }

                            if (Fail == false)
                            {
                                InBootloader = true;
                            }
                        }
                    }
                    else if (Connection == true)
                    {
                        // Reached when the error count is 3: the run fails only if some byte was
                        // received, so a silent device just moves probing along.
                        Fail = true;
                        Stop = true;
                    }
                    break;
            }
        }

        public override void NextAction_EnterBootloader()
        {
            switch (Action)
            {
                case "Bootloader":
                    if (Kernel.GetConnectType == "RS232")
                    {
                        if (InBootloader == false)
                        {
                            BaudRateIndex++;
                            // After the fourth rate misses, the version step is entered anyway, at
                            // 9600 and after a 15 s wait.
                            if (BaudRateIndex == BaudRate.Length)
                            {
                                Action = "Bootloader version";
                                Kernel.ReSetBaudRate("9600");
                                Thread.Sleep(15000);
                                EnterBootloader = false;
                            }
                        }
                        else
                        {
                            Action = "Bootloader version";
                            Kernel.ReSetBaudRate("9600");
                            // Adds the unused rate attempts to Step: GetUpperBound(0) is 3, so a
                            // match at index 0 adds 3 and a match at index 2 adds 1.
                            Step = Step + BaudRate.GetUpperBound(0) - BaudRateIndex;
                            Thread.Sleep(15000);
                            EnterBootloader = false;
                        }
                    }
                    // The USB_Feature path ignores InBootloader and always moves on after its one
                    // attempt.
                    if (Kernel.GetConnectType == "USB_Feature")
                    {
                        Action = "Bootloader version";
                        Thread.Sleep(1400);
                        // The configuration string is sent 1.4 s after the attempt and is followed
                        // by a 15 s wait before the version step.
                        Kernel.Set("USB_InOut,,0000,FFFF,0,64");
                        Thread.Sleep(15000);
                        EnterBootloader = false;
                    }
                    break;
            }
        }

        /// <summary>
        /// Always ends the run as failed.
        /// </summary>
        public override  void ReBootloaderThread()
        {
            Fail = true;
            Stop = true;
        }

        /// <summary>
        /// Needed before reuse: an InBootloader left true would end the next RS232 run after its
        /// first attempt.
        /// </summary>
        public void Init()
        {
            BaudRateIndex = 0;
            InBootloader = false;
        }
    }
}
