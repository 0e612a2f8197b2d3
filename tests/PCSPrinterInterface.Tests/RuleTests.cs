/*
 * Tests printer app rules that the job tests don't reach: the GTIN check digit, the serial prefix
 * from a two-digit printer number, a missing logo and an unreadable settings file. The app tests
 * drive PrinterApp in order: clear or seed data, wait for a prompt, then scan or press keys.
 */
using System.IO;
using Valtatia.PCSPrinterInterface.Classes;
using Xunit;

namespace Valtatia.PCSPrinterInterface.Tests
{
    /// <summary>
    /// The rules that the jobs rest on, where the job tests don't already reach them.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void CheckDigitWeighsFromTheRightAndMapsTenToZero()
        {
            Assert.Equal(1, clsMethods.GetGTINCheckDigit("400638133393"));
            // Under the GTIN rule "55" sums to 5×3+5×1=20, giving 10−0=10, which must come back as
            // 0.
            Assert.Equal(0, clsMethods.GetGTINCheckDigit("55"));
        }

        [Fact]
        public void TwoDigitPrinterNumberGetsElevenAddedInTheSerial()
        {
            PrinterApp.Clean();
            PrinterApp.DropProducts(strPrinterNo: "12");
            PrinterApp.DropOperators();
            using (PrinterApp app = new PrinterApp(false))
            {
                app.WaitFor("Please scan an Operator!");
                app.Scan("RF1\r\n");
                app.WaitFor("Please select a Product!");
                app.Key(13);
                // Printer number 12 plus eleven gives the 23 that leads this serial.
                Assert.Contains(": S/N: 23000001\n", app.Label());
            }
        }

        [Fact]
        public void MissingLogoGivesAPrinterErrorAndNoTransactionFile()
        {
            using (PrinterApp app = PrinterApp.WithOperator())
            {
                File.Delete(PrinterApp.AppPath + "Aus_Growth_Logo.bmp");
                app.Key(13);
                app.WaitFor("Printer error:\n| ImageNotLoaded");
                Assert.Equal(new[] { "0|Printer Error: ImageNotLoaded" }, PrinterApp.Query("SELECT PrintSuccess, PrintResult FROM ProductTransactions"));
                // A failed print must leave the Transactions folder missing or empty.
                Assert.False(Directory.Exists(PrinterApp.AppPath + "Transactions") && Directory.GetFiles(PrinterApp.AppPath + "Transactions").Length > 0);
            }
        }

        [Fact]
        public void BrokenSettingsFileFallsBackToTheDefaults()
        {
            string strPath = Path.GetTempFileName();
            // Cut-off XML, so loading cannot parse it.
            File.WriteAllText(strPath, "<clsSettings><TimeServerPort>12");
            clsSettings settings = clsSettings.LoadSettings(strPath);
            File.Delete(strPath);
            Assert.Equal("192.168.1.50", settings.TimeServerIpAddress);
            Assert.Equal(9999, settings.TimeServerPort);
        }
    }
}
