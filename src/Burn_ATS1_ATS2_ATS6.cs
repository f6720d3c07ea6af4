/*
 * Enters the bootloader in two stages. First a four-byte LPM command is sent, at every rate in the
 * list on RS232 or once on USB_Feature. Then a three-byte prompt is sent and its reply is compared
 * with a fixed four-byte pattern. EnterBootloaderThread does the work for the current Action, and
 * NextAction_EnterBootloader moves Action from "Pass_LPM" to "Bootloader" to "Bootloader version".
 * BaudRateIndex is shared between them and reset by Init.
 */
using System;
using System.Threading;

namespace Burn
{
    class Burn_ATS1_ATS2_ATS6 : Burn
    {
        /// <summary>
        /// Order of the Pass_LPM sweep only; the Bootloader stage does not pick a rate and runs at
        /// the 9600 set when the sweep ends.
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
                    // The command is started three times at each rate on any connection type, and
                    // no reply is examined in this stage.
                    Kernel.Start(250);
                    Kernel.Start(250);
                    Kernel.Start(250);
                    break;
                case "Bootloader":
                    byte[] ReceByte = null;
                    SendByte = new byte[] { Convert.ToByte('L'), Convert.ToByte('e'), Convert.ToByte(13) };
                    Kernel.SetSendByte = SendByte;
                    // RS232 and USB_Feature pass different Kernel.Start arguments; any other
                    // connection type starts nothing here.
                    if (Kernel.GetConnectType == "RS232")
                    {
                        Kernel.Start(4, 30, Interval, 0, 4, false, false);
                    }
                    if (Kernel.GetConnectType == "USB_Feature")
                    {
                        Kernel.Start(4, 120, Interval, 0, 1, false, false);
                    }
                    Connection = Kernel.GetIsReceiveByte;

                    // A matching reply changes nothing, and a wrong-length reply is ignored. Only
                    // a differing byte, or an error count of 3 after bytes were received, fails
                    // the run.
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
                        // Each call moves one rate on; with four rates, the fourth call switches
                        // to the Bootloader stage.
                        BaudRateIndex++;
                        if (BaudRateIndex == BaudRate.Length)
                        {
                            Action = "Bootloader";
                            Kernel.ReSetBaudRate("9600");
                        }
                    }
                    if (Kernel.GetConnectType == "USB_Feature")
                    {
                        Action = "Bootloader";
                    }
                    break;
                case "Bootloader":
                    {
                        // The Bootloader stage gets a single attempt. Action moves on whatever the
                        // reply was, and failure is reported only through Fail and Stop.
                        Action = "Bootloader version";
                        // The pause before the version step is 500 ms on RS232 and 15 s on
                        // USB_Feature.
                        if (Kernel.GetConnectType == "RS232")
                        {
                            Thread.Sleep(500);
                        }
                        if (Kernel.GetConnectType == "USB_Feature")
                        {
                            Thread.Sleep(15000);
                        }
                        EnterBootloader = false;
                    }
                    break;
            }
        }

        /// <summary>
        /// Re-entry always ends the run as failed.
        /// </summary>
        public override void ReBootloaderThread()
        {
            Fail = true;
            Stop = true;
        }

        /// <summary>
        /// Call before a new run so the Pass_LPM sweep starts again at the first rate.
        /// </summary>
        public void Init()
        {
            BaudRateIndex = 0;
        }
    }
}
