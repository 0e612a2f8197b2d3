/*
 * Runs three more end-to-end cases through PrinterApp: a product list too short to hold its
 * records, a product picked by a line written to the badge reader, and a badge scanned before the
 * clock is set. Each waits for display text in output order and, where needed, checks the database
 * or a printed label.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Valtatia.PCSPrinterInterface.Tests
{
    /// <summary>
    /// The three slips that stopped jobs: each of these failed before its mend.
    /// </summary>
    public class MendTests
    {
        /// <summary>
        /// The list written here holds only 10 fields, where DropProducts writes 32. The refresh is
        /// still expected to report success and delete the file without storing a row, and a full
        /// list imported afterwards gives exactly one row.
        /// </summary>
        [Fact]
        public void ShortProductRecordIsSkippedAndDeleted()
        {
            using (PrinterApp app = new PrinterApp())
            {
                app.WaitFor("Please scan an Operator!");
                File.WriteAllText(PrinterApp.AppPath + "ValtatiaProductList.txt", "P1|9312345678901|APPLE|D2|12|4|G1|Grade|7|F1");
                app.Key(10);
                app.WaitFor("Refreshed Successfully!");
                Assert.False(File.Exists(PrinterApp.AppPath + "ValtatiaProductList.txt"));
                Assert.Empty(PrinterApp.Query("SELECT * FROM Products"));

                PrinterApp.DropProducts();
                app.Key(10);
                app.WaitFor("Refreshed Successfully!");
                Assert.Single(PrinterApp.Query("SELECT * FROM Products"));
            }
        }

        /// <summary>
        /// With an operator in the countdown, the marked line written to the reader is expected to
        /// choose the right-hand product and print its label with no key pressed.
        /// </summary>
        [Fact]
        public void ReaderMarkerChoosesTheProductDuringTheCountdown()
        {
            using (PrinterApp app = PrinterApp.WithOperator())
            {
                app.Scan("!!02##");
                app.WaitFor("Prod: PEAR");
                Assert.Contains(": VARIETY: PEAR\n", app.Label());
            }
        }

        /// <summary>
        /// NO_TIME_SERVER is set and the lists are in place before start, so the program is
        /// expected to wait for the clock: a badge shows the loading screen and then falls back to
        /// the clock message. The time-server stub is started and given 2 seconds to bind, the
        /// middle key retries, and the same badge must then be accepted. The finally block stops
        /// the server whatever the outcome.
        /// </summary>
        [Fact]
        public void BadgeRefusedBeforeTheClockIsSetDoesNotBlockLaterBadges()
        {
            PrinterApp.Clean();
            PrinterApp.DropProducts();
            PrinterApp.DropOperators();
            using (PrinterApp app = new PrinterApp(false, false))
            {
                app.WaitFor("Datetime not detected!\n| Press middle button");
                app.Scan("RF1\r\n");
                app.WaitFor("Loading Operator...");
                app.WaitFor("Datetime not detected!");
                Process timeServer = Process.Start("mono", Path.Combine(PrinterApp.Root, "stubs/TimeServer/bin/Debug/net48/TimeServer.exe"));
                try
                {
                    System.Threading.Thread.Sleep(2000);
                    app.Key(10);
                    app.WaitFor("Please scan an Operator!");
                    app.Scan("RF1\r\n");
                    app.WaitFor("Opt:  001-Ann");
                }
                finally
                {
                    timeServer.Kill();
                }
            }
        }
    }
}
