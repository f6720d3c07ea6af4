/*
 * Sends an LPM command at each RS232 rate, then enters the bootloader with 'Le' and checks the
 * reply. NextAction_EnterBootloader walks BaudRateIndex through BaudRate for Pass_LPM, then
 * switches to Bootloader at 38400. The Bootloader phase makes one attempt at that rate and moves
 * straight to "Bootloader version". A mismatched reply still sets Fail and Stop. USB_Feature skips
 * the sweep, and ReBootloaderThread always fails.
 */
using System;
using System.Windows.Forms;
using System.Threading;

namespace Burn
{
    class Burn_MS6X : Burn
    {
        private int BaudRateIndex;

        public override void EnterBootloaderThread()//在Bootloader的動作
        {
            switch (Action)
            {
                case "Pass_LPM":
                    if (Kernel.GetConnectType == "RS232")
                        Kernel.ReSetBaudRate(BaudRate[BaudRateIndex]);
                    SendByte = new byte[] { Convert.ToByte('L'), Convert.ToByte('P'), Convert.ToByte('M'), Convert.ToByte(13) };
                    Kernel.SetSendByte = SendByte;
                    Kernel.Start(250);
                    Kernel.Start(250);
                    Kernel.Start(250);
                    break;
                case "Bootloader":
                    // No rate is set here, so the attempt runs at the 38400 set when the Pass_LPM
                    // sweep ended (RS232).
                    SendByte = new byte[] { Convert.ToByte('L'), Convert.ToByte('e'), Convert.ToByte(13) };
                    Kernel.SetSendByte = SendByte;
                    if (Kernel.GetConnectType == "RS232") Kernel.Start(4, 30, Interval, 0, 4, false, false);
                    if (Kernel.GetConnectType == "USB_Feature") Kernel.Start(4, 120, Interval, 0, 1, false, false);
                    // Stays true once set, so an error count of 3 after any earlier reply ends the
                    // burn.
                    if (!Connection)
                        Connection = Kernel.GetIsReceiveByte;

                    if (Kernel.GetErrorCount != 3)
                    {
                        byte[] ReceByte = Kernel.GetReceByte;
                        byte[] TargetByte = { 0x21, 0x4c, 0x65, 0x0d };		//!Le\r
                        // Same-length replies are compared and any wrong byte fails; no flag
                        // records a match.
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
                case "Pass_LPM":
                    if (Kernel.GetConnectType == "RS232")
                    {
                        BaudRateIndex++;
                        // After 38400, 9600, 4800 and 2400 the index reaches 4; it is not reset,
                        // since Bootloader does not read it.
                        if (BaudRateIndex == BaudRate.Length)
                        {
                            Action = "Bootloader";
                            Kernel.ReSetBaudRate("38400");
                        }
                    }
                    if (Kernel.GetConnectType == "USB_Feature") Action = "Bootloader";
                    break;
                case "Bootloader":
                    // Moves on after a single attempt whatever the reply, unless Fail was set
                    // above.
                    Action = "Bootloader version";
                    if (Kernel.GetConnectType == "RS232") System.Threading.Thread.Sleep(500);
                    if (Kernel.GetConnectType == "USB_Feature") System.Threading.Thread.Sleep(15000);
                    EnterBootloader = false;
                    break;
                default:
                    break;
            }
        }
        public override void ReBootloaderThread()//在Bootloader的動作
        {
            Fail = true;
            Stop = true;
        }
        private string[] BaudRate = { "38400", "9600", "4800", "2400" };
        public void Init()
        {
            // Only the rate index needs resetting; this class keeps no match flag.
            BaudRateIndex = 0;
        }
    }
}
