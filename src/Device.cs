/*
 * Defines the contract each transport implements: configure from a string, connect, send a buffer,
 * then receive into a ref buffer, with public flags for connection state, received data and a Stop
 * request that ends waiting. The Set properties write the same fields that are also public.
 */
namespace Burn
{
    /// <summary>
    /// Transport base class. Len is the byte count that ReceiveByte waits for. WaitTime and
    /// IntervalTime are in milliseconds.
    /// </summary>
    public abstract class Device
    {
        public string USBMode = "";
        public string USBType = "";
        
        public int Len = 0;
        public int WaitTime;
        public int IntervalTime;
        public bool Stop = false;
        public bool ConState = false;
        public bool IsReceiveByte = false;

        abstract public void SetDevice(string InData);
        abstract public bool Connect();
        abstract public bool DisConnect();
        abstract public void SendByte(byte[] InData);        
        /// <summary>
        /// RS232 returns the count placed in InData, either Len or 0.
        /// </summary>
        abstract public int ReceiveByte(ref byte[] InData);
        abstract public void End();
        abstract public string GetConnectType
        {
            get;
        }
        public int SetLen
        {
            set { Len = value; }
        }
        public int SetWaitTime
        {
            set { WaitTime = value; }
        }
        public int SetIntervalTime
        {
            set { IntervalTime = value; }
        }
        public bool GetIsConnect
        {
            get { return ConState; }
        }
        public bool GetIsReceiveByte
        {
            get { return IsReceiveByte; }
        }

    }
}
