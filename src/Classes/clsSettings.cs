/*
 * Holds the time-server address and port and loads them from an XML file with XmlSerializer.
 * LoadSettings creates the file's folder if needed and deserializes the file when it exists.
 * Otherwise it returns an instance with default values, and any error also yields defaults, so
 * callers always get an object.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.IO;

namespace Valtatia.PCSPrinterInterface.Classes
{
    [Serializable()]
    public class clsSettings
    {
        /// <summary>
        /// XML that omits an element leaves that field at its initializer value.
        /// </summary>
        public string TimeServerIpAddress = "192.168.1.50";
        public int TimeServerPort = 9999;

        public static clsSettings LoadSettings(string strPath)
        {
            try
            {
                FileInfo fiPath = new FileInfo(strPath);
                // The folder is created even when no file exists yet.
                if (!fiPath.Directory.Exists)
                {
                    fiPath.Directory.Create();
                }
                
                
                if (fiPath.Exists)
                {
                    // Open file stream.
                    using (FileStream fs = new FileStream(fiPath.FullName, FileMode.Open))
                    {
                        // Load physical XML object hierarchy from disk.
                        XmlSerializer xs = new XmlSerializer(typeof(clsSettings));
                        clsSettings settings = (clsSettings)xs.Deserialize(fs);
                        fs.Close();
                        return settings;
                    }
                }
                else
                {
                    return new clsSettings();
                }
            }
            catch (Exception)
            {
                return new clsSettings();
            }
          
        }
    }
}
