/*
 * Drives send-and-receive exchanges with one Device through static state shared by every caller. A
 * Device and the bytes to send are assigned through SetDevice and SetSendByte, and Set or
 * ReSetBaudRate configures and connects it. Start then either sends once and sleeps, or alternates
 * send and receive steps through KernelThread until a reply is accepted or ErrorCount reaches
 * RetryTime. Init resets Stop_Flag, Action, ErrorCount and ReceByte before each exchange, and Stop
 * sets the flag and ends the device.
 */
using System;
using System.Threading;

namespace Burn   //Kernel:主程式與副程式的溝通橋梁，亦為各類連線物件的連線轉移站。
{
    class Kernel
    {
        /// <summary>
        /// Exit signal for the Start loop; set by an accepted receive, by reaching RetryTime, or by
        /// Stop.
        /// </summary>
        private static bool Stop_Flag = false;
        private static string Action = "Send";
        private static byte ErrorCount = 0;
        /// <summary>
        /// Failed receive steps allowed before giving up; compared with ErrorCount by equality
        /// after every receive step.
        /// </summary>
        public static int RetryTime = 3;
        private static byte[] ReceByte = new byte[0];      //存取讀取到的資料
        private static Device Device;
        private static byte[] SendByte;
        /// <summary>
        /// Sends SendByte once without reading any reply, then blocks the calling thread for Time
        /// milliseconds.
        /// </summary>
        public static void Start(int Time)    //主程式與副程式溝通橋梁
        {
            Init();             //初始化參數
            Device.SendByte(SendByte);    //發送字串
            Thread.Sleep(Time);   //等待執行緒
        }
        public static void Start(int ReceiveLen, int WaitTime, int Interval, int StayTime, int ReceiveCount, bool IsCheck, bool IsBootloaderVersion) //主程式與副程式溝通橋梁
        {

            Init();                                              //初始化參數
            Device.SetLen = ReceiveLen;                          //初始化接收長度
            Device.SetWaitTime = WaitTime;                       //初始化接收等待時間       
            Device.SetIntervalTime = Interval;                   //初始化收送間隔時間

            // Action is "Send" here, so each exchange opens with a send; the loop then toggles
            // Action before each further call, giving send, receive, send, receive until Stop_Flag
            // is set.
            KernelThread(ReceiveLen, ReceiveCount, IsCheck, IsBootloaderVersion);                 //執行發送命令
            while (Stop_Flag == false)
            {
                if (Action == "Send")
                {
                    if (Device.GetConnectType == "USB_Feature" || Device.GetConnectType == "USB_InOut")
                    {
                        // This sleep falls after a send and before the next receive, and only on
                        // USB connections. StayTime applies while ErrorCount is still 0; after any
                        // failure, or when StayTime is 0, Interval applies.
                        if (StayTime != 0 && ErrorCount == 0)
                        {
                            Thread.Sleep(StayTime);        //發送前停留時間
                        }
                        else
                        {
                            Thread.Sleep(Interval);        //發送前間隔時間
                        }
                    }

                    Action = "Receive";
                }
                else if (Action == "Receive")
                {
                    Action = "Send";
                }
                // Rechecked so that no further step runs once a receive has set the flag.
                if (Stop_Flag == false)
                {
                    KernelThread(ReceiveLen, ReceiveCount, IsCheck, IsBootloaderVersion);       //執行發送
                }
            }
            return;
        }
        private static void KernelThread(int ReceiveLen, int ReceiveCount, bool IsCheck, bool IsBootloaderVersion)
        {
            int ReceCount = 0;
            int RetVal = 0;
            switch (Action)
            {
                case "Send":
                    {
                        if (Form2.ModelName == "MSIII Series") {
                            Thread.Sleep(50); 
                        }
                        Device.SendByte(SendByte);      //發送命令
                        break;
                    }
                case "Receive":
                    {
                        // Reads up to ReceiveCount times and stops at the first non-zero result;
                        // if every read returns 0, or ReceiveCount is 0, RetVal stays 0 and the
                        // step counts as a failure.
                        while (ReceCount != ReceiveCount)
                        {
                            RetVal = Device.ReceiveByte(ref ReceByte);
                            if (RetVal != 0) break;
                            ReceCount++;
                        }
                        if (RetVal == 0) {
                            // A bootloader query over RS232 gets one more read with length 5,
                            // which stays set for later rounds; a 0 result counts an error, a
                            // non-zero one records neither error nor stop, so the loop sends
                            // again.
                            if (IsBootloaderVersion == true && Device.GetConnectType == "RS232") {
                                Device.SetLen = 5;
                                RetVal = Device.ReceiveByte(ref ReceByte);
                                if (RetVal == 0) {
                                    ErrorCount++;
                                }
                            } else {
                                ErrorCount++;
                            }
                        }
                        else if (IsCheck == true)       //判斷許續檢查時
                        {

                            if (CheckTool.DataCheck(ReceByte) == true)     //檢查正確
                            {
                                Stop_Flag = true;        //切斷            
                            }
                            else
                            {
                                ErrorCount++;          //不正確則Error加1
                            }
                        }
                        else                             //判斷不需宣告許續檢查時
                        {
                            Stop_Flag = true;            //切斷
                        }
                        // With RetryTime 3, three failed receives give ErrorCount 1, 2, 3 and the
                        // third one stops the loop.
                        if (ErrorCount == RetryTime)      //判斷是否已超過重送次數
                        {
                            Stop_Flag = true;            //停止發送
                        }
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
            return;
        }
        public static void Set(string DeviceInfo)      //設定使用的連線裝置。
        {
            Device.SetDevice(DeviceInfo);              //初始化裝置
            Device.Connect();               //連線
            return;
        }
        /// <summary>
        /// Same steps as Set: the string goes to SetDevice unchanged, then the device reconnects.
        /// </summary>
        public static void ReSetBaudRate(string InBaudRate)
        {
            Device.SetDevice(InBaudRate);              //初始化裝置
            Device.Connect();               //連線
            return;
        }
        /// <summary>
        /// Array.Clear zeroes ReceByte but keeps its length, so an old reply reads as zeros until a
        /// receive replaces it.
        /// </summary>
        private static void Init()          //參數初始化
        {
            Stop_Flag = false;
            Action = "Send";
            ErrorCount = 0;
            Array.Clear(ReceByte, 0, ReceByte.Length);
            return;
        }
        /// <summary>
        /// Setting Stop_Flag makes a running Start loop exit after its current step.
        /// </summary>
        public static void Stop()      //停止傳送
        {
            Stop_Flag = true;             //令執行緒自動停止
            Action = "Send";
            ErrorCount = 0;
            Array.Clear(ReceByte, 0, ReceByte.Length);
            Device.End();
            return;
        }
        /// <summary>
        /// Sends a fixed two-byte command and reads once with length 39; returns true only when the
        /// reply starts with byte 35, is not followed by bytes 76 and 101, and contains a byte 13.
        /// Any other reply, including an empty one, returns false.
        /// </summary>
        public static bool SendI(int WaitTime, int Interval) {
            Init();
            Device.SetLen = 39;                          //初始化接收長度
            Device.SetWaitTime = WaitTime;                       //初始化接收等待時間       
            Device.SetIntervalTime = Interval;   
            Device.SendByte(new byte[] {73,13});
            Device.ReceiveByte(ref ReceByte);
            if (ReceByte.Length > 0)
            {
                Console.WriteLine("ReceByte[0]=" + ReceByte[0]);
                Console.WriteLine(ReceByte);
            }
            if (ReceByte.Length > 0 && ReceByte[0] == 35) { 
                Console.WriteLine(ReceByte);
                if (ReceByte.Length > 2 && ReceByte[1] == 76 && ReceByte[2] == 101) {
                    return false;
                }
                foreach(byte b in ReceByte){
                    if(b == 13){
                        return true;
                    }
                }
                Console.WriteLine();
            }
            return false;
        }
        public static Device SetDevice                //設定使用裝置組別
        {
            set { Device = value; }
        }
        public static byte[] SetSendByte              //設定欲發送的byte
        {
            set { SendByte = value; }
        }
        public static byte[] GetReceByte              //讀取讀到的資料
        {
            get { return ReceByte; }
        }
        public static byte GetErrorCount
        {
            get { return ErrorCount; }
        }
        /// <summary>
        /// Reads straight from the Device, so SetDevice must have been assigned first.
        /// </summary>
        public static bool GetIsReceiveByte           //廣義上讀取判斷
        {
            get { return Device.GetIsReceiveByte; }
        }
        public static string GetConnectType
        {
            get { return Device.GetConnectType; }
        }
    }
}
