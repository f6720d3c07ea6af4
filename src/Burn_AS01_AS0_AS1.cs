/*
 * Moves a device into its bootloader over RS232 or USB_Feature, using the Action field shared with
 * the Burn base class. EnterBootloaderThread does the work for the current Action: it either sends
 * an LPM command at one RS232 rate or sends 'Le' and checks the reply. NextAction_EnterBootloader
 * then advances Action, BaudRateIndex and Step from that result. On RS232 the rates are walked in
 * BaudRate order twice, first for Pass_LPM and then for Bootloader, and the Bootloader phase ends
 * with Action at "Bootloader version" and EnterBootloader false. ReBootloaderThread allows one USB
 * restart from Pass_LPM and otherwise sets Fail and Stop.
 */
using System;
using System.Windows.Forms;
using System.Threading;

namespace Burn
{
    class Burn_AS01_AS0_AS1 : Burn
    {
        /// <summary>
        /// Index into BaudRate of the RS232 rate now being tried; NextAction_EnterBootloader
        /// advances it, and it returns to 0 between the two sweeps and in Init.
        /// </summary>
        private int BaudRateIndex;
        /// <summary>
        /// Set only when the reply to 'Le' matched all four expected bytes;
        /// NextAction_EnterBootloader uses it to end the RS232 sweep early.
        /// </summary>
        private bool InBootloader;

        public override void EnterBootloaderThread()//在Bootloader的動作
        {
            switch (Action)
            {
                case "Pass_LPM":
                    if (Kernel.GetConnectType == "RS232")
                        Kernel.ReSetBaudRate(BaudRate[BaudRateIndex]);
                    // L, P, M and carriage return; Kernel.Start is called three times with 250,
                    // and nothing here checks a reply.
                    SendByte = new byte[] { Convert.ToByte('L'), Convert.ToByte('P'), Convert.ToByte('M'), Convert.ToByte(13) };
                    Kernel.SetSendByte = SendByte;
                    Kernel.Start(250);
                    Kernel.Start(250);
                    Kernel.Start(250);
                    break;
                case "Bootloader":
                    if (Kernel.GetConnectType == "RS232")
                        Kernel.ReSetBaudRate(BaudRate[BaudRateIndex]);
                    SendByte = new byte[] { Convert.ToByte('L'), Convert.ToByte('e'), Convert.ToByte(13) };
                    Kernel.SetSendByte = SendByte;
                    // The two calls differ only in the fifth argument, 4 for RS232 and 1 for
                    // USB_Feature; other connect types make no call, yet the checks below still
                    // run.
                    if (Kernel.GetConnectType == "RS232") Kernel.Start(4, 120, Interval, 0, 4, false, false);
                    if (Kernel.GetConnectType == "USB_Feature") Kernel.Start(4, 120, Interval, 0, 1, false, false);
                    // Connection only ever turns on here, so once any attempt received bytes, a
                    // later attempt whose error count is 3 fails the burn instead of trying the
                    // next rate.
                    if (!Connection)
                        Connection = Kernel.GetIsReceiveByte;

                    if (Kernel.GetErrorCount != 3)
                    {
                        byte[] ReceByte = Kernel.GetReceByte;
                        byte[] TargetByte = { 0x21, 0x4c, 0x65, 0x0d };		//!Le\r
                        // A reply of another length sets neither Fail nor InBootloader, so the
                        // next rate is tried; an equal-length reply with one wrong byte stops the
                        // burn.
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
                case "Pass_LPM":
                    if (Kernel.GetConnectType == "RS232")
                    {
                        BaudRateIndex++;
                        if (BaudRateIndex == BaudRate.Length)
                        {
                            Action = "Bootloader";
                            BaudRateIndex = 0;
                        }
                    }
                    if (Kernel.GetConnectType == "USB_Feature") Action = "Bootloader";
                    break;
                case "Bootloader":
                    if (Kernel.GetConnectType == "RS232")
                    {
                        if (!InBootloader)
                        {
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
                            // Skips the Step entries of untried rates: GetUpperBound(0) is 2, so a
                            // match at index 0 adds 2, at index 1 adds 1, at index 2 adds 0.
                            Step = Step + BaudRate.GetUpperBound(0) - BaudRateIndex;
                            // Blocks the calling thread for 15 seconds before the next phase.
                            System.Threading.Thread.Sleep(15000);
                            EnterBootloader = false;

                        }
                    }
                    if (Kernel.GetConnectType == "USB_Feature")
                    {
                        Action = "Bootloader version";
                        System.Threading.Thread.Sleep(15000);
                        EnterBootloader = false;

                    }
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Grants a USB_Feature burn a single restart from Pass_LPM; a second call, or any RS232
        /// call, sets Fail and Stop.
        /// </summary>
        public override void ReBootloaderThread()//在Bootloader的動作
        {
            if (ReBootloader)
                   {
                       Fail=true;
                       Stop=true;
                   }
                   else
                   {
                       if(Kernel.GetConnectType == "RS232" ) 
					   { 
                       Fail=true;
                       Stop=true;
					   }
                       else
					   {
                           System.Threading.Thread.Sleep(1400);
                           Action="Pass_LPM";
                           // Array.Clear throws on a null array, so this relies on SendByte having
                           // been assigned by an earlier EnterBootloaderThread pass.
                           System.Array.Clear(SendByte,0,SendByte.Length);
                           Interval=0;
                           StayTime_EraseFlash=0;
                           EnterBootloader=true;
                           
                           ReBootloader=true;
                           Connection=false;
                           // All three listed file types give Interval 35 and StayTime_EraseFlash
                           // 15000; any other FileType keeps the zeros set just above.
                           switch(FileType)
                           {
                               case "AS01":
                                   Interval=35;
                                   StayTime_EraseFlash=15000;
                                   break;
                               case "AS0":
                                   Interval=35;
                                   StayTime_EraseFlash=15000;
                                   break;
                               case "AS1":
                                   Interval=35;
                                   StayTime_EraseFlash=15000;
                                   break;
                               default:
                                   break;
                           }
                           Kernel.Set("USB_Feature,,0000,FFFF,7,");
						}
                   }
        }
        private string[] BaudRate = { "9600", "2400", "4800" };
        /// <summary>
        /// Returns to the first rate and clears InBootloader so a reused instance starts its sweep
        /// again; Action and the other base fields are left as they are.
        /// </summary>
        public void Init()
        {
            BaudRateIndex = 0;
            InBootloader = false;
        }
    }
}
