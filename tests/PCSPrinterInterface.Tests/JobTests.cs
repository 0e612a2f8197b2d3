using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Valtatia.PCSPrinterInterface.Tests
{
    /// <summary>
    /// One test for each job of the program, through the README's start command.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// The first WaitFor passes the loading screen, so the text the second returns runs from
        /// there to the operator prompt and holds the parameter line the Configuration stub writes,
        /// which must carry today's date as day/month/year. The table query leaves out SQLite's own
        /// tables, whose names start with sqlite, and expects exactly these three, sorted by name.
        /// </summary>
        [Fact]
        public void StartSetsTheClockAndCreatesTheDatabase()
        {
            using (PrinterApp app = new PrinterApp())
            {
                app.WaitFor("Loading Data!\n| Please Wait...");
                string strSeen = app.WaitFor("Please scan an Operator!");
                Assert.Contains("System Settings,General,Date = " + DateTime.Now.ToString("dd/MM/yyyy"), strSeen);
                Assert.Equal(new[] { "Operators", "ProductTransactions", "Products" },
                    PrinterApp.Query("SELECT name FROM sqlite_master WHERE type='table' AND name NOT LIKE 'sqlite%' ORDER BY name"));
            }
        }

        /// <summary>
        /// DropProducts writes the list after the program is up, and key 10 imports it: the file is
        /// expected to be gone, and the one stored row holds the two product codes plus the printer
        /// number and address that end the list line.
        /// </summary>
        [Fact]
        public void RefreshImportsTheProductListAndReadsItBackAfterARestart()
        {
            using (PrinterApp app = new PrinterApp())
            {
                app.WaitFor("Please scan an Operator!");
                PrinterApp.DropProducts();
                app.Key(10);
                app.WaitFor("Refreshed Successfully!");
                Assert.False(File.Exists(PrinterApp.AppPath + "ValtatiaProductList.txt"));
                Assert.Equal(new[] { "P1|P2|5|10.1.2.3" }, PrinterApp.Query("SELECT LeftProductCode, RightProductCode, PrinterNo, PrinterIPAddress FROM Products"));
            }
            // Passing false keeps the folder, so the database survives the restart while the list
            // file does not; the name shown after keys 16 and 14 can then only come from the
            // stored row.
            using (PrinterApp app = new PrinterApp(false))
            {
                app.WaitFor("Please scan an Operator!");
                app.Key(16);
                app.WaitFor("Please select a Product!");
                app.Key(14);
                app.WaitFor("Prod: PEAR");
            }
        }

        /// <summary>
        /// Products are in place, but operators are written only once the prompt shows, so the list
        /// is read at the first badge scan, even for a badge that matches no record. Each empty
        /// display line comes out as a bar and a space, hence the \x20 escapes in the expected
        /// screens.
        /// </summary>
        [Fact]
        public void BadgeScanImportsOperatorsAndKnowsOnlyListedBadges()
        {
            PrinterApp.Clean();
            PrinterApp.DropProducts();
            using (PrinterApp app = new PrinterApp(false))
            {
                app.WaitFor("Please scan an Operator!");
                PrinterApp.DropOperators("001|Ann O'Neil|RF1\r\n002|Bob|RF2\r\n");
                app.Scan("RFX\r\n");
                app.WaitFor("Opt:  Unknown\n|\x20\n|\x20\n|\x20\n| Please send data again\n| from Grader PC first!");
                Assert.False(File.Exists(PrinterApp.AppPath + "ValtatiaOperatorList.txt"));
                // Both records are expected stored in file order, with the apostrophe in the name
                // kept as is.
                Assert.Equal(new[] { "001|Ann O'Neil|RF1", "002|Bob|RF2" }, PrinterApp.Query("SELECT OperatorCode, OperatorName, OperatorRFIDCode FROM Operators ORDER BY RecordID"));

                app.Scan("RF1\r\n");
                // A known badge shows code and name joined by a hyphen, then the product prompt
                // with a countdown starting at 5 seconds.
                app.WaitFor("Opt:  001-Ann O'Neil");
                app.WaitFor("Please select a Product!\n| Exiting in 5 secs");
            }
        }

        /// <summary>
        /// After the left key the product is shown and the operator is dropped, so the test scans
        /// the second badge before pressing right. The left product's 34-character name is expected
        /// cut after 23 characters, with its last 11 on the next line, and its carton size is the
        /// record's fifth field. The right product's short name leaves the second line empty, and
        /// its fifth field is 0.
        /// </summary>
        [Fact]
        public void LeftAndRightKeysShowTheChosenProduct()
        {
            using (PrinterApp app = PrinterApp.WithOperator())
            {
                app.Key(13);
                app.WaitFor("Prod: GALA APPLE PREMIUM ORGA\n| NIC QUALITY\n| Carton size: 12");
                app.WaitFor("Please scan an Operator!");
                app.Scan("RF2\r\n");
                app.WaitFor("Please select a Product!");
                app.Key(14);
                app.WaitFor("Prod: PEAR\n|\x20\n| Carton size: 0");
            }
        }

        /// <summary>
        /// Prints one label per product, under different operators, and checks the label text, the
        /// files in the Transactions folder and the ProductTransactions rows. strBatch is the
        /// two-digit year followed by the day of the year padded to three digits, so day 5 gives
        /// 005.
        /// </summary>
        [Fact]
        public void TwoLabelsPrintWithTheirLayoutsAndTransactionRecords()
        {
            string strTransactions = PrinterApp.AppPath + "Transactions/";
            string strBatch = DateTime.Now.ToString("yy") + DateTime.Now.DayOfYear.ToString("000");
            using (PrinterApp app = PrinterApp.WithOperator())
            {
                app.Key(13);
                string strGeneric = app.Label();
                app.WaitFor("Please scan an Operator!");
                app.Scan("RF2\r\n");
                app.WaitFor("Please select a Product!");
                app.Key(14);
                string strColes = app.Label();
                app.WaitFor("Please scan an Operator!");

                // The barcode data must equal the human-readable line below with brackets and
                // spaces removed: the product's EAN, a date 7 days on (the record's ninth field),
                // the carton size as two digits and the serial number.
                Assert.Contains("Barcode EAN128 at 0,320 Rotate270 CenterLeft: 0119312345678901115" + DateTime.Now.AddDays(7).ToString("yyMMdd") + "301221" + "50000001", strGeneric);
                Assert.Contains(": (01) 1 9312345678901 1 (15) " + DateTime.Now.AddDays(7).ToString("yyMMdd") + " (30) 12 (21) 50000001", strGeneric);
                Assert.Contains(": COUNT: 12", strGeneric);
                Assert.Contains(": S/N: 50000001", strGeneric);
                // The first product's layout shows a picture and has no vendor or best-before
                // lines.
                Assert.Contains("Image at 310,10", strGeneric);
                Assert.DoesNotContain("VENDOR", strGeneric);
                Assert.DoesNotContain("BEST BEFORE", strGeneric);

                // For the second product, whose carton size is 0, the barcode carries 00 and the
                // count reads BULK PACK; its vendor is the record's twelfth field, and its
                // best-before date is 10 days on, its ninth field.
                Assert.Contains(": 0119312345678902815" + DateTime.Now.AddDays(10).ToString("yyMMdd") + "300021" + "50000002", strColes);
                Assert.Contains(": COUNT: BULK PACK", strColes);
                Assert.Contains(": VENDOR: V2", strColes);
                Assert.Contains(": PACKED ON: " + DateTime.Now.ToString("dd/MMM/yyyy"), strColes);
                Assert.Contains(": BEST BEFORE: " + DateTime.Now.AddDays(10).ToString("dd/MMM/yyyy"), strColes);
                Assert.DoesNotContain("Image", strColes);

                // Sorting the file contents puts the first label's record first, since both start
                // with the batch and then differ by serial number. Its fields are expected as
                // batch, serial, product, grade and operator codes, the list's eleventh and tenth
                // fields, a time, the days, a second time exactly that many days later, the lot
                // and the printer address.
                string[] astrRecords = Directory.GetFiles(strTransactions).Select(File.ReadAllText).OrderBy(s => s).ToArray();
                Assert.Equal(2, astrRecords.Length);
                string[] astrLeft = astrRecords[0].Split('|');
                Assert.Equal(new[] { strBatch, "50000001", "P1", "G1", "001", "GR1", "F1" }, astrLeft.Take(7));
                Assert.Equal(new[] { "7", "LOT1", "10.1.2.3" }, new[] { astrLeft[8], astrLeft[10], astrLeft[11] });
                Assert.Equal(DateTime.ParseExact(astrLeft[7], "dd/MM/yyyy HH:mm:ss", null).AddDays(7), DateTime.ParseExact(astrLeft[9], "dd/MM/yyyy HH:mm:ss", null));
                Assert.StartsWith(strBatch + "|50000002|P2|G2|002|GR2|F2|", astrRecords[1]);
                // Both transactions are expected stored in print order, each with PrintSuccess 1.
                Assert.Equal(new[] { "1|P1|1", "2|P2|1" }, PrinterApp.Query("SELECT RecordID, ProductCode, PrintSuccess FROM ProductTransactions ORDER BY RecordID"));
            }
        }

        /// <summary>
        /// Operators exist but no product list, so the first scan is refused with a product-list
        /// message; once the list is refreshed, the same badge is accepted. The test then waits
        /// through the countdown to 0, which must fit in WaitFor's 15 seconds, and expects the
        /// operator to be cleared and the badge prompt to return.
        /// </summary>
        [Fact]
        public void CountdownDropsTheOperatorAndNeedsAProductList()
        {
            PrinterApp.Clean();
            PrinterApp.DropOperators();
            using (PrinterApp app = new PrinterApp(false))
            {
                app.WaitFor("Please scan an Operator!");
                app.Scan("RF1\r\n");
                app.WaitFor("Opt:  Unknown\n|\x20\n|\x20\n|\x20\n| Product List not found!\n| Please send data again");

                PrinterApp.DropProducts();
                app.Key(10);
                app.WaitFor("Refreshed Successfully!");
                app.Scan("RF1\r\n");
                app.WaitFor("Opt:  001-Ann");
                app.WaitFor("Exiting in 0 secs");
                app.WaitFor("Opt:  Unknown\n|\x20\n|\x20\n|\x20\n| Please scan an Operator!");
            }
        }

        /// <summary>
        /// On a cleaned folder with no operator list and no badge scanned, key 16 still leads to
        /// the product prompt and key 13 prints. The label's packer ID is expected to be 0, and the
        /// newline checks that no digits follow.
        /// </summary>
        [Fact]
        public void FeedKeyPrintsForTheAdminOperator()
        {
            PrinterApp.Clean();
            PrinterApp.DropProducts();
            using (PrinterApp app = new PrinterApp(false))
            {
                app.WaitFor("Please scan an Operator!");
                app.Key(16);
                app.WaitFor("Please select a Product!");
                app.Key(13);
                Assert.Contains(": PACKER ID: 0\n", app.Label());
            }
        }

        /// <summary>
        /// Key 15 asks to exit. Left answers no and, as expected here, returns to the product
        /// prompt, and Exited(1) checks that the process still runs a second later. Right answers
        /// yes, and the process must end within 10 seconds, before Dispose signals its group.
        /// </summary>
        [Fact]
        public void UpAsksToExitLeftCancelsAndRightEndsTheProcess()
        {
            using (PrinterApp app = new PrinterApp())
            {
                app.WaitFor("Please scan an Operator!");
                app.Key(15);
                app.WaitFor("Exit Application?\n| Left: NO      Right: YES");
                app.Key(13);
                app.WaitFor("Please select a Product!");
                Assert.False(app.Exited(1));
                app.Key(15);
                app.WaitFor("Exit Application?");
                app.Key(14);
                app.WaitFor("Closing application...");
                Assert.True(app.Exited(10));
            }
        }
    }
}
