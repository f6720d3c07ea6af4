/*
 * Finds a HID device with the Windows setup, HID and file APIs and exchanges data with it in one
 * of two modes named in a comma-separated setting string: feature reports or interrupt-style reads
 * and writes. SetDevice parses the setting and drops any open connection. Connect calls
 * GetUSBDevice, which opens a synchronous and an overlapped handle to the first matching
 * interface, and then sizes the feature buffers from that device's capabilities. SendByte and
 * ReceiveByte choose a helper by USBMode. The receive helpers wait up to WaitTime, keep only
 * replies that match fixed byte patterns, and set IsReceiveByte when the raw report holds any
 * nonzero byte after the ID. An exception inside a send or receive helper leads to a reconnect
 * attempt.
 */
using System;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Threading;
namespace Burn
{
    /// <summary>
    /// Device subclass whose fields are filled by SetDevice, Connect and GetUSBDevice and read by
    /// the send and receive helpers.
    /// </summary>
    class USB : Device
    {
        /// <summary>
        /// Parsed from hexadecimal in SetDevice and compared with HIDD_ATTRIBUTES in GetUSBDevice.
        /// </summary>
        Int16 ProductID;
        Int16 VendorID;        
        /// <summary>
        /// Report ID written into byte 0 of every outgoing buffer and of the read buffers before
        /// each read.
        /// </summary>
        byte ID;
        /// <summary>
        /// Payload bytes per report in USB_InOut mode; those buffers are MaxLen + 1 long so byte 0
        /// can hold the ID.
        /// </summary>
        int MaxLen;
        /// <summary>
        /// Filled by HidP_GetCaps for the matched device; FeatureReportByteLength sizes both
        /// feature buffers and is the length passed to HidD_SetFeature and HidD_GetFeature.
        /// </summary>
        HidApiDeclarations.HIDP_CAPS Capabilities = new HidApiDeclarations.HIDP_CAPS();
        /// <summary>
        /// Opened without the overlapped flag and used for feature calls, writes and the attribute
        /// query; 0 after DisConnect.
        /// </summary>
        int Syn_DeviceHandle;
        /// <summary>
        /// Opened with FILE_FLAG_OVERLAPPED and used only by the timed read in ReceiveByte_InOut.
        /// </summary>
        int Asyn_DeviceHandle;

        /// <summary>
        /// Allocated only in Connect, so a feature send or receive before a successful connect
        /// throws, and the helper's catch then calls Connect.
        /// </summary>
        byte[] OutFeatureReportBuffer;
        byte[] InFeatureReportBuffer;
        public USB()
        {

        }
        public USB(string InData)
        {
            SetDevice(InData);
        }
        /// <summary>
        /// Expects "mode,type,productHex,vendorHex,id,maxLen". For example,
        /// "USB_InOut,,1234,0ABC,0,64" gives mode USB_InOut, an empty type, ProductID 0x1234,
        /// VendorID 0x0ABC, ID 0 and MaxLen 64. An empty sixth field gives MaxLen 0. With fewer
        /// fields, the index error is swallowed and the fields set before it keep their new values.
        /// </summary>
        public override void SetDevice(string InData)
        {
            try
            {
                string[] data = InData.Split(new char[] { ',' });
                // Runs before parsing, so the old connection is closed even when the new setting
                // fails to parse.
                DisConnect();
                USBMode = data[0];
                USBType = data[1];
                ProductID = Convert.ToInt16(data[2], 16);
                VendorID = Convert.ToInt16(data[3], 16);
                ID = Convert.ToByte(data[4]);
                if (data[5] != "")
                {
                    MaxLen = Convert.ToInt16(data[5]);
                }
                else
                {
                    MaxLen = 0;
                }
            }
            catch { }
        }
        /// <summary>
        /// Always closes the old handles first. On success, the buffers are reallocated for the
        /// newly matched device's feature length, and ConState mirrors the result.
        /// </summary>
        public override bool Connect()
        {
            try
            {
                DisConnect();
                if (GetUSBDevice())
                {
                    OutFeatureReportBuffer = new byte[Capabilities.FeatureReportByteLength];
                    InFeatureReportBuffer = new byte[Capabilities.FeatureReportByteLength];
                    ConState = true;                    
                    return ConState;
                }
                else
                {
                    ConState = false;
                    return false;
                }
            }
            catch
            {
                ConState = false;
                return false;
            }
        }
        /// <summary>
        /// The handles are reset to 0 so that a repeated call does not close the same handle values
        /// again.
        /// </summary>
        public override bool DisConnect()
        {
            try
            {                
                FileIOApiDeclarations.CloseHandle(Syn_DeviceHandle);
                FileIOApiDeclarations.CloseHandle(Asyn_DeviceHandle);
                Syn_DeviceHandle = 0;
                Asyn_DeviceHandle = 0;
                ConState = false;
                IsReceiveByte = false;
                return true;
            }
            catch
            {
                ConState = false;
                IsReceiveByte = false;
                return false;
            }
        }
        /// <summary>
        /// The mode strings must match exactly; any other mode sends nothing.
        /// </summary>
        public override void SendByte(byte[] InData)
        {
            if (USBMode == "USB_Feature")
            {
                SendByte_Feature(InData);
            }
            if (USBMode == "USB_InOut")
            {
                SendByte_InOut(InData);
            }
        }
        /// <summary>
        /// Sends one whole feature report of FeatureReportByteLength bytes, with zeros after the
        /// payload. With an 8-byte report and payload {AA,BB}, the plain type sends
        /// {ID,AA,BB,0,0,0,0,0} and Upsilon sends {ID,0,2,AA,BB,0,0,0}. A payload too long for the
        /// report makes Array.Copy throw, which leads to a reconnect. A USBType other than "" or
        /// "Upsilon" sends nothing.
        /// </summary>
        void SendByte_Feature(byte[] InData)
        {
            try
            {
                Array.Clear(OutFeatureReportBuffer, 0, OutFeatureReportBuffer.Length);
                OutFeatureReportBuffer[0] = ID;
                // Cleared before sending so that it reflects only data read after this send.
                IsReceiveByte = false;
                if (USBType == "")
                {                    
                    Array.Copy(InData, 0, OutFeatureReportBuffer, 1, InData.Length);              
                    HidApiDeclarations.HidD_SetFeature(Syn_DeviceHandle, ref OutFeatureReportBuffer[0], Capabilities.FeatureReportByteLength);
                }
                if (USBType == "Upsilon")
                {
                    OutFeatureReportBuffer[1] = 0x00;
                    OutFeatureReportBuffer[2] = (byte)InData.Length;
                    Array.Copy(InData, 0, OutFeatureReportBuffer, 3, InData.Length);
                    HidApiDeclarations.HidD_SetFeature(Syn_DeviceHandle, ref OutFeatureReportBuffer[0], Capabilities.FeatureReportByteLength);
                }

            }
            catch
            {
                Connect();
            }
        }
        /// <summary>
        /// Splits the data into MaxLen-byte chunks and writes each as an ID byte plus MaxLen bytes,
        /// padded with 0xFF. With MaxLen 4 and 6 data bytes, there are two writes:
        /// {ID,d0,d1,d2,d3}, then {ID,d4,d5,FF,FF}. Empty data writes nothing.
        /// </summary>
        void SendByte_InOut(byte[] InData)
        {
            byte[] Buffer = new byte[MaxLen+1];
            try
            {
                IsReceiveByte = false;


                int t = 0;
                while (t < InData.Length)
                {
                    // The whole buffer is refilled with 0xFF on every pass so the last, shorter
                    // chunk is not padded with bytes left over from the previous chunk.
                    for (int i = 0; i < Buffer.Length; i++)
                    {
                        Buffer[i] = 0xFF;
                    }
                    Buffer[0] = ID;
                    // True for the last chunk, which may be shorter than MaxLen.
                    if (t + MaxLen >= InData.Length)
                    {
                        for (int i = t; i < InData.Length; i++)
                        {
                            Buffer[i - t + 1] = InData[i];
                        }
                    }
                    else
                    {
                        for (int i = t; i < t + MaxLen; i++)
                        {
                            Buffer[i - t + 1] = InData[i];
                        }
                    }
                    int length = 0;
                    // Always writes MaxLen + 1 bytes on the synchronous handle; the count of bytes
                    // written is not checked.
                    FileIOApiDeclarations.WriteFile(Syn_DeviceHandle, ref Buffer[0], MaxLen + 1, ref length, 0);                    
                    t += MaxLen;
                }
            }
            catch
            {
                Connect();
            }
        }
        /// <summary>
        /// Returns 0 and leaves InData as it was when USBMode is neither known mode.
        /// </summary>
        public override int ReceiveByte(ref byte[] InData)
        {
            int length = 0;
            if (USBMode == "USB_Feature")
            {
                length = ReceiveByte_Feature(ref InData);
            }
            if (USBMode == "USB_InOut")
            {
                length = ReceiveByte_InOut(ref InData);
            }
            return length;
        }
        /// <summary>
        /// Polls HidD_GetFeature every IntervalTime ms until a reply matches a known pattern, Stop
        /// is set, or more than WaitTime ms have passed. InData stays empty unless a pattern
        /// matched, and the return value is its length.
        /// </summary>
        int ReceiveByte_Feature(ref byte[] InData)
        {
            bool status;
            DateTime BeginTime;
            try
            {
                status = false;
                Array.Resize(ref InData, 0);
                Array.Clear(InFeatureReportBuffer, 0, InFeatureReportBuffer.Length);
                // The first byte of a feature report is the report ID; it has to be set before
                // each HidD_GetFeature call. The Upsilon reply overwrites it, so that branch sets
                // it again before each read.
                InFeatureReportBuffer[0] = ID;
                BeginTime = DateTime.Now;
                while (!Stop & (DateTime.Now.Subtract(BeginTime).TotalMilliseconds <= WaitTime))
                {
                    if (USBType == "")
                    {
                        status = HidApiDeclarations.HidD_GetFeature(Syn_DeviceHandle, ref InFeatureReportBuffer[0], Capabilities.FeatureReportByteLength);
                    }
                    if (USBType == "Upsilon")
                    {
                        InFeatureReportBuffer[0] = ID;
                        status = HidApiDeclarations.HidD_GetFeature(Syn_DeviceHandle, ref InFeatureReportBuffer[0], Capabilities.FeatureReportByteLength);
                    }

                    if (status == true)

                    {
                        // For the plain type, patterns are checked from offset 1, after the report
                        // ID, and the copies skip byte 0.
                        if (USBType == "")
                        {
                            if (InFeatureReportBuffer[1] == 0x21 && InFeatureReportBuffer[2] == 0x4C && InFeatureReportBuffer[3] == 0x65 && InFeatureReportBuffer[4] == 0x0D)
                            {
                                Array.Resize(ref InData, 4);
                                Array.Copy(InFeatureReportBuffer, 1, InData, 0, 4);
                                break;
                            }
                            else if (InFeatureReportBuffer[1] == 0x21 && InFeatureReportBuffer[2] == 0x4C && InFeatureReportBuffer[3] == 0x50 && InFeatureReportBuffer[4] == 0x4D && InFeatureReportBuffer[5] == 0x0D)
                            {
                                Array.Resize(ref InData, 5);
                                Array.Copy(InFeatureReportBuffer, 1, InData, 0, 5);
                                break;
                            }
                            else if (InFeatureReportBuffer[1] == 0x21 && InFeatureReportBuffer[2] == 0x4C && InFeatureReportBuffer[3] == 0x50 && InFeatureReportBuffer[4] == 0x4C && InFeatureReportBuffer[5] == 0x0D)
                            {
                                Array.Resize(ref InData, 5);
                                Array.Copy(InFeatureReportBuffer, 1, InData, 0, 5);
                                break;
                            }
                            else if (InFeatureReportBuffer[1] == 0x3A)
                            {
                                // The length comes from the reply itself: with byte 2 = 5, 9 bytes
                                // are copied starting at index 1.
                                Array.Resize(ref InData, InFeatureReportBuffer[2] + 4);
                                Array.Copy(InFeatureReportBuffer, 1, InData, 0, InFeatureReportBuffer[2] + 4);
                                break;
                            }
                            else if (InFeatureReportBuffer[5] == 0x41)
                            {
                                // A fixed 261 bytes are copied, so this case needs a feature
                                // report of at least 262 bytes; a shorter report makes Array.Copy
                                // throw and leads to a reconnect.
                                Array.Resize(ref InData, 261);
                                Array.Copy(InFeatureReportBuffer, 1, InData, 0, 261);
                                break;
                            }
                            else if (InFeatureReportBuffer[1] == 0x23)
                            {
                                Array.Resize(ref InData, 39);
                                Array.Copy(InFeatureReportBuffer, 1, InData, 0, 39);
                                break;
                            }
                            else if (InFeatureReportBuffer[2] == 0x03)
                            {
                                Array.Resize(ref InData, 37);
                                Array.Copy(InFeatureReportBuffer, 1, InData, 0, 37);
                                break;
                            }
                        }
                        // For Upsilon, patterns are checked from offset 0 and the copies include
                        // byte 0.
                        if (USBType == "Upsilon")
                        {
                            if (InFeatureReportBuffer.Length > 3)
                                Console.WriteLine(InFeatureReportBuffer.Length);
                            if (InFeatureReportBuffer[0] == 0x21 && InFeatureReportBuffer[1] == 0x4C && InFeatureReportBuffer[2] == 0x65 && InFeatureReportBuffer[3] == 0x0D)
                            {
                                Array.Resize(ref InData, 4);
                                Array.Copy(InFeatureReportBuffer, 0, InData, 0, 4);
                                break;
                            }
                            else if (InFeatureReportBuffer[0] == 0x21 && InFeatureReportBuffer[1] == 0x4C && InFeatureReportBuffer[2] == 0x50 && InFeatureReportBuffer[3] == 0x4D && InFeatureReportBuffer[4] == 0x0D)
                            {
                                Array.Resize(ref InData, 5);
                                Array.Copy(InFeatureReportBuffer, 0, InData, 0, 5);
                                break;
                            }
                            else if (InFeatureReportBuffer[0] == 0x21 && InFeatureReportBuffer[1] == 0x4C && InFeatureReportBuffer[2] == 0x50 && InFeatureReportBuffer[3] == 0x4C && InFeatureReportBuffer[4] == 0x0D)
                            {
                                Array.Resize(ref InData, 5);
                                Array.Copy(InFeatureReportBuffer, 0, InData, 0, 5);
                                break;
                            }
                            else if (InFeatureReportBuffer[0] == 0x3A)
                            {
                                // With byte 1 = 5, 9 bytes are copied starting at index 0.
                                Array.Resize(ref InData, InFeatureReportBuffer[1] + 4);
                                Array.Copy(InFeatureReportBuffer, 0, InData, 0, InFeatureReportBuffer[1] + 4);
                                break;
                            }
                            else if (InFeatureReportBuffer[5] == 0x41)
                            {
                                // Copies every byte after byte 0, so the result length follows the
                                // device's feature report length.
                                Array.Resize(ref InData, InFeatureReportBuffer.Length - 1);
                                Array.Copy(InFeatureReportBuffer, 1, InData, 0, InFeatureReportBuffer.Length - 1);
                                break;
                            }
                            else if (InFeatureReportBuffer[0] == 0x23)
                            {
                                Array.Resize(ref InData, 39);
                                Array.Copy(InFeatureReportBuffer, 0, InData, 0, 39);
                                break;
                            }
                            else if (InFeatureReportBuffer[1] == 0x03)
                            {
                                Array.Resize(ref InData, 37);
                                Array.Copy(InFeatureReportBuffer, 0, InData, 0, 37);
                                break;
                            }
                        }
                    }
                    // Runs only after a failed or unmatched read; a matched read leaves through
                    // break before sleeping.
                    System.Threading.Thread.Sleep(IntervalTime);
                }
                
                // Uses the last buffer read, even when no pattern matched. IsReceiveByte can
                // therefore be true while InData is empty: it means the device returned some
                // nonzero data.
                for (int i=1;i<InFeatureReportBuffer.Length;i++)
                {
                    if (InFeatureReportBuffer[i] !=0x00)
                    {
                        IsReceiveByte = true;
                        break;
                    }
                }
                return InData.Length;
            }
            catch
            {
                // InData was already emptied at the start, so a failure returns 0 with an empty
                // array.
                Connect();
                return 0;
            }
        }
        /// <summary>
        /// Performs one overlapped read with a timeout of WaitTime ms and then applies a smaller
        /// set of the feature-mode patterns to the result.
        /// </summary>
        int ReceiveByte_InOut(ref byte[] InData)
        {           
            byte[] Buffer = new byte[MaxLen+1];
            Array.Resize(ref InData, 0);
            try
            {
                FileIOApiDeclarations.SECURITY_ATTRIBUTES Security = new FileIOApiDeclarations.SECURITY_ATTRIBUTES();                
                // The event is auto-reset and starts signalled. ReadFile resets it when the
                // overlapped read begins, so the wait below ends only when the read completes.
                int DeviceEventObject = FileIOApiDeclarations.CreateEvent(ref Security, false, true, "");
                FileIOApiDeclarations.OVERLAPPED Overlapped = new FileIOApiDeclarations.OVERLAPPED();
                Overlapped.hEvent = DeviceEventObject;
                Overlapped.Offset = 0;
                Overlapped.OffsetHigh = 0;
                // Overwritten by the report ID that the read returns.
                Buffer[0] = ID;
                int length = 0;
                FileIOApiDeclarations.ReadFile(Asyn_DeviceHandle, ref Buffer[0], MaxLen + 1, ref length, ref Overlapped);
                // WAIT_OBJECT_0 means the read finished within WaitTime ms.
                int ans = FileIOApiDeclarations.WaitForSingleObject(DeviceEventObject, WaitTime);
                if (ans != FileIOApiDeclarations.WAIT_OBJECT_0)
                {
                    // A read that is still pending is cancelled, and waited for (up to WaitTime)
                    // until it ends, so it does not write into Buffer or Overlapped later.
                    FileIOApiDeclarations.CancelIo(Asyn_DeviceHandle);
                    FileIOApiDeclarations.WaitForSingleObject(DeviceEventObject, WaitTime);
                }
                // A new event is created for each call and closed here, so events do not
                // accumulate.
                FileIOApiDeclarations.CloseHandle(DeviceEventObject);
                if (ans == FileIOApiDeclarations.WAIT_OBJECT_0)
                {
                    // Only four reply forms are accepted here. Any other reply leaves InData empty
                    // and returns 0, although IsReceiveByte may still be set below.
                    if (Buffer[1] == 0x21 && Buffer[2] == 0x4C && Buffer[3] == 0x65 && Buffer[4] == 0x0D)
                    {
                        Array.Resize(ref InData, 4);
                        Array.Copy(Buffer, 1, InData, 0, 4);
                    }
                    else if (Buffer[1] == 0x21 && Buffer[2] == 0x4C && Buffer[3] == 0x50 && Buffer[4] == 0x4D && Buffer[5] == 0x0D)
                    {
                        Array.Resize(ref InData, 5);
                        Array.Copy(Buffer, 1, InData, 0, 5);
                    }
                    else if (Buffer[1] == 0x21 && Buffer[2] == 0x4C && Buffer[3] == 0x50 && Buffer[4] == 0x4C && Buffer[5] == 0x0D)
                    {
                        Array.Resize(ref InData, 5);
                        Array.Copy(Buffer, 1, InData, 0, 5);
                    }
                    else if (Buffer[1] == 0x3A)
                    {
                        Array.Resize(ref InData, Buffer[2] + 4);
                        Array.Copy(Buffer, 1, InData, 0, Buffer[2] + 4);
                    }
                    for (int i=1;i<Buffer.Length;i++)
                    {
                        if (Buffer[i] !=0x00)
                        {
                            IsReceiveByte = true;
                            break;
                        }
                    }
                    return InData.Length;
                }
                else
                {                 
                    // A timeout returns 0 and leaves IsReceiveByte as it was; SendByte clears it
                    // before each send.
                    return 0;
                }
               
             }
            catch
            {
                Connect();
                return 0;
            }
        }        
        /// <summary>
        /// Stop is set before the handles are closed, so a ReceiveByte_Feature loop still polling
        /// exits at its next check. Nothing in this class sets Stop back to false.
        /// </summary>
        public override void End()
        {
            Stop = true;
            DisConnect();
        }
        public override string GetConnectType
        {
            get
            {
                return USBMode;
            }
        }
        /// <summary>
        /// Works in two passes. The first collects the device paths of all present HID interfaces.
        /// The second opens them in order and accepts the first whose attributes match VendorID and
        /// ProductID or one of the fixed ID pairs below; for Upsilon, the feature report length
        /// must also be 47. On success, both handles stay open and Capabilities holds that device's
        /// values.
        /// </summary>
        bool GetUSBDevice()
        {
            Guid HidGuid = Guid.Empty;
            IntPtr DeviceInfoSet = IntPtr.Zero;
            DeviceManagementApiDeclarations.SP_DEVICE_INTERFACE_DATA DeviceInfoData = new DeviceManagementApiDeclarations.SP_DEVICE_INTERFACE_DATA();
            int Index = 0;
            int Status = 0;
            int RequiredSize = 0;
            IntPtr DetailDataBuffer;
            string[] DevicePath = new string[128];
            bool MyDeviceDetected = false;
            HidApiDeclarations.HidD_GetHidGuid(ref HidGuid);
            DeviceInfoSet = DeviceManagementApiDeclarations.SetupDiGetClassDevs(ref HidGuid, null, 0, DeviceManagementApiDeclarations.DIGCF_PRESENT + DeviceManagementApiDeclarations.DIGCF_DEVICEINTERFACE);
            for (; ; )
            {
                // cbSize has to be set before each SetupDiEnumDeviceInterfaces call; enumeration
                // ends when that call returns 0.
                DeviceInfoData.cbSize = Marshal.SizeOf(DeviceInfoData);
                Status = DeviceManagementApiDeclarations.SetupDiEnumDeviceInterfaces(DeviceInfoSet, 0, ref HidGuid, Index, ref DeviceInfoData);
                if (Status == 0)
                {
                    break;
                }
                // This first call, with no buffer, only reports RequiredSize, which is used to
                // allocate the real buffer.
                DeviceManagementApiDeclarations.SetupDiGetDeviceInterfaceDetail(DeviceInfoSet, ref DeviceInfoData, IntPtr.Zero, 0, ref RequiredSize, IntPtr.Zero);
                DetailDataBuffer = Marshal.AllocHGlobal(RequiredSize);
                // The detail structure's size field at offset 0 must be set before the second call
                // fills in the path.
                Marshal.WriteInt32(DetailDataBuffer, (4 + Marshal.SystemDefaultCharSize));
                DeviceManagementApiDeclarations.SetupDiGetDeviceInterfaceDetail(DeviceInfoSet, ref DeviceInfoData, DetailDataBuffer, RequiredSize, ref RequiredSize, IntPtr.Zero);
                // The device path string starts right after the 4-byte size field.
                IntPtr pDevicePathName = new IntPtr(DetailDataBuffer.ToInt64() + 4);
                DevicePath[Index] = Marshal.PtrToStringAuto(pDevicePathName);
                Marshal.FreeHGlobal(DetailDataBuffer);
                Index = Index + 1;
            }
            DeviceManagementApiDeclarations.SetupDiDestroyDeviceInfoList(DeviceInfoSet);
            HidApiDeclarations.HIDD_ATTRIBUTES Attributes = new HidApiDeclarations.HIDD_ATTRIBUTES();
            FileIOApiDeclarations.SECURITY_ATTRIBUTES Security;            
            // Second pass: the collected paths are tried in enumeration order.
            Index = 0;
            do
            {            
                Security = new FileIOApiDeclarations.SECURITY_ATTRIBUTES();
                Security.lpSecurityDescriptor = 0;
                Security.bInheritHandle = Convert.ToInt32(true);
                Security.nLength = Marshal.SizeOf(Security);
                Syn_DeviceHandle = FileIOApiDeclarations.CreateFile(DevicePath[Index], FileIOApiDeclarations.GENERIC_READ | FileIOApiDeclarations.GENERIC_WRITE, FileIOApiDeclarations.FILE_SHARE_READ | FileIOApiDeclarations.FILE_SHARE_WRITE, ref Security, FileIOApiDeclarations.OPEN_EXISTING, 0, 0);
                // A second handle to the same path, opened for overlapped I/O so that reads can
                // time out.
                Asyn_DeviceHandle = FileIOApiDeclarations.CreateFile(DevicePath[Index], FileIOApiDeclarations.GENERIC_READ | FileIOApiDeclarations.GENERIC_WRITE, FileIOApiDeclarations.FILE_SHARE_READ | FileIOApiDeclarations.FILE_SHARE_WRITE, ref Security, FileIOApiDeclarations.OPEN_EXISTING, FileIOApiDeclarations.FILE_FLAG_OVERLAPPED, 0);
                if (Syn_DeviceHandle != FileIOApiDeclarations.INVALID_HANDLE_VALUE)
                {
                    Attributes.Size = Marshal.SizeOf(Attributes);
                    Status = HidApiDeclarations.HidD_GetAttributes(Syn_DeviceHandle, ref Attributes);
                    if (Status != 0)
                    {
                        Boolean TargetDevice = false;
                        if ((Attributes.VendorID == VendorID) & (Attributes.ProductID == ProductID))
                        {
                            TargetDevice = true;
                        }
                        else if ((Attributes.VendorID ==0x1CB0)&(Attributes.ProductID == 0x0035))
                        {
                            string[] sp = DevicePath[Index].Split(new char[] { '&' });
                            string path = sp[2];
                            if (path.Split(new char[] { '#' })[0] == "col01")
                            {
                                TargetDevice = true;
                            }
                        }
                        else if ((Attributes.VendorID == 0x05DD) & (Attributes.ProductID == 0xa011))
                        {
                            TargetDevice = true;
                        }
                        else if ((Attributes.VendorID == 0x04D8) & (Attributes.ProductID == 0x005C))
                        {
                            TargetDevice = true;
                        }
                        if (TargetDevice)
                        {
                            IntPtr lpData = IntPtr.Zero;
                            // The preparsed data is needed only to read Capabilities and is freed
                            // immediately afterwards.
                            HidApiDeclarations.HidD_GetPreparsedData(Syn_DeviceHandle, ref lpData);
                            HidApiDeclarations.HidP_GetCaps(lpData, ref Capabilities);
                            HidApiDeclarations.HidD_FreePreparsedData(ref lpData);
                            if (USBType == "Upsilon")
                            {
                                if (Capabilities.FeatureReportByteLength == 47)
                                {
                                    MyDeviceDetected = true;

                                }
                               
                            }
                            else
                            {
                                MyDeviceDetected = true;
                            }
                        }
                    }
                }
                // A device that is not taken has both its handles closed before the next one.
                if (!MyDeviceDetected)
                    DisConnect();
                // The loop ends on a match or when the next path slot is null, meaning every
                // collected path has been tried.
                Index = Index + 1;
            }
            while (!(MyDeviceDetected | DevicePath[Index] == null));
            Console.WriteLine("_MyDeviceDetected = " + MyDeviceDetected);
            return MyDeviceDetected;
        }

    }

}
