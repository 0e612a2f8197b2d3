/*
 * Watches the first USB host port that the Intermec library lists, reads its bytes asynchronously
 * and raises DataReceived once for each newline-terminated ASCII line. The constructor opens the
 * port and starts one read. OnRead turns the bytes into lines and clears m_blnReadPending but does
 * not start another read, so Watchdog must be called repeatedly to start each next read and to
 * reopen the device after a failure. The stream, host, buffer and partial-line text are shared
 * between the caller's thread and the read callback.
 */
using System;
using System.IO;
using System.Data;
using Intermec.Printer;
using System.Text;
using System.Threading;

namespace Valtatia.PCSPrinterInterface.Classes
{
	
	internal class clsMonitorUSB_bk
	{
		public delegate void DataReceivedEventHandler(string strData);
	 
		/// <summary>
		/// Raised from the read callback with each complete line, its line ending removed; with no
		/// handler attached the line is dropped.
		/// </summary>
		public event DataReceivedEventHandler DataReceived;
		
		/// <summary>
		/// DisableUsbDevice keeps this object, so OpenUsbDevice reopens the same instance; only
		/// CloseUsbDevice discards it.
		/// </summary>
		private Intermec.Printer.Communication.USBHost m_uhHost = null;
    	
    	private FileStream m_fsStream = null;
		private byte[] m_abytDataBuffer = new byte[1024];
        /// <summary>
        /// Holds any text after the last newline until a later read completes the line.
        /// </summary>
        private StringBuilder m_sbData = new StringBuilder();
        // True from BeginRead until OnRead has handled that read.
        private volatile bool m_blnReadPending = false;
        
        /// <summary>
        /// Every failure here is swallowed, which leaves the device closed for Watchdog to reopen.
        /// </summary>
        public clsMonitorUSB_bk()
        {
        	try
        	{
        		string strUsb = GetUsbDeviceName();
        		if(null != strUsb)
        		{
        			OpenUsbDevice(strUsb);
        			this.m_blnReadPending = true;
        			m_fsStream.BeginRead(m_abytDataBuffer, 0, this.m_abytDataBuffer.Length, new AsyncCallback(OnRead), null);
        		}
        	}
        	catch{}
        }
        
        private void OnRead(IAsyncResult ar)
        {
        	try
        	{
        		int nBytes = m_fsStream.EndRead(ar);
        		
        		if(0 < nBytes)
        		{
        			m_sbData.Append(Encoding.ASCII.GetString(m_abytDataBuffer, 0, nBytes).Replace("\r",""));

					// With carriage returns already removed, text AB\nC raises AB, removes three
					// characters including the newline, and leaves C here for the next read.
					while(m_sbData.ToString().Contains("\n"))
					{
						string strData = m_sbData.ToString();
						strData = strData.Substring(0, strData.IndexOf("\n"));
						m_sbData.Remove(0, strData.Length + 1);
						            	
						if(null != DataReceived)
		            	{
							DataReceived(strData);
						}
					}
        		}
        	}
        	catch(Exception)
        	{
				// A read or handler error releases both the stream and the host, so the next
				// Watchdog call finds the device down and reopens it.
				CloseUsbDevice();
        	}
        	// Cleared even after an error; the next read is started by Watchdog.
        	this.m_blnReadPending = false;
        }
        
        private void OpenUsbDevice(string strDeviceName)
        {
        	try
        	{
				if(null == this.m_uhHost)
				{
					this.m_uhHost = new Intermec.Printer.Communication.USBHost(strDeviceName);
				}
				
				this.m_uhHost.Open();
				
				// Waits a second after opening before taking the stream, which blocks the calling
				// thread.
				Thread.Sleep(1000);
				
				this.m_fsStream = this.m_uhHost.GetStream();
			}
			catch(Exception)
			{
			}
        }
        
        /// <summary>
        /// Fully releases the stream and the host and nulls both, pausing a second between closing
        /// and disposing the host.
        /// </summary>
        private void CloseUsbDevice()
        {
			if(null != this.m_fsStream)
			{
				try
				{
					this.m_fsStream.Flush();
					this.m_fsStream.Close();
				}
				catch(Exception)
				{
				}
				
				try
				{
					this.m_fsStream.Dispose();
				}
				catch{}
				
				this.m_fsStream = null;
			}
			
			if(null != this.m_uhHost)
			{
				try
				{
					this.m_uhHost.Close();
				}
				catch{}
				
				Thread.Sleep(1000);
				
				try
				{
					this.m_uhHost.Dispose();
				}
				catch{}
				
				this.m_uhHost = null;
			}
		}
        
        /// <summary>
        /// Like CloseUsbDevice, but only closes the host and keeps the object for reuse.
        /// </summary>
        private void DisableUsbDevice()
        {
			if(null != this.m_fsStream)
			{
				try
				{
					this.m_fsStream.Flush();
					this.m_fsStream.Close();
				}
				catch{}
				
				try
				{
					this.m_fsStream.Dispose();
				}
				catch{}
				
				this.m_fsStream = null;
			}
			
			if(null != this.m_uhHost)
			{
				try
				{
					this.m_uhHost.Close();
					Thread.Sleep(1000);
				}
				catch{}
			}
		}
        
        private bool IsUsbDeviceOpen()
        {
        	// Also counts the device as down when the library no longer lists any port.
        	return (null != this.m_fsStream && null != this.m_uhHost && this.m_uhHost.IsOpen && null != GetUsbDeviceName());
        }
        private string GetUsbDeviceName()
        {
			// Gives the first listed port name, or null when the list is null or empty.
			string[] astrPortNames = Intermec.Printer.Communication.USBHost.GetPortNames();
			
			if(null == astrPortNames || 1 > astrPortNames.Length)
			{
				return null;
			}
			else
			{
				return astrPortNames[0];
			}
        }
        
        public void Close()
        {
        	CloseUsbDevice();
        }
        
        /// <summary>
        /// Meant to be called periodically. A reconnect blocks the caller for at least five
        /// seconds, and every error is swallowed so the next call tries again.
        /// </summary>
        public void Watchdog()
        {
        	try
        	{
	        	// When the device is down it is released, then reopened after five seconds if a
	        	// port is listed; when it is up and the last read has been handled, the next read
	        	// is started.
	        	if(false == IsUsbDeviceOpen())
	        	{
	        		DisableUsbDevice();

	        		string strUsb = GetUsbDeviceName();
	        		if(null != strUsb)
	        		{
						Thread.Sleep(5000);
						    	
		        		OpenUsbDevice(strUsb);
						
						if(true == this.m_uhHost.IsOpen)
			            {
		                	this.m_blnReadPending = true;
		                	m_fsStream.BeginRead(m_abytDataBuffer, 0, this.m_abytDataBuffer.Length, new AsyncCallback(OnRead), null);
						}			            
	        		}
	        	}
	        	else if(false == this.m_blnReadPending)
	        	{
		        	this.m_blnReadPending = true;
		        	m_fsStream.BeginRead(m_abytDataBuffer, 0, this.m_abytDataBuffer.Length, new AsyncCallback(OnRead), null);
	        	}
        	}
        	catch{}
        }	
	}
}
