/*
 * Drives a firmware download to a device over RS232 or USB through the shared Kernel object. The
 * caller picks a link with SetDevice, loads a hex image and per-file-type timing with Init, and
 * then calls Start. Start loops until Stop is set. It first runs the subclass's bootloader-entry
 * steps, then steps Action through version check, erase, one pass per hex record, and quit. Every
 * pass advances Step, which GetProgressValue turns into a percentage using the Avg that Init
 * worked out. Failures set Fail and Stop together, and a successful quit sets Complete.
 */
using System;
using System.IO;
using System.Threading;

namespace Burn
{
	/// <summary>
	/// Subclasses supply only the bootloader-entry phase and the reaction to a failed version
	/// query. The burn steps, parsing and progress are shared here. All state lives in fields, so
	/// one instance runs one burn at a time.
	/// </summary>
	public abstract class Burn
	{
		/// <summary>
		/// Each instance owns its own link objects. SetDevice hands one of them to Kernel, and
		/// Disconnect closes both.
		/// </summary>
		private RS232 RS232=new RS232();
		private USB USB=new USB();
		/// <summary>
		/// One byte array per hex record, filled by DataTransformerByte. Index picks the record
		/// that MakeSendByte sends next.
		/// </summary>
		private byte[][] Data;
		/// <summary>
		/// MakeSendByte, BurnThread, NextAction and the subclass all switch on these exact strings.
		/// An Action matching no case makes a pass do nothing but advance Step.
		/// </summary>
		public string Action="";
		public int Interval=0;
		public int StayTime_EraseFlash=0;
		public byte[] SendByte=new byte[0];
		private int Index=0;
		private bool Complete=false;
		/// <summary>
		/// Starts true, so Start returns at once unless Init has cleared it.
		/// </summary>
		public bool Stop=true;
		public bool Fail=false;
		private string ModelName="";
		public string FileType="";
		public bool EnterBootloader=true;
		public bool ReBootloader=false;
		public bool Connection=false;
		private bool FirstBurnCommunicationMCU=false;
		private string ProgressText="";
		private int ProgressValue=0;
		/// <summary>
		/// Counts loop passes for progress. Besides the increment in Start, BurnThread and
		/// subclasses add jumps to it.
		/// </summary>
		public int Step=0;
        /// <summary>
        /// Percent of progress per Step, set by Init from the record count.
        /// </summary>
        private float Avg = 0;
        private string ATSMsg = "";
        private bool ATSFail = false;

		public abstract void EnterBootloaderThread();
		public abstract void NextAction_EnterBootloader();
        public abstract void ReBootloaderThread();
  
		/// <summary>
		/// Blocks the caller until Stop is set. Each pass runs either the entry phase or one burn
		/// step. The follow-up transition is skipped when a step has stopped the run.
		/// </summary>
		public void Start()
		{

			while(!Stop)
			{
				if(EnterBootloader)
				{
					EnterBootloaderThread();
					if(!Stop)
					{
						NextAction_EnterBootloader();
					}
				}
				else
				{
					BurnThread();
					// EnterBootloader is checked again so that a ReBootloaderThread which sets it
					// true sends the next pass back to the entry phase instead of advancing
					// Action.
					if(!Stop && !EnterBootloader)
					{
						NextAction();
					}
				}

				// Runs on every pass, including the one that set Stop.
				Step++;
			}
		}

		private void BurnThread()
		{
			MakeSendByte();
			// SendByte must be built before Kernel.Start runs, because Kernel sends whatever was
			// set here.
			Kernel.SetSendByte=SendByte;		
	
			switch(Action)
			{
				case "Bootloader version":
					if(Kernel.GetConnectType=="RS232")
						Kernel.Start(12,30,Interval,0,17,true,true);
					if(Kernel.GetConnectType=="USB_Feature")
						Kernel.Start(12,510,Interval,0,1,true,true);
					if(Kernel.GetConnectType=="USB_InOut")
						Kernel.Start(12,510,Interval,0,1,true,true);
					// Latches once true, so a later silent exchange does not clear a connection
					// already seen.
					if(!Connection)
						Connection=Kernel.GetIsReceiveByte;
					// An error count of 3 is treated as no usable reply, so the version check is
					// skipped and the subclass decides what to do.
					if(Kernel.GetErrorCount!=3)
					{
						if(!ReBootloader)
						{
							// For these file types the first version reply adds 3 to Step. This
							// keeps progress in line with the larger step counts that Init uses
							// for them.
							if(FileType=="AS01" || FileType=="AS2" || FileType=="AS0" || FileType=="AS1" || FileType=="AS19" || FileType =="AS99" || FileType=="LD02")
								Step+=3;
						}
						
						// CheckTool compares the reply to the file type and may set
						// FirstBurnCommunicationMCU through the ref argument.
						if(!CheckTool.CheckVersion(FileType,Kernel.GetReceByte,ref FirstBurnCommunicationMCU))
						{
							Fail=true;
							Stop=true;
							// This break leaves the whole switch.
							break;
						}
					}
					else
					{
						ReBootloaderThread();
					}
					break;

				case "Erase flash":
					ProgressText="Clear/Erase Flash";
					if(Kernel.GetConnectType=="RS232")
						Kernel.Start(5,StayTime_EraseFlash,Interval,0,250,true,false);
					if(Kernel.GetConnectType=="USB_Feature")
						Kernel.Start(5,StayTime_EraseFlash,Interval,StayTime_EraseFlash,1,true,false);
					if(Kernel.GetConnectType=="USB_InOut")
						Kernel.Start(5,StayTime_EraseFlash,Interval,0,1,true,false);
					if(Kernel.GetErrorCount!=3)
					{
						// A reply with byte 3 equal to zero is taken as a refusal, so the burn
						// ends as failed.
						if(Kernel.GetReceByte[3]==0x00)
						{				
							Fail=true;
							Stop=true;
						}
					}
					else
					{
						Fail=true;
						Stop=true;
					}
					break;

				case "Transformer flash data":
					ProgressText="Program";
					if(Kernel.GetConnectType=="RS232")
						Kernel.Start(5,30,Interval,0,10,true,false);
					if(Kernel.GetConnectType=="USB_Feature")
						Kernel.Start(5,300,Interval,0,1,true,false);
					if(Kernel.GetConnectType=="USB_InOut")
						Kernel.Start(5,300,Interval,0,1,true,false);
					if(Kernel.GetErrorCount!=3)
					{	
						if(Kernel.GetReceByte[3]==0x00)
						{
							Fail=true;
							Stop=true;
						}
					}
					else
					{
						Fail=true;
						Stop=true;
					}
					break;
	
				case "Quit Bootloader":
					if(Kernel.GetConnectType=="RS232")
						Kernel.Start(5,30,Interval,0,10,true,false);
					if(Kernel.GetConnectType=="USB_Feature")
						Kernel.Start(5,300,Interval,0,1,true,false);
					if(Kernel.GetConnectType=="USB_InOut")
						Kernel.Start(5,300,Interval,0,1,true,false);
					if(Kernel.GetErrorCount!=3)
					{	

						if(Kernel.GetReceByte[3]==0x00)
						{
							Fail=true;
						}
						else
						{
							// Quit is the last step, so Stop is set whether it succeeded or not,
							// and Start returns.
							Complete=true;
						}
						Stop=true;
					}
					else
					{
						Fail=true;
						Stop=true;
					}
					break;
			}
		}

		/// <summary>
		/// Control frames are 0x3A, 0x00, a command byte and a CheckTool checksum. For example,
		/// erase gives 0x3A, 0x00, 0x01 and then the checksum appended by the resize.
		/// </summary>
		private void MakeSendByte()
		{
			byte Checksum=0;
			switch(Action)
			{
				case "Bootloader version":
					SendByte=new byte[3];
					SendByte[0]=Convert.ToByte(0x3A);
					SendByte[1]=Convert.ToByte(0x00);
					SendByte[2]=Convert.ToByte(0x41);//0x41
					Checksum=CheckTool.Checksum(SendByte);
					Array.Resize(ref SendByte,SendByte.Length+1);
					SendByte[3]=Checksum;			
					break;

				case "Erase flash":
					SendByte=new byte[3];
					SendByte[0]=Convert.ToByte(0x3A);
					SendByte[1]=Convert.ToByte(0x00);
					SendByte[2]=Convert.ToByte(0x01);
					Checksum=CheckTool.Checksum(SendByte);
					Array.Resize(ref SendByte,SendByte.Length+1);
					SendByte[3]=Checksum;
					break;

				case "Transformer flash data":
					// Data records already carry their own leading 0x3A and checksum from the hex
					// line, so they are sent unchanged.
					SendByte=Data[Index];
					break;
	
				case "Quit Bootloader":
					SendByte=new byte[3];
					SendByte[0]=Convert.ToByte(0x3A);
					SendByte[1]=Convert.ToByte(0x00);
					SendByte[2]=Convert.ToByte(0x02);
					Checksum=CheckTool.Checksum(SendByte);
					Array.Resize(ref SendByte,SendByte.Length+1);
					SendByte[3]=Checksum;
					break;
			}

		}

		/// <summary>
		/// Moves the burn forward one step: version, erase, each record in turn, then quit. Quit
		/// has no next step because BurnThread always sets Stop after it.
		/// </summary>
		private void NextAction()
		{
			switch(Action)
			{
				case "Bootloader version":
					Action="Erase flash";
					break;
	
				case "Erase flash":
					Action="Transformer flash data";
					break;

				case "Transformer flash data":
					// Stays on the data step, one record per pass, until the last index has been
					// sent.
					if(Index!=Data.GetUpperBound(0))
					{
						Index++;
					}
					else
					{
						Action="Quit Bootloader";
					}
					break;
			}
		}
		
		/// <summary>
		/// Progress is Avg times Step, rounded by Convert.ToInt32 and capped at 100 once Complete
		/// is set. For example, an Avg of 100/107 ≈ 0.935 with Step 54 gives 50.47, which rounds to
		/// 50.
		/// </summary>
		private void CalProgressValue()
		{
			ProgressValue=Convert.ToInt32(Avg*Step);
			if(ProgressValue>100 || Complete)
			{
				ProgressValue=100;
			}
		}

		public void Disconnect()
		{
			RS232.DisConnect();
			USB.DisConnect();
		}

		/// <summary>
		/// Strings other than "RS232" and "USB" leave Kernel's device unchanged.
		/// </summary>
		public void SetDevice(string USBDevice)
		{
			if(USBDevice=="RS232")
				Kernel.SetDevice=RS232;

			if(USBDevice=="USB")
				Kernel.SetDevice=USB;
		}

		/// <summary>
		/// Resets all shared state for a new burn. Action is not reset, so it is set only by the
		/// file-type switch below. The link type is read before any Kernel.Set here, so SetDevice
		/// and any earlier Kernel setup must come first.
		/// </summary>
		public void Init(string InModelName,string InFileType,string InData,string COMPort)
		{
			Data=null;
			Array.Clear(SendByte,0,SendByte.Length);
			Interval=0;
			StayTime_EraseFlash=0;
			Index=0;
			Complete=false;
			Fail=false;
			Stop=false;
			EnterBootloader=true;
			ReBootloader=false;
			ModelName=InModelName;
			FileType=InFileType;
			Connection=false;
			FirstBurnCommunicationMCU=false;
			ProgressText="Program";
			ProgressValue=0;
			Step=0;
			Avg=0;
			ATSMsg="";
			ATSFail=false;
			
			// Parsing runs before the switch because every Avg below divides by Data.Length.
			if(!DataTransformerByte(InData))
			{
				Fail=true;
				Stop=true;
				return;
			}

			// A FileType matching no case, or a USB link for file types with only an RS232 branch,
			// leaves Interval and Avg at 0, so progress stays at 0.
			switch(FileType)
			{
				#region #AS00#MSA0#MSA1#
				case "AS00":
				case "MSA0":
				case "MSA1":					
					Action="Bootloader";
					if(Kernel.GetConnectType=="RS232")
					{
						Interval=1;
						StayTime_EraseFlash=30;
						Kernel.Set(COMPort + ",9600");
						// The divisor is the expected number of passes. With 100 records this
						// gives 100/107, so Step 107 reaches 100%.
						Avg=(float)100/(7+Data.Length);
					}
					else
					{
						Interval=30;
						StayTime_EraseFlash=9000;
						Avg=(float)100/(4+Data.Length);
						Kernel.Set("USB_Feature,,0000,FFFF,7,");
					}
					break;
				#endregion
				#region #ATS0;ATS4#
				case "ATS0":
				case "ATS4":
					
					Action="Bootloader";
					if(Kernel.GetConnectType=="RS232")
					{
						// JBUS runs first because it overwrites Interval and SendByte, which the
						// following lines then set again. If JBUS stops the run, the settings
						// below are still applied but Start does not loop.
						JBUS(COMPort + ",9600");
						
						Interval=1;
						StayTime_EraseFlash=30;
						Kernel.Set(COMPort + ",9600");
						Avg=(float)100/(7+Data.Length);
					}
					break;
				#endregion
				#region #ATS5;ATSK;ATSL;ATSM;ATSN;ATSO;ATSP;ATSQ;ATSR;ATSS;ATST;ATSU;ATSV;ATSW;ATSX;ATSY;ATSZ#
				case "ATS5":
				case "ATSK":
				case "ATSL":
				case "ATSM":
				case "ATSN":
				case "ATSO":
				case "ATSP":
				case "ATSQ":
				case "ATSR":
				case "ATSS":
				case "ATST":
				case "ATSU":
				case "ATSV":
				case "ATSW":
				case "ATSX":
				case "ATSY":
				case "ATSZ":					
					Action="Bootloader";
					if(Kernel.GetConnectType=="RS232")
					{
						JBUS(COMPort + ",9600");

						Interval=1;
						StayTime_EraseFlash=30;
						Kernel.Set(COMPort + ",9600");
						Avg=(float)100/(7+Data.Length);
					}
					else
					{
						JBUS("USB_Feature,,005C,04D8,5,");
						
						Interval=30;
						StayTime_EraseFlash=9000;
						Avg=(float)100/(4+Data.Length);
						Kernel.Set("USB_Feature,,005C,04D8,7,");
					}
					break;
				#endregion
				#region #ATS1;ATS2;ATS6;ATS7;ATS8;ATS9;ATSA;ATSB;ATSC;ATSD;ATSE;ATSF;ATSG;ATSH;ATSI;ATSJ#
				case "ATS1":
				case "ATS2":
				case "ATS6":
				case "ATS7":
				case "ATS8":
				case "ATS9":
				case "ATSA":
				case "ATSB":
				case "ATSC":
				case "ATSD":
				case "ATSE":
				case "ATSF":
				case "ATSG":
				case "ATSH":
				case "ATSI":
				case "ATSJ":
					// Pass_LPM and Pass_LPC have no case in BurnThread or NextAction. They are
					// acted on only during the entry phase, through the subclass methods.
					Action="Pass_LPM";
					if(Kernel.GetConnectType=="RS232")
					{
						JBUS(COMPort + ",9600");

						Interval=1;
						StayTime_EraseFlash=30;
						// The identity query runs at 9600, and the port is then reopened at 38400
						// for the burn.
						Kernel.Set(COMPort + ",38400");
						Avg=(float)100/(11+Data.Length);
					}
					else
					{
						JBUS("USB_Feature,,005C,04D8,5,");

						Interval=35;
						StayTime_EraseFlash=9000;
						Avg=(float)100/(5+Data.Length);
						Kernel.Set("USB_Feature,,005C,04D8,7,");
					}
					break;
				#endregion
				#region #ASN9;ASNX#
				case "ASN9":
				case "ASNX":					
					Action="Bootloader";
					if(Kernel.GetConnectType=="RS232")
					{
						Interval=1;
						StayTime_EraseFlash=30;
						Kernel.Set(COMPort + ",9600");
						Avg=(float)100/(7+Data.Length);
					}
					else
					{
						Interval=30;
						StayTime_EraseFlash=9000;
						Avg=(float)100/(4+Data.Length);
						Kernel.Set("USB_Feature,,A011,05DD,7,");
					}
					break;
				#endregion
				#region #ASN#
				case "ASN":
					Action="Bootloader";
					if(Kernel.GetConnectType=="RS232")
					{
						Interval=1;
						StayTime_EraseFlash=30;
						Kernel.Set(COMPort + ",9600");
						Avg=(float)100/(7+Data.Length);
					}
					else
					{
						Interval=30;
						StayTime_EraseFlash=9000;
						Avg=(float)100/(4+Data.Length);
						Kernel.Set("USB_Feature,,0000,FFFF,7,");
					}
					break;
				#endregion
				#region #DC00#
				case "DC00":
					Action="Bootloader";
					if(Kernel.GetConnectType=="RS232")
					{
						Interval=1;
						StayTime_EraseFlash=30;
						Kernel.Set(COMPort + ",38400");
						Avg=(float)100/(7+Data.Length);
					}
					break;
				#endregion
				#region #DC02#
				case "DC02":
					Action="Bootloader";
					if(Kernel.GetConnectType=="RS232")
					{
						Interval=1;
						StayTime_EraseFlash=30;
						Kernel.Set(COMPort + ",9600");
						Avg=(float)100/(7+Data.Length);
					}
					break;
				#endregion
				#region #AS19#
				case "AS19":					
					Action="Pass_LPM";
					if(Kernel.GetConnectType=="RS232")
					{
						Interval=1;
						StayTime_EraseFlash=60;
						Kernel.Set(COMPort + ",9600");
						Avg=(float)100/(9+Data.Length);
					}
					else
					{
						Interval=35;
						StayTime_EraseFlash=15000;
						Avg=(float)100/(8+Data.Length);
						Kernel.Set("USB_Feature,Upsilon,A011,05DD,5,");
					}
					break;
				#endregion
				#region #AS99#
				case "AS99":
					Action="Pass_LPM";
					if(Kernel.GetConnectType=="RS232")
					{
						Interval=1;
						StayTime_EraseFlash=60;
						Kernel.Set(COMPort + ",9600");
						Avg=(float)100/(9+Data.Length);
					}
					else
					{
						Interval=35;
						StayTime_EraseFlash=15000;
						Avg=(float)100/(8+Data.Length);
						Kernel.Set("USB_Feature,Upsilon,A011,05DD,5,");
					}
					break;
				#endregion
				#region #AS01#
				case "AS01":
					Action="Pass_LPM";
					if(Kernel.GetConnectType=="RS232")
					{
						Interval=1;
						StayTime_EraseFlash=60;
						Kernel.Set(COMPort + ",9600");
						Avg=(float)100/(9+Data.Length);
					}
					else
					{
						Interval=35;
						StayTime_EraseFlash=15000;
						Avg=(float)100/(8+Data.Length);
						Kernel.Set("USB_Feature,Upsilon,0000,FFFF,5,");
					}
					break;
				#endregion
				#region #AS0 #
				case "AS0":
					Action="Pass_LPM";
					if(Kernel.GetConnectType=="RS232")
					{
						Interval=1;
						StayTime_EraseFlash=60;
						Kernel.Set(COMPort + ",9600");
						Avg=(float)100/(9+Data.Length);
					}
					else
					{
						Interval=35;
						StayTime_EraseFlash=15000;
						Avg=(float)100/(8+Data.Length);
						Kernel.Set("USB_Feature,Upsilon,0000,FFFF,5,");
					}
					break;
				#endregion
				#region #AS1 #
				case "AS1":
					Action="Pass_LPM";
					if(Kernel.GetConnectType=="RS232")
					{
						Interval=1;
						StayTime_EraseFlash=60;
						Kernel.Set(COMPort + ",9600");
						Avg=(float)100/(9+Data.Length);
					}
					else
					{
						Interval=35;
						StayTime_EraseFlash=15000;
						Avg=(float)100/(8+Data.Length);
						Kernel.Set("USB_Feature,Upsilon,0000,FFFF,5,");
					}
					break;
				#endregion
				#region #AS2 #
				case "AS2":
					Action="Pass_LPM";
					if(Kernel.GetConnectType=="RS232")
					{
						Interval=1;
						StayTime_EraseFlash=60;
						Kernel.Set(COMPort + ",9600");
						Avg=(float)100/(9+Data.Length);
					}
					else
					{
						Interval=35;
						StayTime_EraseFlash=15000;
						Avg=(float)100/(8+Data.Length);
						Kernel.Set("USB_Feature,Upsilon,0000,FFFF,5,");
					}
					break;
				#endregion
				#region #MS6 #
				case "MS6":
					Action="Pass_LPM";
					if(Kernel.GetConnectType=="RS232")
					{
						Interval=1;
						StayTime_EraseFlash=30;
						Kernel.Set(COMPort + ",38400");
						Avg=(float)100/(11+Data.Length);
					}
					else
					{
						Interval=35;
						StayTime_EraseFlash=9000;
						Avg=(float)100/(5+Data.Length);
						Kernel.Set("USB_Feature,,0000,FFFF,7,");
					}
					break;
				#endregion
				#region #MS9 #
				case "MS9":
					Action="Pass_LPC";
					if(Kernel.GetConnectType=="RS232")
					{
						Interval=1;
						StayTime_EraseFlash=30;
						Kernel.Set(COMPort + ",38400");
						Avg=(float)100/(11+Data.Length);
					}
					else
					{
						Interval=35;
						StayTime_EraseFlash=9000;
						Avg=(float)100/(5+Data.Length);
						Kernel.Set("USB_Feature,,0000,FFFF,7,");
					}
					break;
				#endregion
				#region #JU01 #
				case "JU01":
					Action="Pass_LPM";
					if(Kernel.GetConnectType=="RS232")
					{
						Interval=1;
						StayTime_EraseFlash=30;
						Kernel.Set(COMPort + ",2400");
						Avg=(float)100/(5+Data.Length);
					}
					else
					{
						Interval=35;
						StayTime_EraseFlash=9000;
						Avg=(float)100/(5+Data.Length);
						Kernel.Set("USB_Feature,,0000,FFFF,7,");
					}
					break;
				#endregion
				#region #GRab#
				case "GRab":
					Action="Bootloader";
					if(Kernel.GetConnectType=="RS232")
					{
						Interval=1;
						StayTime_EraseFlash=30;
						Kernel.Set(COMPort + ",38400");
						Avg=(float)100/(7+Data.Length);
					}
					else
					{
						Interval=60;
						StayTime_EraseFlash=2000;
						Avg=(float)100/(4+Data.Length);
						Kernel.Set("USB_Feature,Upsilon,0000,FFFF,5,");
					}
					break;
				#endregion
				#region #GSab#
				case "GSab":
					Action="Bootloader";
					if(Kernel.GetConnectType=="RS232")
					{
						Interval=1;
						StayTime_EraseFlash=30;
						Kernel.Set(COMPort + ",2400");
						Avg=(float)100/(9+Data.Length);
					}
					else
					{
						Interval=35;
						StayTime_EraseFlash=2000;
						Avg=(float)100/(4+Data.Length);
						Kernel.Set("USB_Feature,Upsilon,0000,FFFF,5,");
					}
					break;
				#endregion
				#region #LD00#
				case "LD00":
					Action="Pass_LPM";
					if(Kernel.GetConnectType=="RS232")
					{
						Interval=1;
						StayTime_EraseFlash=30;
						Kernel.Set(COMPort + ",38400");
						Avg=(float)100/(12+Data.Length);
					}
					else
					{
						Interval=80;
						StayTime_EraseFlash=3000;
						Avg=(float)100/(6+Data.Length);
						Kernel.Set("USB_Feature,,0000,FFFF,7,");
					}
					break;
				#endregion
				#region #LD02#
				case "LD02":
					Action="Pass_LPM";
					if(Kernel.GetConnectType=="RS232")
					{
						Interval=1;
						StayTime_EraseFlash=30;
						Kernel.Set(COMPort + ",38400");
						Avg=(float)100/(12+Data.Length);
					}
					else
					{
						Interval=80;
						StayTime_EraseFlash=3000;
						Avg=(float)100/(9+Data.Length);
						Kernel.Set("USB_Feature,,0000,FFFF,7,");
					}
					break;
				#endregion
				#region #LD04#
				case "LD04":
					Action="Pass_LPM";
					if(Kernel.GetConnectType=="RS232")
					{
						Interval=1;
						StayTime_EraseFlash=30;
						Kernel.Set(COMPort + ",38400");
						Avg=(float)100/(12+Data.Length);
					}
					else
					{
						Interval=80;
						StayTime_EraseFlash=3000;
						Avg=(float)100/(6+Data.Length);
						Kernel.Set("USB_Feature,,0000,FFFF,7,");
					}
					break;
				#endregion
				#region #LD05#
				case "LD05":
					Action="Pass_LPM";
					if(Kernel.GetConnectType=="RS232")
					{
						Interval=1;
						StayTime_EraseFlash=30;
						Kernel.Set(COMPort + ",38400");
						Avg=(float)100/(12+Data.Length);
					}
					else
					{
						Interval=80;
						StayTime_EraseFlash=3000;
						Avg=(float)100/(6+Data.Length);
						Kernel.Set("USB_Feature,,0000,FFFF,7,");
					}
					break;
				#endregion
				#region #LD09#
				case "LD09":
					Action="Pass_LPM";
					if(Kernel.GetConnectType=="RS232")
					{
						Interval=1;
						StayTime_EraseFlash=30;
						Kernel.Set(COMPort + ",38400");
						Avg=(float)100/(12+Data.Length);
					}
					else
					{
						Interval=80;
						StayTime_EraseFlash=3000;
						Avg=(float)100/(6+Data.Length);
						Kernel.Set("USB_Feature,,A011,05DD,7,");
					}
					break;
				#endregion
				#region #LD1 #
				case "LD1":
					Action="Pass_LPM";
					if(Kernel.GetConnectType=="RS232")
					{
						Interval=1;
						StayTime_EraseFlash=30;
						Kernel.Set(COMPort + ",38400");
						Avg=(float)100/(12+Data.Length);
					}
					else
					{
						Interval=80;
						StayTime_EraseFlash=3000;
						Avg=(float)100/(6+Data.Length);
						Kernel.Set("USB_Feature,,0000,FFFF,7,");
					}
					break;
				#endregion
				#region #LD01#
				case "LD01":
					Action="Pass_LPM";
					if(Kernel.GetConnectType=="RS232")
					{
						JBUS(COMPort + ",9600");
						
						Interval=1;
						StayTime_EraseFlash=30;
						Kernel.Set(COMPort + ",38400");
						Avg=(float)100/(12+Data.Length);
					}
					else
					{
						JBUS("USB_Feature,,005C,04D8,5,");
						
						Interval=80;
						StayTime_EraseFlash=3000;
						Avg=(float)100/(6+Data.Length);
						Kernel.Set("USB_Feature,,005C,04D8,7,");
					}
					break;
				#endregion
				#region #LD0N#
				case "LD0N":
					Action="Pass_LPM";
					if(Kernel.GetConnectType=="RS232")
					{
						Interval=1;
						StayTime_EraseFlash=30;
						Kernel.Set(COMPort + ",38400");
						Avg=(float)100/(12+Data.Length);
					}
					else
					{
						Interval=80;
						StayTime_EraseFlash=3000;
						Avg=(float)100/(6+Data.Length);
						Kernel.Set("USB_Feature,,0000,FFFF,7,");
					}
					break;
				#endregion
			}
		}

		/// <summary>
		/// Turns the image text into records, skipping the first two lines. Each later line must
		/// start with ':' and is read as Intel HEX, storing 0x3A followed by the decoded hex pairs.
		/// Any parse or index error is caught and returns false.
		/// </summary>
		private bool DataTransformerByte(string InData)
		{
			try
			{
				int SetNextByteStart=0;
				string[] Buffer=InData.Split('\n');
				// Removes the empty last element left by a trailing newline.
				if(Buffer[Buffer.GetUpperBound(0)].Length==0)
				{
					Array.Resize(ref Buffer,Buffer.Length-1);
				}
				// With fewer than two lines the size is negative and the allocation throws, which
				// the catch turns into false.
				Data=new byte[Buffer.Length-2][];
				for(int j=2;j<Buffer.Length;j++)
				{
					SetNextByteStart=1;
					// Record length is the count field plus 6: the colon, count, two address
					// bytes, type and checksum. For ":01000000AA55", count 1 gives 7 bytes.
					Data[j-2]=new byte[(Convert.ToByte(Buffer[j].Substring(1,2),16))+6];
					if(Buffer[j].Substring(0,1)==":")
					{
						Data[j-2][0]=0x3A;
					}
					else
					{
						return false;
					}

					// Stops one character short of the end, so a trailing '\r' is ignored. A line
					// with more pairs than its count allows overruns the array and fails.
					for(int k=1;k<Buffer[j].Length-1;k=k+2)
					{
						Data[j-2][SetNextByteStart]=Convert.ToByte(Buffer[j].Substring(k,2),16);
						SetNextByteStart++;
					}
				}
				return true;

			} 
			catch
			{
				return false;
			}
		}

		public bool GetComplete
		{
			get
			{ 
				return Complete;
			}
		}

		public bool GetFail
		{
			get
			{ 
				return Fail;
			}
		}

		public bool GetStop
		{
			get
			{ 
				return Stop;
			}
		}

		public bool GetConnection
		{
			get
			{ 
				return Connection;
			}
		}

		public bool GetFirstBurnCommunicationMCU
		{
			get
			{ 
				return FirstBurnCommunicationMCU;
			}
		}

		public string GetProgressText
		{
			get
			{ 
				return ProgressText;
			}
		}

		public int GetProgressValue
		{
			get
			{ 
				// Recomputed on every read, so it tracks Step live.
				CalProgressValue();
				return ProgressValue;
			}
		}

		/// <summary>
		/// Opens Device, sends a fixed 8-byte query and reads a four-character identity from the
		/// reply. A reply that conflicts with FileType or the link type fails the run and records
		/// the reason in ATSMsg.
		/// </summary>
		public void JBUS(string Device)
		{
			Kernel.Set(Device);
			if(Kernel.GetConnectType=="RS232")
				Interval=1;
			else
				Interval=35;

			byte[] RecByte=null;
			string Mode="";
			SendByte=new byte[8];
			SendByte[0]=Convert.ToByte(0xFF);
			SendByte[1]=Convert.ToByte(0x03);
			SendByte[2]=Convert.ToByte(0xD1);
			SendByte[3]=Convert.ToByte(0xA0);
			SendByte[4]=Convert.ToByte(0x00);
			SendByte[5]=Convert.ToByte(0x08);
			SendByte[6]=Convert.ToByte(0x68);
			SendByte[7]=Convert.ToByte(0xCC);

			Kernel.SetSendByte=SendByte;
			// Only these two link types send the query. For any other type the reply values are
			// whatever Kernel still holds.
			if(Kernel.GetConnectType=="RS232")
				Kernel.Start(21,30,Interval,0,4,false,false);
			if(Kernel.GetConnectType=="USB_Feature")
				Kernel.Start(261,120,Interval,0,1,false,false);

			Connection=Kernel.GetIsReceiveByte;

			if(Kernel.GetErrorCount!=3)
			{
				Mode="";
				RecByte=Kernel.GetReceByte;
				if(Connection)
				{
					try
					{
						// Takes the bytes at even offsets 4, 6, 8 and 10. For example, a reply
						// with 'A','T','S','5' there gives Mode "ATS5". Shorter replies give a
						// shorter Mode.
						for(int i=4;i<RecByte.Length;i=i+2)
						{
							if(i<=10)
								Mode=Mode+Convert.ToChar(RecByte[i]);
						}

						if(Mode.Equals("ATS0") || Mode.Equals("ATS4"))
						{
							if(Kernel.GetConnectType.StartsWith("USB"))
							{
								ATSMsg="This Communication MCU Not Support USB!";
								Fail=true;
								ATSFail=true;
								Stop=true;
								return;
							}

						}
						// An ATS5 device accepts only non-ATS0/ATS4 files, and an ATS5 file needs
						// an ATS5 device. This branch falls through rather than returning, with
						// the same effect.
						if(Mode.Equals("ATS5"))
						{
							if(FileType.Equals("ATS0") || FileType.Equals("ATS4"))
							{
								ATSMsg="File Not Match!";
								Fail=true;
								ATSFail=true;
								Stop=true;
							}
						}
						else
						{
							if(FileType.Equals("ATS5"))
							{
								ATSMsg="File Not Match!";
								Fail=true;
								ATSFail=true;
								Stop=true;
								return;
							}
						}
					}
					catch(Exception ee)
					{ 
						// Any error while reading the reply is reported as a general fault.
						ee.ToString();
						ATSMsg="ATS Fault!!";
						Fail=true;
						ATSFail=true;
						Stop=true;
						return;
					}
				}
			}
		}

		public bool GetATSStatus
		{
			get
			{ 
				return ATSFail;
			}
		}

		public string GetATSMsg
		{
			get
			{ 
				return ATSMsg;
			}
		}
	}

	/// <summary>
	/// Finds the bootloader by sending a probe once per pass. Over RS232 it tries each baud rate in
	/// turn, then continues at 9600 whether or not a rate answered.
	/// </summary>
	internal class Burn_AS00_MSA0_MSA1:Burn
	{
		/// <summary>
		/// Tried in this order, one rate per Start pass.
		/// </summary>
		string[] BaudRate={"2400","4800","9600","38400"};
		int BaudRateIndex=0;
		bool InBootloader=false;

		public override void EnterBootloaderThread()
		{	
			byte[] RecByte=null;
			byte[] Buffer=null;
			switch(Action)
			{
				case "Bootloader":
					if(Kernel.GetConnectType=="RS232")
						Kernel.ReSetBaudRate(BaudRate[BaudRateIndex]);

					// The probe is the characters 'L', 'e' and a carriage return.
					SendByte=new byte[]{Convert.ToByte('L'),Convert.ToByte('e'),Convert.ToByte(13)};
					Kernel.SetSendByte=SendByte;
					if(Kernel.GetConnectType=="RS232")
						Kernel.Start(4,30,Interval,0,4,false,false);
					if(Kernel.GetConnectType=="USB_Feature")
						Kernel.Start(4,120,Interval,0,1,false,false);

					Connection=Kernel.GetIsReceiveByte;
					if(Kernel.GetErrorCount!=3)
					{
						Buffer=Kernel.GetReceByte;
						// The expected reply is byte 33 followed by the three probe bytes. Any
						// differing byte at the same length fails the burn.
						RecByte=new byte[]{33,76,101,13};
						// A reply of another length is ignored, so the next pass tries the next
						// baud rate.
						if(RecByte.Length==Buffer.Length)
						{
							for(int j=0;j<RecByte.Length;j++)
							{
								if(RecByte[j]!=Buffer[j])
								{
									Fail=true;
									Stop=true;
									break;
								}
							}
							if(!Fail)
							{
								InBootloader=true;
								return;
							}
						}
					}
					else
					{
						// Timing out after a reply has been seen is fatal. Timing out with no
						// reply yet just moves to the next rate.
						if(Connection)
						{
							Fail=true;
							Stop=true;
						}
					}
		
					break;
			}
		}

		public override void NextAction_EnterBootloader()
		{
			switch(Action)
			{
				case "Bootloader":
					if(Kernel.GetConnectType=="RS232")
					{
						if(!InBootloader)
						{
							BaudRateIndex++;
							// Once all four rates have been tried without a match, the burn
							// continues at 9600 anyway.
							if(BaudRateIndex==BaudRate.Length)
							{
								Action="Bootloader version";
								Kernel.ReSetBaudRate("9600");
								Thread.Sleep(15000);
								EnterBootloader=false;
							}
						}
						else
						{
							Action="Bootloader version";
							Kernel.ReSetBaudRate("9600");
							// Adds the attempts that were skipped, so Step counts as if all four
							// rates ran. A match at index 1 adds 3 minus 1, which is 2.
							Step=Step+BaudRate.GetUpperBound(0)-BaudRateIndex;
							Thread.Sleep(15000);
							EnterBootloader=false;
						}
					}
					// Over USB_Feature there is no rate scan, and InBootloader is not checked. The
					// link is reopened as USB_InOut, with pauses before and after.
					if(Kernel.GetConnectType=="USB_Feature")
					{
						Action="Bootloader version";
						Thread.Sleep(1400);
						Kernel.Set("USB_InOut,,0000,FFFF,0,64");
						Thread.Sleep(15000);
						EnterBootloader=false;
					}
					break;
			}
		}

		/// <summary>
		/// A failed version query here ends the burn as failed instead of going back into the entry
		/// phase.
		/// </summary>
		public override void ReBootloaderThread()
		{
			Fail=true;
			Stop=true;
		}

		/// <summary>
		/// The base Init(string, ...) does not reset these fields, so both must be called before
		/// reusing an instance.
		/// </summary>
		public void Init()
		{
			BaudRateIndex=0;
			InBootloader=false;
		}
	}
}
