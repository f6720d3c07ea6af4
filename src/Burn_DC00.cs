/*
 * Enters the bootloader by sending 'Le' and comparing the reply with four expected bytes. Over
 * RS232 the rates in BaudRate are tried from 38400 downward until one matches, and USB_Feature
 * makes one attempt. EnterBootloaderThread runs one attempt and NextAction_EnterBootloader
 * advances to the next rate or to "Bootloader version". Waits here are short: 500 ms on RS232 and
 * 100 ms on USB. ReBootloaderThread always fails the burn.
 */
using System;
using System.Windows.Forms;
using System.Threading;

namespace Burn
{
    class Burn_DC00 : Burn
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
                    if (Kernel.GetConnectType == "RS232") Kernel.Start(4, 30, Interval, 0, 4, false, false);
                    if (Kernel.GetConnectType == "USB_Feature") Kernel.Start(4, 120, Interval, 0, 1, false, false);
                    // Replaced on each attempt, so only a reply on the current attempt turns an
                    // error count of 3 into a failure.
                    Connection = Kernel.GetIsReceiveByte;

                    if (Kernel.GetErrorCount != 3)
                    {
                        byte[] ReceByte = Kernel.GetReceByte;
                        byte[] TargetByte = { 0x21, 0x4c, 0x65, 0x0d };		//!Le\r
                        // A reply of another length lets the sweep continue; equal length with any
                        // wrong byte sets Fail and Stop.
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
                            // Once all four rates are tried without a match, the phase still moves
                            // on at 9600 and Fail is unchanged.
                            BaudRateIndex++;
                            if (BaudRateIndex == BaudRate.Length)
                            {
                                Action = "Bootloader version";
                                Kernel.ReSetBaudRate("9600");
								System.Threading.Thread.Sleep(500);
                                EnterBootloader = false;
                            }
                        }
                        else
                        {
                            Action = "Bootloader version";
                            Kernel.ReSetBaudRate("9600");//RS232：9600
                            // With four rates the upper bound is 3: a match at 38400 (index 0)
                            // adds 3 to Step, and one at 2400 adds 0.
                            Step = Step + BaudRate.GetUpperBound(0) - BaudRateIndex;
							System.Threading.Thread.Sleep(500);
                            EnterBootloader = false;

                        }
                    }
                    if (Kernel.GetConnectType == "USB_Feature")	
                    {
                        Action = "Bootloader version";
                        // USB moves on after only 100 ms, with no rate sweep.
                        System.Threading.Thread.Sleep(100);
                        EnterBootloader = false;
                    }  
                    break;
                default:
                    break;
            }
        }
        public override void ReBootloaderThread()//在Bootloader的動作
        {
            // No restart; any call sets Fail and Stop.
            Fail = true;
            Stop = true;
        }
        /// <summary>
        /// RS232 rates in the order tried, starting at 38400.
        /// </summary>
        private string[] BaudRate = { "38400", "9600", "4800", "2400" };
        public void Init()
        {
            BaudRateIndex = 0;
            InBootloader = false;
        }
    }
}
