/*
 * Enters the bootloader by sending 'Le' and checking for a four-byte reply. On RS232 the attempt
 * is repeated at each entry of BaudRate until one matches, with the Start call using 30 as its
 * second argument. On USB_Feature a single attempt is made. EnterBootloaderThread performs one
 * attempt and NextAction_EnterBootloader either tries the next rate or moves Action to "Bootloader
 * version" and clears EnterBootloader. ReBootloaderThread always fails.
 */
using System;
using System.Windows.Forms;
using System.Threading;

namespace Burn
{
    class Burn_ASN : Burn
    {
        private int BaudRateIndex;
        private bool InBootloader;

        public override void EnterBootloaderThread()//在Bootloader的動作
        {
            switch (Action)
            {
                case "Bootloader":
                    if (Kernel.GetConnectType == "RS232")
                        Kernel.ReSetBaudRate(BaudRate[BaudRateIndex]);
                    SendByte = new byte[] { Convert.ToByte('L'), Convert.ToByte('e'), Convert.ToByte(13) };
                    Kernel.SetSendByte = SendByte;
                    if (Kernel.GetConnectType == "RS232")  Kernel.Start(4, 30, Interval, 0, 4, false, false);
                    if (Kernel.GetConnectType == "USB_Feature")	Kernel.Start(4, 120, Interval, 0, 1, false, false);
                    // Reassigned on every attempt, so only the current attempt's reply decides
                    // whether an error count of 3 fails the burn.
                    Connection = Kernel.GetIsReceiveByte;

                    if (Kernel.GetErrorCount != 3)
                    {
                        byte[] ReceByte = Kernel.GetReceByte;
                        byte[] TargetByte = { 0x21, 0x4c, 0x65, 0x0d};		//!Le\r
                        // A reply of another length leaves both flags alone and the next rate is
                        // tried; a same-length reply with a differing byte fails.
                        if (TargetByte.Length == ReceByte.Length)
                        {
                            for (int i = 0; i < TargetByte.Length; i++)
                            {
                                if (TargetByte[i] != ReceByte[i])
                                {
                                    Fail = true; Stop = true;
                                    break;
                                }
                            }
                            if (!Fail)
                                InBootloader = true;
                        }
                    }
                    else if (Connection)
                    {
                        Fail = true; Stop = true;
                    }
                    break;
                default:
                    break;
            }
        }
        public override void NextAction_EnterBootloader()//之後的動作
        {
            switch (Action)
            {
                case "Bootloader":
                    if (Kernel.GetConnectType == "RS232")
                    {
                        if (!InBootloader)
                        {
                            // Tries the next of the four rates; after 4800 the phase still moves
                            // on at 9600 without setting Fail.
                            BaudRateIndex++;
                            if (BaudRateIndex == BaudRate.Length)
                            {
                                Action = "Bootloader version";
                                Kernel.ReSetBaudRate("9600");
                                System.Threading.Thread.Sleep(15000);
                                EnterBootloader = false;
                            }
                        }
                        else
                        {
                            Action = "Bootloader version";
                            Kernel.ReSetBaudRate("9600");//RS232：9600
                            // GetUpperBound(0) is 3 for four rates, so a match at 9600 (index 0)
                            // adds 3 to Step and one at 4800 adds 0.
                            Step = Step + BaudRate.GetUpperBound(0) - BaudRateIndex;
                            System.Threading.Thread.Sleep(15000);
                            EnterBootloader = false;
                        }
                    }
                    if (Kernel.GetConnectType == "USB_Feature")
                    {
                        Action = "Bootloader version";
                        // USB waits 5 seconds, passes a fixed configuration string to Kernel.Set,
                        // then waits 15 more seconds before the next phase.
                        System.Threading.Thread.Sleep(5000);
                        Kernel.Set("USB_Feature,,0000,FFFF,7,");
                        System.Threading.Thread.Sleep(15000);
                        EnterBootloader = false;
                    }
                    break;
                default:
                    break;
            }
        }
        public override void ReBootloaderThread()//在Bootloader的動作
        {
            // No restart is offered; any call ends the burn.
            Fail = true;
            Stop = true;
        }
        public void Init()
        {
            BaudRateIndex = 0;
            InBootloader = false;
        }
        /// <summary>
        /// Order of RS232 rates tried, starting at 9600.
        /// </summary>
        private string[] BaudRate = { "9600", "38400", "2400", "4800" };
    }
}
