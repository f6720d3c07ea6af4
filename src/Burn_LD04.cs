/*
 * Sends LPM and LPL at each RS232 speed, then Le at 9600, and requires !Le as the reply. On RS232
 * a full run takes 4 LPM passes, 4 LPL passes and one Le pass. Over USB_Feature there is one pass
 * of each. EnterBootloaderThread does the sending for the current Action.
 * NextAction_EnterBootloader advances Action and BaudRateIndex, and Init resets the index before a
 * run.
 */
using System;

namespace Burn
{
	class Burn_LD04:Burn
	{
		/// <summary>
		/// Speed order for both the LPM and the LPL steps.
		/// </summary>
		private string[] BaudRate = new string[] {"38400", "9600", "4800", "2400" };
		private int BaudRateIndex;

		public void	Init()
		{
			BaudRateIndex=0;
		}

		public override void EnterBootloaderThread()
		{
			byte[] TargetByte=null, ReceByte=null;

			switch (Action)
			{
				case "Pass_LPM":
					if (Kernel.GetConnectType == "RS232")
					{
						Kernel.ReSetBaudRate(BaudRate[BaudRateIndex]);
					}
					SendByte = new byte[] {0x4C, 0x50, 0x4D, 0x0D};//LPM

					Kernel.SetSendByte = SendByte;
					// Three Start(250) sends of LPM. Nothing checks a reply.
					Kernel.Start(250);
					Kernel.Start(250);
					Kernel.Start(250);
					break;
				case "Pass_LPL":
					if (Kernel.GetConnectType == "RS232")
					{
						Kernel.ReSetBaudRate(BaudRate[BaudRateIndex]);
					}
					SendByte = new byte[] {0x4C, 0x50, 0x4C, 0x0D};//LPL

					Kernel.SetSendByte = SendByte;
					Kernel.Start(250);
					Kernel.Start(250);
					Kernel.Start(250);
					break;
				case "Bootloader":
					SendByte = new byte[] {0x4C, 0x65, 0x0D};//Le

					Kernel.SetSendByte = SendByte;
					if(Kernel.GetConnectType == "RS232")
					{
						Kernel.Start(4, 30, Interval, 0, 4, false, false);
					}
					if(Kernel.GetConnectType == "USB_Feature")
					{
						Kernel.Start(4, 120, Interval, 0, 1, false, false);
					}
					
					// Connection is only set here while it is still false.
					if(Connection == false)
					{
						Connection = Kernel.GetIsReceiveByte;
					}
					
					if (Kernel.GetErrorCount != 3)
					{
						ReceByte = Kernel.GetReceByte;
						TargetByte = new byte[] { 0x21, 0x4C, 0x65, 0x0D }; //!Le

						// Bytes are compared only when the reply is four long; other lengths set
						// no flag.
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
					else
					{
						// Fails when the error count is 3 after something was received.
						if (Connection == true)
						{
							Fail = true;
							Stop = true;
						}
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
						BaudRateIndex++;
						if (BaudRateIndex == BaudRate.Length)
						{
							Action ="Pass_LPL";
							// Resets to 38400 for the LPL step.
							BaudRateIndex =0;
						}
					}
					if (Kernel.GetConnectType == "USB_Feature")
					{
						Action ="Pass_LPL";
					}
					break;
				case "Pass_LPL":
					if (Kernel.GetConnectType == "RS232")
					{
						BaudRateIndex++;
						if (BaudRateIndex == BaudRate.Length)
						{
							Action ="Bootloader";	
							// Le goes out at 9600, set here because the Bootloader case sets no
							// speed. The index is left at 4.
							Kernel.ReSetBaudRate("9600");
						}
					}
					if (Kernel.GetConnectType == "USB_Feature")
					{
						Action ="Bootloader";
					}
					break;
				case "Bootloader":
					// Advances even after a mismatch, which Fail and Stop report.
					Action = "Bootloader version";
					if (Kernel.GetConnectType == "RS232")
					{
						System.Threading.Thread.Sleep(500);
					}
					if (Kernel.GetConnectType == "USB_Feature")
					{
						System.Threading.Thread.Sleep(100);
					}
					EnterBootloader = false;
					break;
			}
		}

		public override void ReBootloaderThread()
		{
			// No retry: re-entry fails the run.
			Fail = true;
			Stop = true;
		}

	}
}
