/*
 * Probes a serial device for its bootloader by sending a three-byte prompt at each of four baud
 * rates in turn and checking for a fixed four-byte reply. EnterBootloaderThread makes one attempt
 * at the rate chosen by BaudRateIndex. NextAction_EnterBootloader then either advances the index
 * or, once the reply matched or every rate was tried, sets Action to "Bootloader version",
 * restores 9600 and clears EnterBootloader. BaudRateIndex and InBootloader carry state between the
 * two methods, and Init resets them.
 */
using System;
using System.Threading;

namespace Burn
{
    class Burn_ATS0_ATS4 : Burn
    {
        /// <summary>
        /// Tried in this order, one rate per attempt; index 0 comes first, so a device already at
        /// 9600 can answer on the first try.
        /// </summary>
        private string[] BaudRate = { "9600", "38400", "2400", "4800" };
        private int BaudRateIndex = 0;
        /// <summary>
        /// Set only after a reply matched byte for byte; NextAction_EnterBootloader reads it to
        /// stop probing early.
        /// </summary>
        private bool InBootloader = false;

        public override void EnterBootloaderThread()
        {
            switch (Action)
            {
                case "Bootloader":
                    byte[] ReceByte = null;
                    // Only RS232 links change rate or issue a Kernel.Start in this case.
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
                    Connection = Kernel.GetIsReceiveByte;

                    // When the error count is not 3, the reply is compared. A reply of the wrong
                    // length sets neither Fail nor InBootloader, so the next call tries the next
                    // rate.
                    if(Kernel.GetErrorCount != 3)
                    {
                        ReceByte = Kernel.GetReceByte;
                        byte[] TargetByte = new byte[] { 0x21, 0x4c, 0x65, 0x0d };
                        if (TargetByte.Length == ReceByte.Length)
                        {
                            for (int i = 0; i < TargetByte.Length; i++)
                            {
                                if (TargetByte[i] != ReceByte[i])
                                {
                                    // Any differing byte ends the whole run rather than moving on
                                    // to another baud rate.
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
                    else if(Connection == true)
                    {
                        // With the error count at 3, failure is flagged only if bytes did arrive;
                        // a silent device leaves Fail clear and probing continues.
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
                        // After a miss the index advances; once it reaches 4, all rates were tried
                        // and the run moves to the version step anyway at 9600.
                        if (InBootloader == false)
                        {
                            BaudRateIndex++;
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
                            // GetUpperBound(0) is 3, so a match at index 1 adds 2 to Step for the
                            // two rate attempts that were skipped; a match at index 3 adds
                            // nothing.
                            Step = Step + BaudRate.GetUpperBound(0) - BaudRateIndex;
                            Thread.Sleep(15000);
                            EnterBootloader = false;
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Any request to re-enter the bootloader ends the run as failed.
        /// </summary>
        public override  void ReBootloaderThread()
        {
            Fail = true;
            Stop = true;
        }

        /// <summary>
        /// Run this before reusing the instance, since both fields keep their values from the
        /// previous run.
        /// </summary>
        public void Init()
        {
            BaudRateIndex = 0;
            InBootloader = false;
        }
    }
}
