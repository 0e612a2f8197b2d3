// Stand-in for the label printer's serial and USB ports (printer SDK). Not the real device: a port
// is the named device opened as a file, and the line settings are only kept.
using System;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace Intermec.Printer.Communication
{
    public class SerialPort : IDisposable
    {
        #region Variables

        private readonly string m_strPortName;
        private FileStream m_fsPort;
        private readonly StringBuilder m_sbReceived = new StringBuilder();

        #endregion

        public SerialPort(string strPortName)
        {
            m_strPortName = strPortName;
        }

        public int BaudRate { get; set; }
        public Parity Parity { get; set; }
        public StopBits StopBits { get; set; }
        public int DataBits { get; set; }
        public Handshake Handshake { get; set; }

        public bool IsOpen
        {
            get { return m_fsPort != null; }
        }

        /// <summary>
        /// Opens the device and keeps what arrives for ReadExisting. A read error closes the port.
        /// </summary>
        public void Open()
        {
            FileStream fsPort = new FileStream(m_strPortName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
            m_fsPort = fsPort;
            Thread thread = new Thread(() =>
            {
                byte[] abytBuffer = new byte[1024];
                Decoder decoder = Encoding.ASCII.GetDecoder();
                try
                {
                    int intLength;
                    while ((intLength = fsPort.Read(abytBuffer, 0, abytBuffer.Length)) > 0)
                    {
                        char[] achrData = new char[intLength];
                        int intChars = decoder.GetChars(abytBuffer, 0, intLength, achrData, 0);
                        lock (m_sbReceived)
                            m_sbReceived.Append(achrData, 0, intChars);
                    }
                }
                catch (Exception)
                {
                }
                if (m_fsPort == fsPort)
                    Close();
            });
            thread.IsBackground = true;
            thread.Start();
        }

        public int BytesToRead
        {
            get
            {
                if (m_fsPort == null)
                    throw new InvalidOperationException("The port is closed.");
                lock (m_sbReceived)
                    return m_sbReceived.Length;
            }
        }

        public string ReadExisting()
        {
            lock (m_sbReceived)
            {
                string strData = m_sbReceived.ToString();
                m_sbReceived.Clear();
                return strData;
            }
        }

        public void Close()
        {
            FileStream fsPort = m_fsPort;
            m_fsPort = null;
            if (fsPort != null)
                fsPort.Close();
        }

        public void Dispose()
        {
            Close();
        }
    }

    public class USBHost : IDisposable
    {
        private readonly string m_strPortName;
        private FileStream m_fsPort;

        public USBHost(string strPortName)
        {
            m_strPortName = strPortName;
        }

        /// <summary>
        /// This stand-in has no USB host ports.
        /// </summary>
        public static string[] GetPortNames()
        {
            return new string[0];
        }

        public bool IsOpen
        {
            get { return m_fsPort != null; }
        }

        public void Open()
        {
            m_fsPort = new FileStream(m_strPortName, FileMode.Open, FileAccess.ReadWrite);
        }

        public FileStream GetStream()
        {
            return m_fsPort;
        }

        public void Close()
        {
            if (m_fsPort != null)
                m_fsPort.Close();
            m_fsPort = null;
        }

        public void Dispose()
        {
            Close();
        }
    }
}
