/*
 * Brings the device into its bootloader through an LPM command stage, an LPL command stage and a
 * final three-byte prompt checked against a fixed four-byte reply. RS232 sweeps each command stage
 * across four baud rates and sends the prompt once at 9600; USB_Feature runs each stage once.
 * EnterBootloaderThread performs the current stage and NextAction_EnterBootloader chooses the next
 * one, ending at "Bootloader version" with EnterBootloader cleared. BaudRateIndex and the latched
 * Connection flag carry state between calls.
 */
using System;
using System.Threading;

namespace Burn
{
    class Burn_LD1 : Burn
    {
        /// <summary>
        /// One list serves both command sweeps, and the index is reset to 0 between them, so each
        /// sweep begins at 38400.
        /// </summary>
        private string[] BaudRate = { "38400", "9600", "4800", "2400" };
        private int BaudRateIndex = 0;

        public override void EnterBootloaderThread()
        {
            switch (Action)
            {
                case "Pass_LPM":
                    if (Kernel.GetConnectType == "RS232")
                    {
                        Kernel.ReSetBaudRate(BaudRate[BaudRateIndex]);
                    }
                    SendByte = new byte[] { Convert.ToByte('L'), Convert.ToByte('P'), Convert.ToByte('M'), Convert.ToByte(13) };
                    Kernel.SetSendByte = SendByte;
                    // Every rate gets three starts of the command on any connection type, and no
                    // reply is checked.
                    Kernel.Start(250);
                    Kernel.Start(250);
                    Kernel.Start(250);
                    break;
                case "Pass_LPL":
                    if (Kernel.GetConnectType == "RS232")
                    {
                        Kernel.ReSetBaudRate(BaudRate[BaudRateIndex]);
                    }
                    // Same handling as Pass_LPM, with a different third command byte.
                    SendByte = new byte[] { Convert.ToByte('L'), Convert.ToByte('P'), Convert.ToByte('L'), Convert.ToByte(13) };
                    Kernel.SetSendByte = SendByte;
                    Kernel.Start(250);
                    Kernel.Start(250);
                    Kernel.Start(250);
                    break;
                case "Bootloader":
                    byte[] ReceByte = null;
                    SendByte = new byte[] { Convert.ToByte('L'), Convert.ToByte('e'), Convert.ToByte(13) };
                    Kernel.SetSendByte = SendByte;
                    // The two supported connection types use different Kernel.Start arguments; any
                    // other type starts nothing.
                    if (Kernel.GetConnectType == "RS232")
                    {
                        Kernel.Start(4, 30, Interval, 0, 4, false, false);
                    }
                    if (Kernel.GetConnectType == "USB_Feature")
                    {
                        Kernel.Start(4, 120, Interval, 0, 1, false, false);
                    }
                    // Raised but never cleared here, so a reply seen earlier still counts when
                    // this attempt receives nothing and the error count is 3.
                    if (Connection == false)
                    {
                        Connection = Kernel.GetIsReceiveByte; 
                    }

                    // Only a differing byte, or an error count of 3 with Connection set, marks the
                    // run failed; otherwise the stage advances normally.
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
                        }
                    }
                    else if (Connection == true)
                    {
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
                case "Pass_LPM":
                    if (Kernel.GetConnectType == "RS232")
                    {
                        // Example: 38400, 9600, 4800, 2400 for LPM, then the index wraps to 0 and
                        // LPL repeats the same four rates.
                        BaudRateIndex++;
                        if (BaudRateIndex == BaudRate.Length)
                        {
                            Action = "Pass_LPL";
                            BaudRateIndex = 0;
                        }
                    }
                    if (Kernel.GetConnectType == "USB_Feature")
                    {
                        Action = "Pass_LPL";
                    }
                    break;
                case "Pass_LPL":
                    if (Kernel.GetConnectType == "RS232")
                    {
                        BaudRateIndex++;
                        if (BaudRateIndex == BaudRate.Length)
                        {
                            Action = "Bootloader";
                            // The prompt stage picks no rate, so it runs at this 9600.
                            Kernel.ReSetBaudRate("9600");
                        }
                    }
                    if (Kernel.GetConnectType == "USB_Feature")
                    {
                        Action = "Bootloader";
                    }
                    break;
                case "Bootloader":
                    // A single prompt attempt; Action advances regardless, and a bad reply shows
                    // only through Fail and Stop.
                    Action = "Bootloader version";
                    // The wait before the version step is 500 ms on RS232 and 100 ms on
                    // USB_Feature.
                    if (Kernel.GetConnectType == "RS232")
                    {
                        Thread.Sleep(500);
                    }
                    if (Kernel.GetConnectType == "USB_Feature")
                    {
                        Thread.Sleep(100);
                    }
                    EnterBootloader = false;
                    break;
            }
        }

        /// <summary>
        /// Always marks the run failed and stopped.
        /// </summary>
        public override void ReBootloaderThread()
        {
            Fail = true;
            Stop = true;
        }

        /// <summary>
        /// Clears the sweep position before a new run; Action and Connection are left unchanged.
        /// </summary>
        public void Init()
        {
            BaudRateIndex = 0;
        }
    }
}
