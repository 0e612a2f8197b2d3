/*
 * Runs the program as a child process for the tests and talks to it through redirected standard
 * input, the badge reader path and its collected standard output. Output lines build up in a
 * shared buffer from the asynchronous reader, and WaitFor searches it from a mark that only moves
 * forward, so expected texts must be awaited in output order. Static helpers empty the app folder,
 * write the product and operator lists and read the SQLite database directly. The assembly
 * attribute stops xUnit from running tests in parallel, as every instance uses the same folder,
 * database and reader path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Mono.Data.Sqlite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Valtatia.PCSPrinterInterface.Tests
{
    /// <summary>
    /// The program as the README's start command runs it: keys go to its standard input, badges to
    /// the reader, and the display and the labels are read from its standard output.
    /// </summary>
    public class PrinterApp : IDisposable
    {
        /// <summary>
        /// Every helper appends file names straight onto this path, so it must end with a slash.
        /// </summary>
        public const string AppPath = "/home/user/apps/Valtatia/PCSPrinterInterface/";
        public const string Reader = "/tmp/badge-reader";
        /// <summary>
        /// Each record has 14 fields split by '|'; the tests rely on positions such as the fifth
        /// (carton size), ninth (days to best-before), twelfth (vendor) and fourteenth (layout
        /// name).
        /// </summary>
        public const string LeftProduct = "P1|9312345678901|GALA APPLE PREMIUM ORGANIC QUALITY|Desc2 L|12|4|G1|Grade One|7|F1|GR1|V1|LOT1|GENERIC";
        public const string RightProduct = "P2|9312345678902|PEAR|Desc2 R|0|2|G2|Grade Two|10|F2|GR2|V2|LOT2|COLES";

        public static readonly string Root = FindRoot();
        private readonly Process m_process;
        private readonly StringBuilder m_sbOutput = new StringBuilder();
        /// <summary>
        /// Index in the output where the next WaitFor starts searching.
        /// </summary>
        private int m_intMark;

        /// <summary>
        /// Starts the program on an empty app folder, unless blnClean is false.
        /// </summary>
        public PrinterApp(bool blnClean = true, bool blnTimeServer = true)
        {
            if (blnClean)
                Clean();
            // setsid starts bash in a new session whose process group id is the started process's
            // id, which Dispose uses to signal bash and everything it launched.
            ProcessStartInfo psi = new ProcessStartInfo("setsid", "bash " + Path.Combine(Root, "start.sh"));
            psi.UseShellExecute = false;
            psi.RedirectStandardInput = true;
            psi.RedirectStandardOutput = true;
            // The clock test expects the program to report no date and time when this variable is
            // set.
            if (!blnTimeServer)
                psi.EnvironmentVariables["NO_TIME_SERVER"] = "1";
            m_process = Process.Start(psi);
            // Each line is stored with "\n" whatever the platform, so expected texts spanning
            // display lines read like "Loading Data!\n| Please Wait...", where the bar comes from
            // the display stub.
            m_process.OutputDataReceived += (o, e) => { lock (m_sbOutput) m_sbOutput.Append(e.Data + "\n"); };
            m_process.BeginOutputReadLine();
        }

        public string Output
        {
            get { lock (m_sbOutput) return m_sbOutput.ToString(); }
        }

        /// <summary>
        /// Waits for the text after the last text waited for, and returns the output up to it.
        /// </summary>
        public string WaitFor(string strText, int intSeconds = 15)
        {
            // Polls every 50 ms. For example, with output "abcXYZ" and the mark at 0,
            // WaitFor("XYZ") finds it at 3, returns "abcXYZ" and moves the mark to 6, so a second
            // WaitFor("XYZ") needs a new occurrence. On timeout it throws with the whole output.
            DateTime dtEnd = DateTime.Now.AddSeconds(intSeconds);
            while (DateTime.Now < dtEnd)
            {
                string strOutput = Output;
                int intAt = strOutput.IndexOf(strText, m_intMark, StringComparison.Ordinal);
                if (intAt >= 0)
                {
                    string strSeen = strOutput.Substring(m_intMark, intAt + strText.Length - m_intMark);
                    m_intMark = intAt + strText.Length;
                    return strSeen;
                }
                Thread.Sleep(50);
            }
            throw new Xunit.Sdk.XunitException("Not shown: " + strText + "\n" + Output);
        }

        /// <summary>
        /// The next label printed after the last text waited for, one line an object.
        /// </summary>
        public string Label()
        {
            // The label stub writes a whole label in one call, so the first "+--\n" after its
            // header is that label's closing line; "+-- label" itself can't match, as a space
            // follows the dashes. The result starts at ", copies:".
            WaitFor("+-- label");
            return WaitFor("+--\n");
        }

        public void Key(int intKey)
        {
            // The keypad stub reads this line as an integer and raises KeyUp with it cast to a
            // char.
            m_process.StandardInput.WriteLine(intKey);
            m_process.StandardInput.Flush();
        }

        public void Scan(string strLine)
        {
            // FileMode.Open needs the reader path to exist already. No newline is added, so
            // callers pass their own line ending.
            using (FileStream fs = new FileStream(Reader, FileMode.Open, FileAccess.Write))
            {
                byte[] abyt = Encoding.ASCII.GetBytes(strLine);
                fs.Write(abyt, 0, abyt.Length);
            }
        }

        public bool Exited(int intSeconds)
        {
            return m_process.WaitForExit(intSeconds * 1000);
        }

        public static void Clean()
        {
            if (Directory.Exists(AppPath))
                Directory.Delete(AppPath, true);
        }

        public static void DropProducts(string strLeft = LeftProduct, string strRight = RightProduct, string strPrinterNo = "5")
        {
            Directory.CreateDirectory(AppPath);
            // Writes everything as one line without a trailing newline: the 14 left fields, the 14
            // right fields, then a date, a time, the printer number and the printer address, 32
            // fields in all.
            File.WriteAllText(AppPath + "ValtatiaProductList.txt", strLeft + "|" + strRight + "|14/12/2026|10:00|" + strPrinterNo + "|10.1.2.3");
        }

        public static void DropOperators(string strLines = "001|Ann|RF1\r\n002|Bob|RF2\r\n")
        {
            Directory.CreateDirectory(AppPath);
            File.WriteAllText(AppPath + "ValtatiaOperatorList.txt", strLines);
        }

        /// <summary>
        /// Starts with the product and operator lists in place, scans the badge and waits for the
        /// countdown.
        /// </summary>
        public static PrinterApp WithOperator(string strRFID = "RF1")
        {
            // Returns with the mark past the product prompt, so a caller continues from within the
            // countdown.
            Clean();
            DropProducts();
            DropOperators();
            PrinterApp app = new PrinterApp(false);
            app.WaitFor("Please scan an Operator!");
            app.Scan(strRFID + "\r\n");
            app.WaitFor("Please select a Product!");
            return app;
        }

        /// <summary>
        /// Each row's values are joined with '|', so tests compare strings such as "1|P1|1"; every
        /// call opens its own connection.
        /// </summary>
        public static List<string> Query(string strSQL)
        {
            List<string> lstRows = new List<string>();
            using (SqliteConnection conn = new SqliteConnection("URI=file:" + AppPath + "ValtatiaDB.db"))
            {
                conn.Open();
                using (SqliteCommand cmd = new SqliteCommand(strSQL, conn))
                using (SqliteDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        object[] aobj = new object[dr.FieldCount];
                        dr.GetValues(aobj);
                        lstRows.Add(string.Join("|", aobj));
                    }
                }
            }
            return lstRows;
        }

        public void Dispose()
        {
            // A negative id after "--" makes kill signal the whole process group; then it waits up
            // to 5 seconds for the started process to end.
            Process.Start("kill", "-TERM -- -" + m_process.Id).WaitForExit();
            m_process.WaitForExit(5000);
        }

        private static string FindRoot()
        {
            string strDir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test assembly's folder until one holds start.sh; trimming the
            // slash makes GetDirectoryName go up a level rather than only dropping the slash.
            while (!File.Exists(Path.Combine(strDir, "start.sh")))
                strDir = Path.GetDirectoryName(strDir.TrimEnd('/'));
            return strDir;
        }
    }
}
