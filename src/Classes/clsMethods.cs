using System;
using System.Collections.Generic;
using System.Linq;
using Intermec.Printer;
using System.Data;
using System.IO;
using System.Data.Common;
using Mono.Data.Sqlite;








namespace Valtatia.PCSPrinterInterface.Classes
{
    /// <summary>
    /// Static helpers shared across the interface; most of them swallow their own exceptions and
    /// return a fallback value, so callers cannot tell failure from a real result.
    /// </summary>
    public class clsMethods
    {
        #region Revised Function - May 20, 2016 - Parse Integer
        public static int ParseInteger(string strValue)
        {
            try
            {
                // Any null, empty, non-numeric or out-of-range input gives 0, so "0" and "abc"
                // look the same to the caller.
                return int.Parse(strValue);
            }
            catch (Exception)
            {
                return 0;
            }
        }
        #endregion

        #region Revised Function - May 20, 2016 - Remove Double Quotes
        /// <summary>
        /// Removes the double qoute(") from specified string value.
        /// </summary>
        /// <param name="strValue">The value to rimmed.</param>
        /// <returns>Processed value.</returns>
        public static string RemoveDoubleQuotes(string strValue)
        {
            // Removes every double quote, including ones inside the value, not just the
            // surrounding pair.
            return strValue.Replace("\"", "");
        }
        #endregion

        #region Revised Function - May 20, 2016 - Add Double Quotes
        /// <summary>
        /// Adds the double qoute(") from specified string value.
        /// </summary>
        /// <param name="strValue">The value to add.</param>
        /// <returns>Processed value.</returns>
        public static string AddDoubleQuotes(string strValue)
        {
            // Inner quotes are not escaped, so a value that already holds a quote produces
            // malformed CSV.
            return "\"" + strValue + "\"";
        }
        #endregion

        #region Revised Function - May 22, 2016 - Get SplitStringByLength
        /// <summary>
        /// Splits the string by specified length.
        /// </summary>
        /// <param name="strData">The string data.</param>
        /// <param name="intIterateCount">The length.</param>
        /// <returns></returns>
        public static List<string> SplitStringByLength(string strData, int intIterateCount)
        {
            List<string> outputList =new List<string>();
            // The last chunk holds the remainder, e.g. "ABCDEFG" with length 3 gives "ABC", "DEF",
            // "G". An empty string gives an empty list.
            for (int i = 0; i < strData.Length; i += intIterateCount)
            {
                if (strData.Length - i >= intIterateCount)
                    outputList.Add(strData.Substring(i, intIterateCount));
                else
                    outputList.Add(strData.Substring(i, (strData.Length - i)));
            }
                
            return outputList;
        }
        #endregion

        #region Revised Function - May 22, 2016 - Compute and get GTIN Check Digit
        /// <summary>
        /// Computes and gets the gtin check digit.
        /// </summary>
        /// <param name="code">The code.</param>
        /// <returns></returns>
        public static int GetGTINCheckDigit(string code)
        {

            // Weights run 3,1,3,1 from the rightmost character, so the code is passed without its
            // check digit. E.g. "123" reversed is 3,2,1, so sum = 9+2+3 = 14 and the result is
            // 10-4 = 6.
            int sum = 0;
            var characters = code.ToCharArray();
            Array.Reverse(characters);
            for (int i = 0, imax = characters.Length; i < imax; i++)
            {
                // A non-digit makes GetNumericValue return -1, which is cast and summed without
                // any error.
                var digit = (int)Char.GetNumericValue(characters[i]);
                sum += ((i % 2) == 0) ? (digit * 3) : digit;
            }

            // Maps a remainder of 0 to digit 0 rather than 10.
            return ((sum % 10) == 0) ? 0 : (10 - (sum % 10));
        }
        #endregion

        #region Revised Function - June 07, 2016 - Get Time from NIST Time Server
        /// <summary>
        /// Gets the NIST time.
        /// </summary>
        /// <returns></returns>
        public static DateTime GetNISTTime()
        {
            // Local clock time is the fallback returned on any network or parse failure.
            DateTime dateTime = DateTime.Now;

            // initialize tcpClient 
            try
            {
                System.Net.Sockets.TcpClient client = new System.Net.Sockets.TcpClient("time.nist.gov", 13);
                using (StreamReader streamReader = new StreamReader(client.GetStream()))
                {
                    string response = streamReader.ReadToEnd();
                    // Takes 17 characters from offset 7 of the daytime reply, which must match the
                    // "yy-MM-dd HH:mm:ss" pattern below. A shorter reply throws and the fallback
                    // is used.
                    string utcDateTimeString = response.Substring(7, 17);
                    // AssumeUniversal with no AdjustToUniversal yields a Local-kind value, so the
                    // UTC reading is converted to local time.
                    dateTime = DateTime.ParseExact(utcDateTimeString, "yy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal);
                }
            }
            catch (Exception)
            {
                
                
            }

            return dateTime;
        }
        #endregion

        #region Revised Function - June 20, 2016 - Get server time
        /// <summary>
        /// Gets the server time.
        /// </summary>
        /// <returns></returns>
        public static DateTime GetServerTime(string strServerIPAddress, int intServerUDPPort)
        {
            // Binds to the same port number it sends to, so the reply must come back to that local
            // port.
            System.Net.Sockets.UdpClient s = null;
            Byte[] receive_byte_array;
            try
            {
                //Endpoint used to receive information.
                System.Net.IPEndPoint remote_ip_endpoint = new System.Net.IPEndPoint(System.Net.IPAddress.Any, intServerUDPPort);
                //UdpClient for sending/receiving UDP packets.
                s = new System.Net.Sockets.UdpClient(new System.Net.IPEndPoint(System.Net.IPAddress.Any, intServerUDPPort));
                //Set to true to allow sending and receiving of broadcast packets.
                s.EnableBroadcast = true;
                //Send an empty datagram to the server ('GetTimeStamp' request).
                s.Send(new byte[1], 0, new System.Net.IPEndPoint(System.Net.IPAddress.Parse(strServerIPAddress), intServerUDPPort));
                // Without this the receive would block forever when the server is silent. After 5
                // seconds the catch returns the local time.
                s.Client.ReceiveTimeout = 5000;
                //Wait to receive the response from the server.
                receive_byte_array = s.Receive(ref remote_ip_endpoint);
            }
            catch (Exception)
            {
                // The finally block still closes the socket before this value is returned.
                return System.DateTime.Now;
            }
            finally
            {
                if (s != null)
                    s.Close();
            }
            //Convert the received DateTime From binary to a new DateTime object.
            return System.DateTime.SpecifyKind(new System.DateTime(System.BitConverter.ToInt64(receive_byte_array, 0)), System.DateTimeKind.Utc).ToLocalTime();
        }
        #endregion

        #region Revised Function - June 08, 2016 - Create and save transaction csv file
        /// <summary>
        /// Creates the CSV file.
        /// </summary>
        /// <param name="strCSVContent">Content of the string CSV.</param>
        /// <param name="strDestinationFilePath">The string destination file path.</param>
        /// <param name="blnAppend">if set to <c>true</c> [BLN append].</param>
        public static void CreateCSVFile(string strCSVContent, string strDestinationFilePath, bool blnAppend)
        {
            // The using block disposes the writer on exceptions too. Exceptions here are not
            // caught and reach the caller.
            using (StreamWriter swriter = new StreamWriter(strDestinationFilePath, blnAppend))
            {
                swriter.Write(strCSVContent);
                swriter.Dispose();
                swriter.Close();
            }
            return;
        }
        #endregion

        /// <summary>
        /// Creates the folder if absent. Any failure, such as a bad path or no permission, is
        /// ignored.
        /// </summary>
        public static void CheckDir(string strDir)
        {
            try
            {
                if (!Directory.Exists(strDir))
                {
                    Directory.CreateDirectory(strDir);
                }
            }
            catch (Exception)
            {
            }
        }

        #region Revised Function - June 08, 2016 - Delete file
        /// <summary>
        /// Deletes the file.
        /// </summary>
        /// <param name="strFilePath">The string file path.</param>
        public static void DeleteFile(string strFilePath)
        {
            try
            {
                // File.Delete does not throw for a file that does not exist, and other errors are
                // swallowed as well.
                File.Delete(strFilePath);
            }
            catch (Exception)
            {
                ////Continue
            }
        }
        #endregion

    }//end clsMethods
}
