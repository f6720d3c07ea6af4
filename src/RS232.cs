/*
 * Implements Device over a serial port: SetDevice sets port and baud rate, SendByte drops pending
 * input and writes, and ReceiveByte polls until Len bytes are waiting or WaitTime has passed. The
 * DataReceived handler shares Start with ReceiveByte, restarting the timeout whenever data
 * arrives, and sets IsReceiveByte. Send and receive errors are answered by reopening the port.
 */
using System;
using System.IO.Ports;
using System.Threading;

namespace Burn
{
    internal class RS232:Device
    {
        private System.IO.Ports.SerialPort SerialPort;
        private System.DateTime Start = System.DateTime.Now;
        public RS232()
        {           
            SerialPort = new System.IO.Ports.SerialPort();
            SerialPort.DataReceived += new SerialDataReceivedEventHandler(SerialPort_DataReceived);
            SerialPort.DtrEnable = true;
        }
        public RS232(string InData)
        {
            SerialPort = new System.IO.Ports.SerialPort();
            SerialPort.DataReceived += new SerialDataReceivedEventHandler(SerialPort_DataReceived);
            SerialPort.DtrEnable = true;
            SetDevice(InData);
        }
        /// <summary>
        /// Accepts "baud" or "port,baud", e.g. "COM3,115200"; with more than two parts only the
        /// framing is set, always 8 data bits, no parity, one stop bit. The port is closed first
        /// because SerialPort refuses a PortName change while open, and a non-numeric baud rate
        /// throws to the caller.
        /// </summary>
        public override void  SetDevice(string InData)
        {
            string[] tmp = InData.Split(',');
            this.DisConnect();
            if (tmp.Length == 1)
            {
                SerialPort.BaudRate = Convert.ToInt32(tmp[0]);
            }
            if (tmp.Length == 2)
            {
                SerialPort.PortName = tmp[0];
                SerialPort.BaudRate = Convert.ToInt32(tmp[1]);
            }                                                                                 
           
            SerialPort.Parity = Parity.None;
			SerialPort.DataBits = 8;
            SerialPort.StopBits = StopBits.One;
        }      
        /// <summary>
        /// Closes before opening, so calling it on an open port restarts the connection; any
        /// failure, such as a missing port, returns false with ConState cleared.
        /// </summary>
        public override bool Connect()
        {           
            try
            {
                DisConnect();
                SerialPort.Open();
            
                GC.SuppressFinalize(SerialPort.BaseStream);

                ConState = SerialPort.IsOpen;

                return ConState;

            }
            catch
            {
                ConState = false;
                return false;
            }
        }
        public override bool DisConnect()
        {
            try
            {
                SerialPort.Close();
              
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
        /// Pending input is discarded first so the next ReceiveByte counts only bytes that arrive
        /// after this write. On failure the port is reopened, but InData is not sent again.
        /// </summary>
        public override void SendByte(byte[] InData)
        {           
            try
            {
                SerialPort.DiscardInBuffer();

                IsReceiveByte = false;
                
                SerialPort.Write(InData, 0, InData.Length);
            }
            catch
            {
             
                Connect();
            }

        }                 
        /// <summary>
        /// Returns Len or 0. With WaitTime 500 and IntervalTime 10 there are about 50 checks, more
        /// while data keeps arriving. Len 0 returns at once, and a Stop already set by End returns
        /// 0 at once, since nothing here clears it.
        /// </summary>
        public override  int ReceiveByte(ref byte[] InData)
        {
            try
            {
                Start = System.DateTime.Now;

                while (!Stop && (System.DateTime.Now - Start).TotalMilliseconds <= WaitTime)
                {
                    // Takes the first Len bytes once at least Len are waiting; any more stay
                    // until the next send discards them.
                    if (SerialPort.BytesToRead >= Len)
                    {
                        Array.Resize(ref InData, Len);
                        Array.Clear(InData, 0 ,InData.Length);
                        SerialPort.Read(InData, 0, Len);                        
                        
                        return Len;
                    }
                    Thread.Sleep(IntervalTime);                                
                }               
                return 0;
            }
            catch
            {           
                // Any read error reopens the port and reports no data.
                Connect();

                return 0;
            }
        }
     
        /// <summary>
        /// SerialPort raises this on a thread other than the caller's; moving Start forward lets a
        /// reply that arrives in pieces keep ReceiveByte waiting.
        /// </summary>
        private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            Start = System.DateTime.Now;

            IsReceiveByte = true;            
        }
        public override void End()
        {
            Stop = true;         
            DisConnect();
        }

        public override string GetConnectType
        {
            get { return "RS232"; }
        }
    }
}
