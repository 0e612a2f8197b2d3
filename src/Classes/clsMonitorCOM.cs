/*
 * Polls a serial device and raises DataReceived with whatever text is waiting. The caller is
 * expected to call Watchdog repeatedly: each call reopens the port when it is not open and then
 * reads any buffered bytes. A failed read closes and disposes the port and sets m_serialPort to
 * null, and that null is how the next Watchdog call knows to build a new port. All methods share
 * m_serialPort, where null means no port.
 */
using System;
using System.IO.Ports;
using System.Text;
using System.Threading;
using Intermec.Printer.Communication;

namespace Valtatia.PCSPrinterInterface.Classes
{
    class clsMonitorCOM
    {
        #region Revised Function - May 21, 2016 - Register an event handler for DataReceived    

        /// <summary>
        /// Represents a method to handle a DataReceived event.
        /// </summary>
        /// <param name="strData">The data.</param>
        public delegate void DataReceivedEventHandler(string strData);

        /// <summary>
        /// Occurs when [data received].
        /// </summary>
        public event DataReceivedEventHandler DataReceived;

        #endregion

        #region Variables

        private Intermec.Printer.Communication.SerialPort m_serialPort;
        private string m_strDeviceName;
        private byte[] m_abytDataBuffer = new byte[1024];
        private StringBuilder m_sbData = new StringBuilder();

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="clsMonitorCOM"/> class.
        /// </summary>
        /// <param name="strDeviceName">Name of the string device.</param>
        public clsMonitorCOM(string strDeviceName)
        {
            try
            {
                // An empty name leaves the port unopened and m_strDeviceName null. Open failures
                // are swallowed here, so construction does not throw and Watchdog retries later.
                if (strDeviceName != "")
                {
                    m_strDeviceName = strDeviceName;
                    OpenCOMDevice(strDeviceName);
                }
            }
            catch
            {
                //Continue on error.;
            }
        }

        #region Revised Function - May 18, 2016 - Close clsMonitorCOM
        /// <summary>
        /// Closes this instance.
        /// </summary>
        public void Close()
        {
            CloseCOMDevice();
        }
        #endregion

        #region Revised Function - May 18, 2016 - Reattempt ReadData if device is closed.
        /// <summary>
        /// Watchdogs this instance.
        /// </summary>
        public void Watchdog()
        {
            try
            {
                // The port counts as open only if it exists and reports IsOpen. If the object
                // exists but is closed, OpenCOMDevice does nothing and ReadData runs; if that read
                // throws, the port is nulled and the following call rebuilds it.
                if (!IsCOMPortDeviceOpen())
                {
                    OpenCOMDevice(m_strDeviceName);
                    ReadData();
                }
                else
                {
                    ReadData();
                }
            }
            catch
            {
                //Continue
            }
        }
        #endregion


        #region Revised Function - May 20, 2016 - ReadData
       
        private void ReadData()
        {
            try
            {
                // Reads only when bytes are waiting, so Watchdog does not block. ReadExisting
                // returns whatever text is buffered, possibly a partial message, and it is passed
                // on as is without splitting into lines.
                if (m_serialPort.BytesToRead > 0)
                {
                    string strData = m_serialPort.ReadExisting();

                    // Handlers run on the thread that called Watchdog. An exception thrown by a
                    // handler also lands in the catch below and closes the port.
                    if (DataReceived != null)
                        DataReceived(strData);
                }


            }
            catch (Exception)
            {
                CloseCOMDevice();
            }
        }
        #endregion

        #region Functions

        #region Revised Function - May 21, 2016 - Open COM Device
        /// <summary>
        /// Opens the COM device.
        /// </summary>
        /// <param name="strDeviceName">Name of the string device.</param>
        private void OpenCOMDevice(string strDeviceName)
        {
            try
            {
                // Does nothing if a port object already exists, even a closed one.
                if (m_serialPort == null)
                {
                    m_serialPort = new Intermec.Printer.Communication.SerialPort(strDeviceName);
                    m_serialPort.Open();
                    // The line settings (9600 baud, 8 data bits, no parity, one stop bit, no
                    // handshake) are applied after Open.
                    m_serialPort.BaudRate = 9600;
                    m_serialPort.Parity = Parity.None;
                    m_serialPort.StopBits = StopBits.One;
                    m_serialPort.DataBits = 8;
                    m_serialPort.Handshake = Handshake.None;
                    
                }
            }
            catch (Exception ex)
            {
                // Rethrows to the caller; the constructor and Watchdog both catch it.
                throw ex;
            }
        }
        #endregion

        #region Revised Function - May 21, 2016 - Close COM Device
        /// <summary>
        /// Closes the COM device.
        /// </summary>
        private void CloseCOMDevice()
        {
            if (m_serialPort != null)
            {

                try
                {
                    m_serialPort.Close();
                }
                catch
                {
                    //Continue
                }
                // A one-second pause between Close and Dispose that blocks the calling thread.
                Thread.Sleep(1000);
                try
                {
                    m_serialPort.Dispose();
                }
                catch
                {
                    //Continue
                }
                // Null is what IsCOMPortDeviceOpen and OpenCOMDevice test for.
                m_serialPort = null;
            }
        }
        #endregion

        #region Revised Function - May 21, 2016 - True if COM Device is Open
        /// <summary>
        /// Determines whether [is COM port device open].
        /// </summary>
        /// <returns></returns>
        private bool IsCOMPortDeviceOpen()
        {
            return (m_serialPort != null && m_serialPort.IsOpen);
        }
        #endregion

        #endregion
    }

}
