/*
 * Tries to put a device into its bootloader over RS232 by sending Le at each serial speed in turn,
 * starting at 2400, until !Le comes back. Over USB_Feature it makes one attempt.
 * EnterBootloaderThread sets the speed, sends and checks the reply. NextAction_EnterBootloader
 * either moves to the next speed or leaves at 9600 with Action "Bootloader version". BaudRateIndex
 * and InBootloader link the two methods, and Init clears them between runs.
 */
using System;

namespace Burn
{
	class Burn_GS00_To_GS50:Burn
	{
		/// <summary>
		/// The slowest speed is tried first, then the rest in this order.
		/// </summary>
		private string[] BaudRate = new string[] {"2400", "38400", "9600", "4800" };
		private int BaudRateIndex;
		private bool InBootloader;

		public override void EnterBootloaderThread()
		{
			byte[] TargetByte=null, ReceByte=null;

			switch (Action)
			{
				case "Bootloader":
					if (Kernel.GetConnectType == "RS232")
					{
						Kernel.ReSetBaudRate(BaudRate[BaudRateIndex]);
					}

					SendByte = new byte[] {0x4C, 0x65, 0x0D};//Le
					Kernel.SetSendByte = SendByte;
					if(Kernel.GetConnectType == "RS232")
					{
						// On RS232 this class passes 60 as the second Start argument.
						Kernel.Start(4, 60, Interval, 0, 4, false, false);
					}
					if(Kernel.GetConnectType == "USB_Feature")
					{
						Kernel.Start(4, 120, Interval, 0, 1, false, false);
					}
					Connection = Kernel.GetIsReceiveByte;

					// A reply of the wrong length leaves both Fail and InBootloader false, so the
					// search goes on at the next speed.
					if (Kernel.GetErrorCount != 3)
					{
						ReceByte = Kernel.GetReceByte;
						TargetByte = new byte[] { 0x21, 0x4C, 0x65, 0x0D }; //!Le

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

							// InBootloader is set only if no byte differed and Fail was not
							// already set.
							if (Fail == false)
							{
								InBootloader = true;
							}
						}
					}
					else
					{
						// If the error count reached 3 after bytes were received, the run fails;
						// if nothing arrived, the search continues.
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
				case "Bootloader":
					if(Kernel.GetConnectType == "RS232")
					{
						if(InBootloader == false)
						{
							BaudRateIndex++;
							if(BaudRateIndex == BaudRate.Length)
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
							Kernel.ReSetBaudRate("9600");
							// Skips the steps of the speeds not tried. A match at the first speed,
							// index 0, adds 3 - 0 = 3.
							Step = Step + BaudRate.GetUpperBound(0) - BaudRateIndex;
							System.Threading.Thread.Sleep(500);
							EnterBootloader = false;
						}
					}
					if(Kernel.GetConnectType == "USB_Feature")
					{
						Action = "Bootloader version";
						System.Threading.Thread.Sleep(100);
						EnterBootloader = false;
					}
					break;
			}
		}

		public override void ReBootloaderThread()
		{
			Fail = true;
			Stop = true;
		}

		public void Init()
		{
			// Needed before each run, since a finished search leaves the index at 4, beyond the
			// last entry.
			BaudRateIndex = 0;
			InBootloader=false;
		}
	}
}
