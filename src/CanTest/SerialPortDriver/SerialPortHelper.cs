/*
 * Wraps one serial port. Opening it starts a background thread that moves incoming bytes, one per
 * pass, into an 8192-slot circular buffer, and callers read that buffer from the front. A static
 * mutex shared by every instance guards the buffer while the receive thread pushes and while it is
 * cleared. SerialInit has to run before SerialClose: otherwise the receive thread is null,
 * SerialClose throws inside its try after closing the port, and it returns false.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.Windows;
using CircularBuffer;

namespace CanTest.SerialPortDriver
{
    public class SerialPortHelper
    {
        /// <summary>
        /// Static, so every SerialPortHelper instance locks the same mutex.
        /// </summary>
        public static Mutex mutex = new Mutex();
        public SerialPort sPort = new SerialPort();
        public CircularBuffer<byte> DataBuffer = new CircularBuffer<byte>(8192);
        private Thread serialRecThread;

        public bool IsPortOpen { get; set; }
        public string PortName { get; set; }

        #region Methods
        /// <summary>
        /// Fixes 8 data bits, while stop bits and handshake keep the SerialPort defaults. Returns
        /// whether the port ended up open. On an exception the message is shown in a box and the
        /// result stays false if Open was not reached.
        /// </summary>
        public bool SerialInit(string portName, int baudRate, Parity parity)
        {
            bool result = false;
            try
            {
                sPort.PortName = portName;
                sPort.DataBits = 8;
                sPort.BaudRate = baudRate;
                sPort.Parity = parity;

                // Reopening closes the port and stops the earlier receive thread first, and drops
                // buffered bytes. Each successful call starts one receive thread.
                if (sPort.IsOpen)
                {
                    sPort.Close();
                }
                if (serialRecThread != null && serialRecThread.IsAlive)
                {
                    serialRecThread.Abort();
                }

                SerialClearRecBuffer();
                sPort.Open();
                result = sPort.IsOpen;
                PortName = portName;
                //接收线程的初始化
                serialRecThread = new Thread(new ThreadStart(serialRecProcess));
                serialRecThread.IsBackground = true;
                serialRecThread.Start();
            }
            catch(Exception ex)
            {

                MessageBox.Show(ex.Message.ToString());
            }
            return result;
        }
        public bool SerialClose()
        {
            bool result = false;
            try
            {
                sPort.Close();
                if (serialRecThread.IsAlive)
                {
                    serialRecThread.Abort();
                }
                SerialClearRecBuffer();
                result = true;
            }
            catch { }
            return result;
        }

        public void SerialClearRecBuffer()
        {
            try
            {

                // Taken under the same mutex as the receive loop, so no byte is pushed while the
                // buffer is being emptied.
                mutex.WaitOne();//接口上锁
                DataBuffer.Clear();
                mutex.ReleaseMutex();//接口解锁
            }
            catch { mutex.ReleaseMutex(); } //接口解锁
        }

        /// <summary>
        /// Never ends on its own; it stops only through Abort or at process exit, since it is a
        /// background thread. Each pass moves at most one byte and retakes the mutex for it. While
        /// the port is closed it loops without waiting.
        /// </summary>
        private void serialRecProcess()
        {
            while (true)
            {
                if (sPort.IsOpen)
                {
                    try
                    {
                        mutex.WaitOne(); //接口上锁
                        if (sPort.BytesToRead > 0)
                        {
                            DataBuffer.PushBack((byte)sPort.ReadByte());
                        }
                        mutex.ReleaseMutex();//接口解锁
                    }
                    catch { mutex.ReleaseMutex(); } //接口解锁
                }
            }
        }
        #endregion
    }
}
