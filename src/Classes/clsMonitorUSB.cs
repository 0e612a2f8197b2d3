/*
 * Reads newline-terminated ASCII lines from the first USB host port that USBHost reports and
 * raises DataReceived once for each complete line. Reads are asynchronous: the constructor or
 * Watchdog starts a BeginRead into the shared buffer, and OnRead decodes the bytes, collects them
 * in m_sbData and splits on '\n'. m_blnReadPending keeps only one read outstanding, so Watchdog
 * must be called periodically to start each next read. It also tears down and reopens the device
 * when the stream, the host or the port name is gone. OnRead may run on a different thread from
 * Watchdog, so DataReceived handlers can fire off the caller's thread.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using Intermec.Printer.Communication;

namespace Valtatia.PCSPrinterInterface.Classes
{
    class clsMonitorUSB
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

        /// <summary>
        /// DisableUsbDevice only closes this object, so OpenUsbDevice can reopen the same one.
        /// CloseUsbDevice disposes it and sets it to null.
        /// </summary>
        private USBHost m_uhHost;
        private FileStream m_fsStream = null;
        /// <summary>
        /// Every read reuses this buffer. The pending flag stops a new read from starting before
        /// OnRead has decoded the previous bytes.
        /// </summary>
        private byte[] m_abytDataBuffer = new byte[1024];
        /// <summary>
        /// Holds text not yet ended by '\n', so a partial line carries over to the next read.
        /// Example: reads of "AB\r\nC" and then "D\n" raise "AB" and then "CD".
        /// </summary>
        private StringBuilder m_sbData = new StringBuilder();
        /// <summary>
        /// True from BeginRead until OnRead has handled that read.
        /// </summary>
        private volatile bool m_blnReadPending = false;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="clsMonitorUSB"/> class.
        /// </summary>
        public clsMonitorUSB()
        {
            try
            {
                // With no USB port, nothing is opened and no read starts. Watchdog later finds the
                // device not open and tries again.
                string strDeviceName = GetUsbDeviceName();
                if (strDeviceName != null)
                {
                    OpenUsbDevice(strDeviceName);
                    // The flag is set before BeginRead because the callback can finish and clear
                    // it first. Setting it afterward could leave it stuck true.
                    m_blnReadPending = true;
                    // If OpenUsbDevice failed silently, m_fsStream is null and this throws into
                    // the catch. Watchdog's not-open branch then reopens the device.
                    m_fsStream.BeginRead(m_abytDataBuffer, 0, m_abytDataBuffer.Length, new AsyncCallback(OnRead), null);
                }
            }
            catch
            {
                //Continue on error.
            }
        }

        #region Revised Function - May 18, 2016 - Close clsMonitorUSB
        /// <summary>
        /// Closes this instance.
        /// </summary>
        public void Close()
        {
            CloseUsbDevice();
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
                // Open means the stream and host exist, the host reports open, and at least one
                // port name is still listed.
                bool blnIsOpen = IsUsbDeviceOpen();
                if (!blnIsOpen)
                {
                    DisableUsbDevice();
                    string strDeviceName = GetUsbDeviceName();
                    if (strDeviceName != null)
                    {
                        // Waits five seconds before reopening and blocks the caller. With the
                        // one-second sleeps in DisableUsbDevice and OpenUsbDevice, one recovery
                        // pass takes about seven seconds.
                        Thread.Sleep(5000);
                        OpenUsbDevice(strDeviceName);
                        // The read restarts only when the host reports open; otherwise the next
                        // Watchdog call tries again.
                        if (m_uhHost.IsOpen)
                        {
                            m_blnReadPending = true;
                            m_fsStream.BeginRead(m_abytDataBuffer, 0, m_abytDataBuffer.Length, new AsyncCallback(OnRead), null);
                        }
                    }
                }
                else if (!m_blnReadPending)
                {
                    // Starts the next read only once the previous one has been handled, so reads
                    // never overlap on one buffer.
                    m_blnReadPending = true;
                    m_fsStream.BeginRead(m_abytDataBuffer, 0, m_abytDataBuffer.Length, new AsyncCallback(OnRead), null);
                }
                
            }
            catch
            {
                ////Continue
            }
        }
        #endregion

        #region Event Functions

        #region Revised Function - May 21, 2016 - Event handler for data reading
        /// <summary>
        /// Called when [read].
        /// </summary>
        /// <param name="ar">The ar.</param>
        private void OnRead(IAsyncResult ar)
        {
            try
            {
                // A length of 0 appends nothing. The flag is still cleared at the end, so Watchdog
                // starts another read.
                int length = m_fsStream.EndRead(ar);
                if (length > 0)
                {
                    // Carriage returns are dropped, so "\r\n" and "\n" line endings produce the
                    // same lines.
                    m_sbData.Append(Encoding.ASCII.GetString(m_abytDataBuffer, 0, length).Replace("\r", ""));

                    // Each pass raises one line without its '\n' and removes that line plus the
                    // newline from the buffer. A bare "\n" raises an empty string.
                    while (m_sbData.ToString().Contains("\n"))
                    {
                        string data = m_sbData.ToString();
                        data = data.Substring(0, data.IndexOf("\n")); 
                        m_sbData.Remove(0, data.Length + 1);
                        

                        // Handlers run inside OnRead, and an exception from one reaches the catch
                        // below, which closes the device.
                        if (DataReceived != null)
                        {
                            DataReceived(data);
                        }
                    }

                }


            }
            catch (Exception)
            {
                // Closing sets both fields to null, so Watchdog's open check fails and it rebuilds
                // everything from scratch.
                CloseUsbDevice();
            }
            // Cleared after both success and failure so that Watchdog can start the next read.
            m_blnReadPending = false;
        }
        #endregion

        #endregion

        #region Functions

        #region Revised Function - May 21, 2016 - Open USB Device
        /// <summary>
        /// Opens the USB device.
        /// </summary>
        /// <param name="strDeviceName">Name of the string device.</param>
        private void OpenUsbDevice(string strDeviceName)
        {
            try
            {
                if (m_uhHost == null)
                {
                    // An existing host object, such as one left by DisableUsbDevice, is reused.
                    m_uhHost = new USBHost(strDeviceName);
                }
                m_uhHost.Open();
                Thread.Sleep(1000);
                // Any exception here is swallowed and m_fsStream may stay null. Callers find out
                // through IsOpen or the null stream.
                m_fsStream = m_uhHost.GetStream();
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region Revised Function - May 21, 2016 - Close USB Device
        /// <summary>
        /// Closes the USB device.
        /// </summary>
        private void CloseUsbDevice()
        {
            // Full teardown: the stream and the host are closed, disposed and set to null.
            if (m_fsStream != null)
            {
                try
                {
                    m_fsStream.Flush();
                    m_fsStream.Close();
                }
                catch (Exception)
                {
                }
                try
                {
                    m_fsStream.Dispose();
                }
                catch
                {
                    //Continue
                }
                m_fsStream = null;
            }
            if (m_uhHost != null)
            {
                try
                {
                    m_uhHost.Close();
                }
                catch
                {
                    //Continue
                }
                Thread.Sleep(1000);
                try
                {
                    m_uhHost.Dispose();
                }
                catch
                {
                    //Continue
                }
                // Null makes the next OpenUsbDevice call construct a new USBHost.
                m_uhHost = null;
            }
        }
        #endregion

        #region Revised Function - May 21, 2016 - Disable USB Device
        /// <summary>
        /// Disables the USB device.
        /// </summary>
        private void DisableUsbDevice()
        {
            if (m_fsStream != null)
            {
                try
                {
                    m_fsStream.Flush();
                    m_fsStream.Close();
                }
                catch
                {
                    //Continue
                }
                try
                {
                    m_fsStream.Dispose();
                }
                catch
                {
                    //Continue
                }
                m_fsStream = null;
            }
            // Unlike CloseUsbDevice, this closes the host but neither disposes it nor sets it to
            // null.
            if (m_uhHost != null)
            {
                try
                {
                    m_uhHost.Close();
                    Thread.Sleep(1000);
                }
                catch
                {
                    //Continue
                }
            }
        }
        #endregion

        #region Revised Function - May 21, 2016 - True if USBDevice is Open
        /// <summary>
        /// Determines whether [is USB device open].
        /// </summary>
        /// <returns></returns>
        private bool IsUsbDeviceOpen()
        {
            return (m_fsStream != null && m_uhHost != null && m_uhHost.IsOpen && GetUsbDeviceName() != null);
        }
        #endregion

        #region Revised Function - May 21, 2016 - Get USB Device name
        /// <summary>
        /// Gets the name of the USB device.
        /// </summary>
        /// <returns></returns>
        private string GetUsbDeviceName()
        {
            //Get names of all hosts
            string[] sHostNames = USBHost.GetPortNames();

            //Return the first host
            if ((sHostNames != null) && (sHostNames.Length > 0))
            {
                // Only the first listed port is used, with no check that it is the one opened
                // before.
                return sHostNames[0];
            }
            else
            {
                return null;
            }
        }
        #endregion

        #endregion
    }
}
