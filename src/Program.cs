/*
 * Runs a label printer's front panel. It draws a status screen, takes badge text and key markers
 * from a serial port and key presses from the keypad, and prints a carton label for one of two
 * products. Most work goes through one action timer: handlers set m_FormAction and enable it, and
 * its tick runs the chosen step once. Start-up loads settings, checks the databases and sets the
 * printer clock from a time server, and an operator lookup runs only once that clock was set.
 * After a known operator, a one-second timer waits for a left or right product choice and then
 * prints, recording each attempt as a database transaction that supplies the serial number. All
 * state lives in static fields shared by these handlers.
 */
using System;
using System.IO;
using Intermec.Printer;
using Intermec.Printer.UI;
using System.Data;
using System.Collections.Generic;
using Valtatia.PCSPrinterInterface.Classes;
using Valtatia.PCSPrinterInterface.Databases;
using System.Threading;
using System.Xml.Serialization;
using System.Text.RegularExpressions;

namespace Valtatia.PCSPrinterInterface
{
    /// <summary>
    /// Holds the whole application as static members: display items, timers, printer and serial
    /// objects, and the product, operator and label values the handlers below read and write. A
    /// value written by one handler is what the next handler reads.
    /// </summary>
    class Program
    {

        /// <summary>
        /// Status and prompt texts for the screen. The title constant is drawn once in IniLayouts,
        /// and the others are assigned to the operator and status lines as the state changes.
        /// </summary>
        private const String APP_NAME_VERSION                       = "Valtatia PCS Printer 1.9";
        private const String PLEASE_SCAN_OPERATOR                   = "Please scan an Operator!";
        private const String PLEASE_SELECT_PRODUCT                  = "Please select a Product!";
        private const String OPERATOR_UNKNOWN                       = "Opt:  Unknown";
        private const String LOADING_OPERATOR                       = "Loading Operator...";
        private const String LOADING_DATA                           = "Loading Data!";
        private const String PLEASE_WAIT                            = "Please Wait...";
        private const String DATA_REFRESHED                         = "Refreshed Successfully!";
        private const String PRINT_LABEL                            = "Printing Label...";
        private const String PRESS_FEED_TO_PRINT                    = "Press Feed to Print Label";
        private const String PRODUCT_LIST_NOT_FOUND                 = "Product List not found!";
        private const String PLEASE_SEND_DATA1                      = "Please send data again";
        private const String PLEASE_SEND_DATA2                      = "from Grader PC first!";
        private const String PRESS_MIDDLE_BUTTON1                   = "Press middle button";
        private const String PRESS_MIDDLE_BUTTON2                   = "to refresh data!";
        private const String PRESS_DOWN_BUTTON                      = "Press Arrow Down button!";
        private const String DATE_TIME_NOT_DETECTED                 = "Datetime not detected!";
        private const String REFRESH_DATA                           = "Refreshing Data!";

        /// <summary>
        /// Loaded by the LoadData action from the settings file. RefreshDateTime reads the time
        /// server address and port from it, so a clock refresh before LoadData has run throws and
        /// lands in its not-detected branch.
        /// </summary>
        private static Classes.clsSettings m_AppSettings;

        /// <summary>
        /// Created in Main before the layout so that SetPrinterDatetime can write the clock during
        /// the first LoadData action. SetPrinterDatetime skips the write when this field is null.
        /// </summary>
        private static Configuration m_printerConfig;
        private static PrintControl m_printControl;
        private static Drawing m_drawingLabel;
        private static Canvas m_canvas;
        private static Keypad m_keypad;
        /// <summary>
        /// Screen lines from top to bottom: title, operator, two description lines, carton size and
        /// two status lines. Handlers change only their Data text, and the positions are fixed in
        /// IniLayouts.
        /// </summary>
        private static Canvas.Text m_txtTitle,m_txtOperatorLine,m_txtDescLine1,m_txtDescLine2,m_txtCartonSizeLine,m_txtOtherLine1,m_txtOtherLine2;
        private static Canvas.Line m_line1,m_line2;
        /// <summary>
        /// Set from DateTime.Now in PrintCartonLabel. The label builders and the transaction record
        /// read it after that, so it holds the most recent print's time.
        /// </summary>
        private static DateTime m_dtSelectedProductPackedOn;
        /// <summary>
        /// The packed-on time plus the product offset in days. It is formatted yyMMdd for the
        /// barcode and dd/MMM/yyyy on the second label layout.
        /// </summary>
        private static DateTime m_dtSelectedProductBestBefore;
        /// <summary>
        /// Left product values. RefreshProductList fills them from the first 14 fields of the
        /// import file or from the Left columns of the first database row, and key code 13 copies
        /// them to the selected fields.
        /// </summary>
        private static string m_strLeftProductCode = "", m_strLeftProductEANBarcode= "", m_strLeftProductDescription= "", m_strLeftProductDescription2= "", m_strLeftProductCartonSize= "", m_strLeftProductMSAGrade= "", m_strLeftProductGradeCode= "", m_strLeftProductGradeDescription= "", m_strLeftProductOffset= "", m_strLeftProductFieldID= "", m_strLeftProductGrowerID= "", m_strLeftProductVendorID= "", m_strLeftProductLotNo= "", m_strLeftProductLabelName= "";
        /// <summary>
        /// Right product values. They come from fields 15 to 28 of the import file or from the
        /// Right columns, and key code 14 copies them to the selected fields.
        /// </summary>
        private static string m_strRightProductCode = "", m_strRightProductEANBarcode = "", m_strRightProductDescription = "", m_strRightProductDescription2 = "", m_strRightProductCartonSize = "", m_strRightProductMSAGrade = "", m_strRightProductGradeCode = "", m_strRightProductGradeDescription = "", m_strRightProductOffset = "", m_strRightProductFieldID = "", m_strRightProductGrowerID = "", m_strRightProductVendorID = "", m_strRightProductLotNo = "", m_strRightProductLabelName = "";
        /// <summary>
        /// The product chosen for printing. SelectProduct fills it; PrintCartonLabel and
        /// SelectOperator clear the code, description and carton size. An empty description is what
        /// the waiting timer reads as no choice yet.
        /// </summary>
        private static string m_strSelectedProductCode = "", m_strSelectedProductEANBarcode = "", m_strSelectedProductDescription = "", m_strSelectedProductDescription2 = "", m_strSelectedProductCartonSize = "", m_strSelectedProductMSAGrade = "", m_strSelectedProductGradeCode = "", m_strSelectedProductGradeDescription = "", m_strSelectedProductOffset = "", m_strSelectedProductGrowerID = "", m_strSelectedProductFieldID = "", m_strSelectedProductLotNo = "", m_strSelectedProductLabelName = "", m_strSelectedProductVendorID = "";
        /// <summary>
        /// Values derived for printing. RefreshProductList sets the serial number prefix from the
        /// printer number, and PrintCartonLabel rebuilds the other four for each label.
        /// </summary>
        private static string m_strSelectedProductEAN128Code = "", m_strSelectedProductEAN128CodeGeneric = "", m_strSelectedProductSerialNumber = "", m_strSelectedProductSerialNumberPrefix = "", m_strSelectedProductBatchNo = "";
        /// <summary>
        /// Date and time strings for the printer clock, set by RefreshDateTime or from the import
        /// file. The printer number and IP address come from the product data, and the IP address
        /// is written into each transaction file.
        /// </summary>
        private static string m_strTodayDate, m_strTodayTime, m_strPrinterNo="", m_strPrinterIPAddress="";
        /// <summary>
        /// Operator identity. The serial handler stores the raw badge text in the RFID field before
        /// a lookup. SelectOperator then replaces all three fields with the stored values or clears
        /// them, and an empty name makes PrintCartonLabel refuse to print.
        /// </summary>
        private static string m_strOperatorCode = "", m_strOperatorName = "", m_strOperatorRFID = "";
        /// <summary>
        /// Hand-off flag. The serial handler sets it, and the operator-detect timer clears it and
        /// queues the ScanOperator action.
        /// </summary>
        private static bool m_blnReloadOperator = false;
        /// <summary>
        /// While this is true, new badge scans are ignored. An accepted scan sets it, as does each
        /// waiting tick that has a product list. It is cleared when the operator is unknown, the
        /// clock is not set, a product is chosen, the list is missing or the wait times out.
        /// </summary>
        private static bool m_blnWaitForPrintingLabel = false;
        /// <summary>
        /// True only after a time server reply with a year of 2018 or later was passed to
        /// SetPrinterDatetime. While it is false, ScanOperator shows the not-detected prompt and
        /// the feed key is ignored.
        /// </summary>
        private static bool m_blnPrinterDateTimeUpdated = false;
        /// <summary>
        /// Set by RefreshProductList when product data came from the file or the database. When it
        /// is false, the waiting timer ends the wait at once with a not-found message.
        /// </summary>
        private static bool m_blnProductListExisting = false;
        /// <summary>
        /// Records which side SelectProduct last chose: true for key code 13 and false for 14.
        /// </summary>
        private static bool m_blnLeftProduct = false;
        /// <summary>
        /// Set when the exit question is shown. While it is true, the left key cancels and the
        /// right key closes instead of selecting a product. Each waiting-timer tick clears it.
        /// </summary>
        private static bool m_blnAskedForExiting = false;
        /// <summary>
        /// The countdown limit and the current count for the waiting timer. With a limit of 5, the
        /// wait ends on the tick where the count reaches 6.
        /// </summary>
        private static int m_intTotalSecondsWaitForProduct = 5;
        private static int m_intCurrTimeoutSecond = 0;
        /// <summary>
        /// The step the action timer runs on its next tick. Callers set it and then enable the
        /// timer; if two requests arrive before a tick, only the last one runs.
        /// </summary>
        private static FromAction m_FormAction = FromAction.LoadData;
        /// <summary>
        /// Steps the action timer can run. Each value maps to one case in m_tmrAction_TimerHandler.
        /// </summary>
        public enum FromAction : int { LoadData = 0, ScanOperator = 1, PrintLabel = 2, RefreshDatetime = 3, RefreshData = 4,ExitApp=5 };
        /// <summary>
        /// Single-shot dispatcher: on each tick it disables itself and runs m_FormAction once.
        /// </summary>
        private static Canvas.Timer m_tmrAction = new Canvas.Timer();
        /// <summary>
        /// Polls every 100 ms for a badge flagged by the serial handler.
        /// </summary>
        private static Canvas.Timer m_tmrDetectOperator = new Canvas.Timer();
        /// <summary>
        /// Ticks once a second while waiting for a product choice after an operator is identified.
        /// </summary>
        private static Canvas.Timer m_tmrWaitingForProduct = new Canvas.Timer();
        /// <summary>
        /// Runs the serial monitor's watchdog every 100 ms.
        /// </summary>
        private static Canvas.Timer m_tmrCOMWatchdog = new Canvas.Timer();
        private static Classes.clsMonitorUSB m_MonitorUSB;
        /// <summary>
        /// Serial reader on /dev/ttyS0. Its DataReceived event delivers both badge text and keypad
        /// markers.
        /// </summary>
        private static Classes.clsMonitorCOM m_MonitorCOM;
        /// <summary>
        /// Marker strings for the left and right keys. Serial data that contains either one is
        /// handled as that key press rather than as a badge.
        /// </summary>
        private const string LEFT_KEYPAD                            = "!!01##";
        private const string RIGHT_KEYPAD                           = "!!02##";



        /// <summary>
        /// Builds the screen, wires the keypad, timers and serial monitor, queues the LoadData
        /// action and then runs the canvas loop, so this method returns only when the loop ends.
        /// The status lines show the loading prompt before Run, and the action timer's first tick
        /// does the loading.
        /// </summary>
        private static void IniLayouts()
        {
            m_canvas = new Canvas();

            Color White = new Color(255,255,255, 255);
            Color Black = new Color(0, 0, 0, 255);
            int fontSizeInf = 26;
            string fontName = "Univers";
            Color penColor = White;
            // Add a Rectangle
            Canvas.Rectangle rect = new Canvas.Rectangle(0, 0, m_canvas.Width, m_canvas.Height, Black);
            // The black background covers the whole canvas and is added first, so the white text
            // and lines are drawn on top of it.
            m_canvas += rect;

            // Add Title
            m_txtTitle = new Canvas.Text(10, 0, APP_NAME_VERSION, "Univers Bold", 28, penColor);
            m_canvas += m_txtTitle;

            m_line1 = new Canvas.Line(0, 50, m_canvas.Width, 50, penColor);
            m_canvas += m_line1;

            // From here the text lines step down 30 units each (45, 75, 105, 135), then continue
            // at 170 and 200 below the second separator at 175.
            m_txtOperatorLine = new Canvas.Text(10, 45, "", fontName, fontSizeInf, penColor);
            m_canvas += m_txtOperatorLine;

            m_txtDescLine1 = new Canvas.Text(10, 75, "", fontName, fontSizeInf, penColor);
            m_canvas += m_txtDescLine1;

            m_txtDescLine2 = new Canvas.Text(10, 105, "", fontName, fontSizeInf, penColor);
            m_canvas += m_txtDescLine2;

            m_txtCartonSizeLine = new Canvas.Text(10, 135, "", fontName, fontSizeInf, penColor);
            m_canvas += m_txtCartonSizeLine;

            m_line2 = new Canvas.Line(0, 175, m_canvas.Width, 175, penColor);
            m_canvas += m_line2;

            m_txtOtherLine1 = new Canvas.Text(10, 170, "", fontName, fontSizeInf, penColor);
            m_canvas += m_txtOtherLine1;

            m_txtOtherLine2 = new Canvas.Text(10, 200, "", fontName, fontSizeInf, penColor);
            m_canvas += m_txtOtherLine2;

            m_keypad = new Keypad();
            // Only KeyUp is subscribed, so every key action is handled in m_keypad_KeyUp.
            m_keypad.KeyUp += new Keypad.KeyEventHandler(m_keypad_KeyUp);

            // Set timer 0.1 second to load data first then canvas will refresh
            m_tmrAction.Interval = 100;
            m_tmrAction.Tick     += new Canvas.TimerEventHandler(m_tmrAction_TimerHandler);

            // The operator-detect timer is started here and runs for the whole session until
            // ExitApp stops it.
            m_tmrDetectOperator.Interval = 100;
            m_tmrDetectOperator.Tick += new Canvas.TimerEventHandler(m_tmrDetectOperator_Tick);
            m_tmrDetectOperator.Start();

            // RFID
            m_MonitorCOM = new clsMonitorCOM("/dev/ttyS0");
            // Badge and marker text from the serial port arrives through this event. The handler
            // only stores values and sets flags, and the detect timer picks them up.
            m_MonitorCOM.DataReceived += new clsMonitorCOM.DataReceivedEventHandler(m_MonitorCOM_DataReceived);

            m_tmrCOMWatchdog.Interval = 100; // 100 mSec
            m_tmrCOMWatchdog.Tick     += new Canvas.TimerEventHandler(m_tmrCOMWatchdog_Tick);
            // The watchdog starts with the session; ExitApp stops it before closing the monitor.
            m_tmrCOMWatchdog.Enabled  = true;

            // The waiting timer is configured but not started here. SelectOperator and the feed
            // key enable it.
            m_tmrWaitingForProduct.Interval = 1000; // 1 Sec
            m_tmrWaitingForProduct.Tick     += new Canvas.TimerEventHandler(m_tmrWaitingForProduct_Tick);

            // The loading prompt is shown first and the action timer is enabled with LoadData, so
            // settings, databases and the clock are handled on its first tick.
            m_txtOtherLine1.Data    = LOADING_DATA;
            m_txtOtherLine2.Data    = PLEASE_WAIT;
            m_FormAction            = FromAction.LoadData;
            m_tmrAction.Enabled     = true;

            // The print control and the label drawing last for the whole session. PrintCartonLabel
            // reuses the same drawing for every label, and ExitApp disposes both.
            m_printControl = new PrintControl();
            m_drawingLabel = new Drawing();


            // Run drives the screen, keypad and timers. The lines after it execute once the loop
            // ends, normally after ExitApp calls m_canvas.Exit.
            m_canvas.Run();

            // Shut off the canvas and Keypad
            m_canvas.Dispose();
            m_keypad.Dispose();
        }

        static void m_keypad_KeyDown(object sender, Keypad.KeyEventArgs e)
        {
        }

        /// <summary>
        /// Stops and disposes every timer, closes the serial monitor, disposes the printer objects
        /// and then exits the canvas loop, which lets IniLayouts finish. An exception stops the
        /// sequence at that point and shows its message on the first status line; the method
        /// returns true in both cases.
        /// </summary>
        private static bool ExitApp()
        {
            try
            {
                // The watchdog timer is stopped before the monitor is closed further down, so no
                // watchdog check runs against a closed monitor.
                if (m_tmrCOMWatchdog != null)
                {
                    m_tmrCOMWatchdog.Stop();
                    m_tmrCOMWatchdog.Dispose();
                }

                if (m_tmrDetectOperator != null)
                {
                    m_tmrDetectOperator.Stop();
                    m_tmrDetectOperator.Dispose();
                }

                if (m_tmrWaitingForProduct!=null)
                {
                    m_tmrWaitingForProduct.Stop();
                    m_tmrWaitingForProduct.Dispose();

                   
                }

                // The field is set to null after Close, so a later pass through this method skips
                // it.
                if (m_MonitorCOM != null)
                {
                    m_MonitorCOM.Close();
                    m_MonitorCOM = null;
                }

                // ExitApp itself runs from this timer's tick, so stopping it here only prevents
                // further ticks.
                if (m_tmrAction != null)
                {
                    m_tmrAction.Stop();
                    m_tmrAction.Dispose();
                }

                if (m_printControl != null)
                {
                    m_printControl.Dispose();
                }

                if (m_drawingLabel != null)
                {
                    m_drawingLabel.Dispose();
                }

                if (m_printerConfig != null)
                {
                    m_printerConfig.Dispose();
                }

                // Exit comes last, so the canvas loop ends only after all other resources are
                // released.
                if (m_canvas != null)
                {
                    m_canvas.Exit();
                }

            }
            catch (Exception ex)
            {
                m_txtOtherLine1.Data = ex.Message;
            }

            return true;
        }

        /// <summary>
        /// Asks the configured time server for the current time. When the reply is plausible, it
        /// writes the time to the printer clock and moves the screen to the scan prompt. A reply
        /// year before 2018, or any exception from the request or the settings, leaves
        /// m_blnPrinterDateTimeUpdated false and shows the not-detected prompt, which blocks
        /// operator lookups until a refresh succeeds.
        /// </summary>
        private static void RefreshDateTime()
        {
            try
            {
                DateTime dt = clsMethods.GetServerTime(m_AppSettings.TimeServerIpAddress, m_AppSettings.TimeServerPort);

                // Any reply with a year below 2018 is treated as no valid time, and the clock is
                // left alone.
                if (dt.Year < 2018)
                {
                    m_txtOtherLine1.Data = DATE_TIME_NOT_DETECTED;
                    m_txtOtherLine2.Data = PRESS_MIDDLE_BUTTON1;
                    m_blnPrinterDateTimeUpdated = false;
                }
                else
                {
                    // The date is formatted dd/MM/yyyy and the time HH:mm, the forms
                    // SetPrinterDatetime passes to the printer's General Date and Time parameters.
                    // For example, 9:05 in the evening becomes 21:05.
                    m_strTodayDate = dt.ToString("dd/MM/yyyy");
                    m_strTodayTime = dt.ToString("HH:mm");
                    // The flag is set only after the printer write returns. If SetPrinterDatetime
                    // throws, the catch below leaves it false.
                    SetPrinterDatetime();

                    m_blnPrinterDateTimeUpdated = true;

                    m_txtOtherLine1.Data = PLEASE_SCAN_OPERATOR;
                    m_txtOtherLine2.Data = "";
                }
            }
            catch (Exception)
            {
                m_txtOtherLine1.Data = DATE_TIME_NOT_DETECTED;
                m_txtOtherLine2.Data = PRESS_MIDDLE_BUTTON1;
                m_blnPrinterDateTimeUpdated = false;
            }
        }

        /// <summary>
        /// Imports ValtatiaProductList.txt if it is present and then deletes it. After deletion,
        /// the database copy is the source. The file is one pipe-separated record with 32 fields in
        /// a fixed order: 14 fields for the left product, 14 for the right product, then date,
        /// time, printer number and printer IP. The order must match the assignments below exactly.
        /// </summary>
        private static void RefreshProductList()
        {
            // Cleared first, so it ends true only if this call loaded a full record from the file
            // or found a database row.
            m_blnProductListExisting = false;
            if (File.Exists(clsDeclaration.g_strProductListFilePath))
            {
                using (StreamReader sr = new StreamReader(clsDeclaration.g_strProductListFilePath))
                {
                    string strProducts = sr.ReadToEnd();

                    // The whole file is split as one record. Fields past index 31 are ignored, and
                    // Trim removes a trailing line break on the last field used.
                    string[] strDataArray = strProducts.Split('|');
                    // The indices are read straight through up to index 31, so a record is taken
                    // only when it has all 32 fields.
                    if (strDataArray.Length >= 32)
                    {
                        int i = 0;
                        // Each field has double quotes removed and is trimmed. Because i advances
                        // once per field, inserting a field here shifts every later assignment.
                        m_strLeftProductCode                = clsMethods.RemoveDoubleQuotes(strDataArray[i]).Trim(); i++;
                        m_strLeftProductEANBarcode          = clsMethods.RemoveDoubleQuotes(strDataArray[i]).Trim(); i++;
                        m_strLeftProductDescription         = clsMethods.RemoveDoubleQuotes(strDataArray[i]).Trim(); i++;
                        m_strLeftProductDescription2        = clsMethods.RemoveDoubleQuotes(strDataArray[i]).Trim(); i++;
                        m_strLeftProductCartonSize          = clsMethods.RemoveDoubleQuotes(strDataArray[i]).Trim(); i++;
                        m_strLeftProductMSAGrade            = clsMethods.RemoveDoubleQuotes(strDataArray[i]).Trim(); i++;
                        m_strLeftProductGradeCode           = clsMethods.RemoveDoubleQuotes(strDataArray[i]).Trim(); i++;
                        m_strLeftProductGradeDescription    = clsMethods.RemoveDoubleQuotes(strDataArray[i]).Trim(); i++;
                        m_strLeftProductOffset              = clsMethods.RemoveDoubleQuotes(strDataArray[i]).Trim(); i++;
                        m_strLeftProductFieldID             = clsMethods.RemoveDoubleQuotes(strDataArray[i]).Trim(); i++;
                        m_strLeftProductGrowerID            = clsMethods.RemoveDoubleQuotes(strDataArray[i]).Trim(); i++;
                        m_strLeftProductVendorID            = clsMethods.RemoveDoubleQuotes(strDataArray[i]).Trim(); i++;
                        m_strLeftProductLotNo               = clsMethods.RemoveDoubleQuotes(strDataArray[i]).Trim(); i++;
                        m_strLeftProductLabelName           = clsMethods.RemoveDoubleQuotes(strDataArray[i]).Trim(); i++;

                        m_strRightProductCode               = clsMethods.RemoveDoubleQuotes(strDataArray[i]).Trim(); i++;
                        m_strRightProductEANBarcode         = clsMethods.RemoveDoubleQuotes(strDataArray[i]).Trim(); i++;
                        m_strRightProductDescription        = clsMethods.RemoveDoubleQuotes(strDataArray[i]).Trim(); i++;
                        m_strRightProductDescription2       = clsMethods.RemoveDoubleQuotes(strDataArray[i]).Trim(); i++;
                        m_strRightProductCartonSize         = clsMethods.RemoveDoubleQuotes(strDataArray[i]).Trim(); i++;
                        m_strRightProductMSAGrade           = clsMethods.RemoveDoubleQuotes(strDataArray[i]).Trim(); i++;
                        m_strRightProductGradeCode          = clsMethods.RemoveDoubleQuotes(strDataArray[i]).Trim(); i++;
                        m_strRightProductGradeDescription   = clsMethods.RemoveDoubleQuotes(strDataArray[i]).Trim(); i++;
                        m_strRightProductOffset             = clsMethods.RemoveDoubleQuotes(strDataArray[i]).Trim(); i++;
                        m_strRightProductFieldID            = clsMethods.RemoveDoubleQuotes(strDataArray[i]).Trim(); i++;
                        m_strRightProductGrowerID           = clsMethods.RemoveDoubleQuotes(strDataArray[i]).Trim(); i++;
                        m_strRightProductVendorID           = clsMethods.RemoveDoubleQuotes(strDataArray[i]).Trim(); i++;
                        m_strRightProductLotNo              = clsMethods.RemoveDoubleQuotes(strDataArray[i]).Trim(); i++;
                        m_strRightProductLabelName          = clsMethods.RemoveDoubleQuotes(strDataArray[i]).Trim(); i++;

                        // The 29th and 30th fields replace the date and time strings. This does
                        // not write the printer clock; only RefreshDateTime does that, through
                        // SetPrinterDatetime.
                        m_strTodayDate = clsMethods.RemoveDoubleQuotes(strDataArray[i]).Trim(); i++;
                        m_strTodayTime = clsMethods.RemoveDoubleQuotes(strDataArray[i]).Trim(); i++;

                        m_strPrinterNo = clsMethods.RemoveDoubleQuotes(strDataArray[i]).Trim(); i++;
                        m_strPrinterIPAddress = clsMethods.RemoveDoubleQuotes(strDataArray[i]).Trim(); i++;

                        // The stored products are replaced only when a full record was read, so a
                        // short file leaves the database unchanged and the flag false.
                        m_blnProductListExisting = true;
                        clsDBMethods.DeleteAllProducts();
                        // One row holds both products plus the printer number and IP address. The
                        // date and time fields are not stored, so the database fallback below
                        // leaves the date and time strings as they are.
                        clsDBMethods.InsertProducts(
                                                        m_strLeftProductCode            ,
                                                            m_strLeftProductEANBarcode       ,
                                                            m_strLeftProductDescription      ,
                                                            m_strLeftProductDescription2     ,
                                                            m_strLeftProductCartonSize       ,
                                                            m_strLeftProductMSAGrade         ,
                                                            m_strLeftProductGradeCode        ,
                                                            m_strLeftProductGradeDescription ,
                                                            m_strLeftProductOffset           ,
                                                            m_strLeftProductFieldID          ,
                                                            m_strLeftProductGrowerID         ,
                                                            m_strLeftProductVendorID         ,
                                                            m_strLeftProductLotNo            ,
                                                            m_strLeftProductLabelName        ,

                                                            m_strRightProductCode            ,
                                                            m_strRightProductEANBarcode       ,
                                                            m_strRightProductDescription      ,
                                                            m_strRightProductDescription2     ,
                                                            m_strRightProductCartonSize       ,
                                                            m_strRightProductMSAGrade         ,
                                                            m_strRightProductGradeCode        ,
                                                            m_strRightProductGradeDescription ,
                                                            m_strRightProductOffset           ,
                                                            m_strRightProductFieldID          ,
                                                            m_strRightProductGrowerID         ,
                                                            m_strRightProductVendorID         ,
                                                            m_strRightProductLotNo            ,
                                                            m_strRightProductLabelName        ,

                                                        m_strPrinterNo,
                                                        m_strPrinterIPAddress
                                                     );

                         }

                        sr.Dispose();
                        sr.Close();
                    }

                // The file is deleted even when it held fewer than 32 fields. Such a file is
                // discarded without touching the database, and the next refresh falls back to the
                // stored row.
                clsMethods.DeleteFile(clsDeclaration.g_strProductListFilePath);
            }
            else
            {
                // The flag was cleared at the top, so this fallback runs on every call that finds
                // no file.
                if (!m_blnProductListExisting)
                {
                    // Only the first row is read. With no rows, the product fields keep their
                    // current values and the flag stays false.
                    DataTable dt = clsDBMethods.GetProducts();
                    if (dt.Rows.Count > 0)
                    {
                        m_strLeftProductCode                = dt.Rows[0]["LeftProductCode"].ToString();
                        m_strLeftProductEANBarcode          = dt.Rows[0]["LeftProductEANBarcode"].ToString();
                        m_strLeftProductDescription         = dt.Rows[0]["LeftProductDescription"].ToString();
                        m_strLeftProductDescription2        = dt.Rows[0]["LeftProductDescription2"].ToString();
                        m_strLeftProductCartonSize          = dt.Rows[0]["LeftProductCartonSize"].ToString();
                        m_strLeftProductMSAGrade            = dt.Rows[0]["LeftProductMSAGrade"].ToString();
                        m_strLeftProductGradeCode           = dt.Rows[0]["LeftProductGradeCode"].ToString();
                        m_strLeftProductGradeDescription    = dt.Rows[0]["LeftProductGradeDescription"].ToString();
                        m_strLeftProductOffset              = dt.Rows[0]["LeftProductOffset"].ToString();
                        m_strLeftProductFieldID             = dt.Rows[0]["LeftProductFieldID"].ToString();
                        m_strLeftProductGrowerID            = dt.Rows[0]["LeftProductGrowerID"].ToString();
                        m_strLeftProductVendorID            = dt.Rows[0]["LeftProductVendorID"].ToString();
                        m_strLeftProductLotNo               = dt.Rows[0]["LeftProductLotNo"].ToString();
                        m_strLeftProductLabelName           = dt.Rows[0]["LeftProductLabelName"].ToString();

                        m_strRightProductCode               = dt.Rows[0]["RightProductCode"].ToString();
                        m_strRightProductEANBarcode         = dt.Rows[0]["RightProductEANBarcode"].ToString();
                        m_strRightProductDescription        = dt.Rows[0]["RightProductDescription"].ToString();
                        m_strRightProductDescription2       = dt.Rows[0]["RightProductDescription2"].ToString();
                        m_strRightProductCartonSize         = dt.Rows[0]["RightProductCartonSize"].ToString();
                        m_strRightProductMSAGrade           = dt.Rows[0]["RightProductMSAGrade"].ToString();
                        m_strRightProductGradeCode          = dt.Rows[0]["RightProductGradeCode"].ToString();
                        m_strRightProductGradeDescription   = dt.Rows[0]["RightProductGradeDescription"].ToString();
                        m_strRightProductOffset             = dt.Rows[0]["RightProductOffset"].ToString();
                        m_strRightProductFieldID            = dt.Rows[0]["RightProductFieldID"].ToString();
                        m_strRightProductGrowerID           = dt.Rows[0]["RightProductGrowerID"].ToString();
                        m_strRightProductVendorID           = dt.Rows[0]["RightProductVendorID"].ToString();
                        m_strRightProductLotNo              = dt.Rows[0]["RightProductLotNo"].ToString();
                        m_strRightProductLabelName          = dt.Rows[0]["RightProductLabelName"].ToString();

                        m_strPrinterNo                      = dt.Rows[0]["PrinterNo"].ToString();
                        m_strPrinterIPAddress               = dt.Rows[0]["PrinterIPAddress"].ToString();

                        m_blnProductListExisting = true;
                    }
                }
            }

            // Builds the serial number prefix from the printer number. A one-character number is
            // padded on the right with 0, and a longer one has 11 added first. For example, "5"
            // parsed as 5 gives "50", and "12" gives 12 + 11 = 23, so the prefix is "23". PadRight
            // never shortens, so 100 gives "111", a three-character prefix.
            int intPrinterNo = clsMethods.ParseInteger(m_strPrinterNo);
            if (m_strPrinterNo.Length > 1)
            {
                intPrinterNo = intPrinterNo + 11;
            }

            
            m_strSelectedProductSerialNumberPrefix = intPrinterNo.ToString().PadRight(2,'0');
        }

        /// <summary>
        /// Copies the left product (code 13) or the right product (code 14) into the selected
        /// fields and shows it on the screen. Any other code leaves the selection as it is and only
        /// redraws the current one.
        /// </summary>
        private static void SelectProduct(int intKeyCode)
        {
            switch (intKeyCode)
            {
                case 13:
                    m_blnLeftProduct = true;

                    m_strSelectedProductCode                = m_strLeftProductCode;
                    m_strSelectedProductEANBarcode          = m_strLeftProductEANBarcode;
                    m_strSelectedProductDescription         = m_strLeftProductDescription;
                    m_strSelectedProductDescription2        = m_strLeftProductDescription2;
                    m_strSelectedProductCartonSize          = m_strLeftProductCartonSize;
                    m_strSelectedProductMSAGrade            = m_strLeftProductMSAGrade;
                    m_strSelectedProductGradeCode           = m_strLeftProductGradeCode;
                    m_strSelectedProductGradeDescription    = m_strLeftProductGradeDescription;
                    m_strSelectedProductOffset              = m_strLeftProductOffset;
                    m_strSelectedProductGrowerID            = m_strLeftProductGrowerID;
                    m_strSelectedProductFieldID             = m_strLeftProductFieldID;
                    m_strSelectedProductVendorID            = m_strLeftProductVendorID;
                    m_strSelectedProductLotNo               = m_strLeftProductLotNo;
                    m_strSelectedProductLabelName          = m_strLeftProductLabelName;

                    break;
                case 14:
                    m_blnLeftProduct = false;

                    m_strSelectedProductCode = m_strRightProductCode;
                    m_strSelectedProductEANBarcode = m_strRightProductEANBarcode;
                    m_strSelectedProductDescription = m_strRightProductDescription;
                    m_strSelectedProductDescription2 = m_strRightProductDescription2;
                    m_strSelectedProductCartonSize = m_strRightProductCartonSize;
                    m_strSelectedProductMSAGrade = m_strRightProductMSAGrade;
                    m_strSelectedProductGradeCode = m_strRightProductGradeCode;
                    m_strSelectedProductGradeDescription = m_strRightProductGradeDescription;
                    m_strSelectedProductOffset = m_strRightProductOffset;
                    m_strSelectedProductGrowerID = m_strRightProductGrowerID;
                    m_strSelectedProductFieldID = m_strRightProductFieldID;
                    m_strSelectedProductVendorID = m_strRightProductVendorID;
                    m_strSelectedProductLotNo = m_strRightProductLotNo;
                    m_strSelectedProductLabelName = m_strRightProductLabelName;

                    break;
                default: break;
            }

            // The description is split by SplitStringByLength with a width of 23. Item 0 is read
            // without a count check and goes to the first line, item 1 goes to the second line if
            // present, and any further items are not displayed.
            List<string> strData = clsMethods.SplitStringByLength(m_strSelectedProductDescription, 23);

            m_txtDescLine1.Data     = "Prod: " + strData[0].Trim();
            if (strData.Count >= 2)
            {
                m_txtDescLine2.Data = strData[1].Trim();
            }
            else
            {
                m_txtDescLine2.Data = "";
            }
            m_txtCartonSizeLine.Data = "Carton size: " + m_strSelectedProductCartonSize;
        }
        
        /// <summary>
        /// Resolves the badge text in m_strOperatorRFID to an operator. When an operator import
        /// file exists, it replaces the whole Operators table with the file's lines, matches the
        /// badge while reading them and then deletes the file; otherwise it looks the badge up in
        /// the database. A match shows the operator and starts the product wait. No match clears
        /// the operator and releases the scan lock so another badge can be read.
        /// </summary>
        private static void SelectOperator()
        {
            // The previous product selection is cleared so a new operator must choose again; the
            // waiting timer treats the empty description as no choice.
            m_strSelectedProductCode            = "";
            m_strSelectedProductDescription     = "";
            m_strSelectedProductCartonSize      = "";
            m_txtCartonSizeLine.Data            = "";
            m_strSelectedProductDescription     = "";

            bool blnOperatorExisting            = false;
            if (File.Exists(clsDeclaration.g_strOperatorListFilePath))
            {
                using (StreamReader sr = new StreamReader(clsDeclaration.g_strOperatorListFilePath))
                {
                    string strOperators = sr.ReadToEnd();
                    // Lines are split on CRLF only, so a line ending in a bare LF stays joined to
                    // the next line and is parsed as one line.
                    string[] strOperatorArray = System.Text.RegularExpressions.Regex.Split(strOperators, "\r\n");

                    // Regex.Split returns at least one element, so this test passes for any
                    // existing file, and the table is emptied even when no line has three fields.
                    if (strOperatorArray.Length > 0)
                    {
                        clsDBMethods.DeleteAllOperators();

                        string strInsertSQL = "";
                        for (int i = 0; i < strOperatorArray.Length; i++)
                        {
                            string strOperator = strOperatorArray[i];
                            string[] strDataArray = strOperator.Split('|');

                            // Lines with fewer than three pipe-separated fields, such as an empty
                            // last line, are skipped. Fields after the third are ignored.
                            if (strDataArray.Length >= 3)
                            {
                                string strOperatorCode       = clsMethods.RemoveDoubleQuotes(strDataArray[0]).Trim();
                                string strOperatorName       = clsMethods.RemoveDoubleQuotes(strDataArray[1]).Trim();
                                string strOperatorRFID       = clsMethods.RemoveDoubleQuotes(strDataArray[2]).Trim();

                                // All inserts are gathered into one statement batch, with each
                                // value passed through SafeSqlLiteral, and the batch is sent in
                                // one call after the loop.
                                strInsertSQL += " INSERT INTO Operators(OperatorCode, OperatorName, OperatorRFIDCode)";
                                strInsertSQL += " VALUES('" + clsDBMethods.SafeSqlLiteral(strOperatorCode)  + "', '"  + clsDBMethods.SafeSqlLiteral(strOperatorName) + "', '" + clsDBMethods.SafeSqlLiteral(strOperatorRFID) + "'); ";

                                // Matching ignores case and surrounding spaces. If several lines
                                // carry the same badge, the last one wins, and its stored RFID
                                // replaces the raw scan.
                                if (strOperatorRFID.Trim().ToUpper() == m_strOperatorRFID.Trim().ToUpper())
                                {
                                    blnOperatorExisting = true;
                                    m_strOperatorCode = strOperatorCode;
                                    m_strOperatorName = strOperatorName;
                                    m_strOperatorRFID = strOperatorRFID;
                                }
                            }
                        }

                        if (strInsertSQL!="")
                        {
                            clsDBMethods.InsertOperatorBulk(strInsertSQL);
                        }
                    }
                }

                // The file is deleted after import, so later scans use the database branch.
                clsMethods.DeleteFile(clsDeclaration.g_strOperatorListFilePath);
            }
            else
            {
                // Looks up the raw badge text in the database; only the first returned row is
                // used.
                DataTable dt = clsDBMethods.SelectOperator(m_strOperatorRFID);
                if (dt.Rows.Count > 0)
                {
                    m_strOperatorCode = dt.Rows[0]["OperatorCode"].ToString();
                    m_strOperatorName = dt.Rows[0]["OperatorName"].ToString();
                    m_strOperatorRFID = dt.Rows[0]["OperatorRFIDCode"].ToString();

                    blnOperatorExisting = true;
                }
            }

            if (blnOperatorExisting)
            {
                m_txtOperatorLine.Data = "Opt:  " + m_strOperatorCode + "-" + m_strOperatorName;
                // Starting the waiting timer gives the operator the countdown to pick a product.
                // m_blnWaitForPrintingLabel stays true, so further badges are ignored until the
                // wait ends.
                m_tmrWaitingForProduct.Enabled = true;
            }
            else
            {
                m_strOperatorCode = "";
                m_strOperatorName = "";
                m_strOperatorRFID = "";
                m_txtOperatorLine.Data  = OPERATOR_UNKNOWN;
                m_txtOtherLine1.Data    = PLEASE_SEND_DATA1;
                m_txtOtherLine2.Data    = PLEASE_SEND_DATA2;
                // Releasing the lock lets the next badge scan start a new lookup.
                m_blnWaitForPrintingLabel = false;
            }
        }

        /// <summary>
        /// Builds the GS1-128 (EAN128) data and the label for the selected product. It records a
        /// transaction that supplies the serial number and prints one label, then writes a
        /// transaction file on success or marks the transaction as failed. Both the operator name
        /// and the product description must be set; otherwise only a prompt is shown. Whatever the
        /// print outcome, the selected product and its screen lines are cleared afterwards.
        /// </summary>
        private static void PrintCartonLabel()
        {
            if (m_strOperatorName=="")
            {
                m_txtOtherLine1.Data = "Please scan Operator first!";
            }
            else
            {
                if (m_strSelectedProductDescription == "")
                {
                    m_txtOtherLine1.Data = "Please select Product first!";
                }
                else
                {
                    // GTIN
                    string strEANCodes          = m_strSelectedProductEANBarcode;
                    // This indicator digit is placed before the EAN to form the GTIN under AI
                    // (01), and the check digit is computed over the joined string.
                    string strNumberSystemChar  = "1";

                    string strCheckDigit        = clsMethods.GetGTINCheckDigit(strNumberSystemChar + strEANCodes).ToString();
                    m_dtSelectedProductPackedOn = DateTime.Now;
                    // The offset is a number of whole days after today. int.Parse throws on a
                    // non-numeric or empty offset before the transaction insert, and the action
                    // timer's catch then shows the message.
                    m_dtSelectedProductBestBefore = DateTime.Now.AddDays(int.Parse(m_strSelectedProductOffset));

                    string strBestBefore        = m_dtSelectedProductBestBefore.ToString("yyMMdd");

                    // Carton Qty
                    string strCartonQty         = m_strSelectedProductCartonSize.PadLeft(2,'0');

                    // Production Run Day Number
                    m_strSelectedProductBatchNo = DateTime.Now.ToString("yy") + DateTime.Now.DayOfYear.ToString().PadLeft(3, '0');

                    // Serial Number
                    string strSerialNumber      = clsDBMethods.InsertProductTransactions(m_strSelectedProductCode,
                                                                                            clsMethods.ParseInteger(m_strSelectedProductCartonSize),
                                                                                            m_strOperatorCode,
                                                                                            "",
                                                                                            m_strSelectedProductBatchNo,
                                                                                            m_strSelectedProductGradeCode,
                                                                                            m_strSelectedProductGrowerID,
                                                                                            m_strSelectedProductFieldID,
                                                                                            m_strSelectedProductLotNo,
                                                                                            m_dtSelectedProductPackedOn,
                                                                                            clsMethods.ParseInteger(m_strSelectedProductOffset),
                                                                                            1,
                                                                                            "").ToString();

                    // The serial is the prefix from RefreshProductList followed by the transaction
                    // number from InsertProductTransactions, left-padded to six digits: prefix
                    // "50" and number 123 give "50000123". The batch number built above is the
                    // two-digit year plus the day of year padded to three digits, so day 36 ends
                    // in "036".
                    m_strSelectedProductSerialNumber= m_strSelectedProductSerialNumberPrefix + strSerialNumber.PadLeft(6, '0');

                    // The human-readable GS1 string carries AIs (01) GTIN, (15) best-before date,
                    // (30) count and (21) serial. The carton size is left-padded to two digits, so
                    // "6" gives "06" and "0" gives "00". The label builders strip brackets and
                    // spaces for the barcode, so "(30) 06 (21) 50000123" becomes "30062150000123".
                    m_strSelectedProductEAN128Code  = "(01) " + strNumberSystemChar + " " + strEANCodes + " " + strCheckDigit + " (15) " + strBestBefore + " (30) " + strCartonQty + " (21) " + m_strSelectedProductSerialNumber;
                    m_strSelectedProductEAN128CodeGeneric = "(01) " + strNumberSystemChar + " " + strEANCodes + " " + strCheckDigit + " (15) " + strBestBefore + " (30) " + strCartonQty + " (21) " + m_strSelectedProductSerialNumber;

                    // The label name from the product data picks the layout, ignoring case and
                    // surrounding spaces. Any name other than the two listed uses the generic
                    // layout.
                    switch (m_strSelectedProductLabelName.Trim().ToUpper())
                    {
                        case "GENERIC": CreateGenericLabel();
                            break;
                        case "COLES": CreateColesLabel();
                            break;
                        default: CreateGenericLabel();
                            break;
                    }



                    // Print
                    Intermec.Printer.State status = m_printControl.PrintFeed(m_drawingLabel, 1);
                    // A printer state of zero counts as success. Any other state is shown on the
                    // status lines and recorded against the transaction, with the serial number
                    // parsed back to its integer.
                    if (status == 0)
                    {
                        // The success record lists, pipe-separated and in this order: batch,
                        // serial, product code, grade code, operator code, grower, field,
                        // packed-on time, offset, best-before time, lot number and printer IP.
                        string strSeparator = "|";
                        string strData      = m_strSelectedProductBatchNo;
                        strData            += strSeparator + m_strSelectedProductSerialNumber;
                        strData            += strSeparator + m_strSelectedProductCode;
                        strData            += strSeparator + m_strSelectedProductGradeCode;
                        strData            += strSeparator + m_strOperatorCode;
                        strData            += strSeparator + m_strSelectedProductGrowerID;
                        strData            += strSeparator + m_strSelectedProductFieldID;
                        strData            += strSeparator + m_dtSelectedProductPackedOn.ToString("dd/MM/yyyy HH:mm:ss");
                        strData            += strSeparator + m_strSelectedProductOffset;
                        strData            += strSeparator + m_dtSelectedProductBestBefore.ToString("dd/MM/yyyy HH:mm:ss");
                        strData            += strSeparator + m_strSelectedProductLotNo;
                        strData            += strSeparator + m_strPrinterIPAddress;

                        // Each record goes into its own file named by a new GUID, so each print
                        // gets a distinct file name. CheckDir is called on the folder before
                        // writing.
                        string strFile      = clsDeclaration.g_strTransactionFolderPath + Guid.NewGuid() + ".txt";
                        clsMethods.CheckDir(clsDeclaration.g_strTransactionFolderPath);

                        clsMethods.CreateCSVFile(strData, strFile, false);

                        m_txtOtherLine1.Data = PLEASE_SCAN_OPERATOR;
                        m_txtOtherLine2.Data = "";
                    }
                    else
                    {
                        m_txtOtherLine1.Data = "Printer error:";
                        m_txtOtherLine2.Data = status.ToString();
                        clsDBMethods.UpadteProductTransactions(clsMethods.ParseInteger(strSerialNumber), 0, "Printer Error: " + status.ToString());
                    }

                    // These clears run after success and failure alike, so a retry needs a new
                    // product selection; the operator stays set.
                    m_txtDescLine1.Data = "";
                    m_txtDescLine2.Data = "";
                    m_txtCartonSizeLine.Data = "";

                    m_strSelectedProductCode            = "";
                    m_strSelectedProductDescription     = "";
                    m_strSelectedProductCartonSize      = "";
               
                }
            }
        }

        /// <summary>
        /// Writes the date and time strings to the printer's General Date and Time settings and
        /// then disposes m_printerConfig. It does nothing when the configuration was never created.
        /// </summary>
        private static void SetPrinterDatetime()
        {
            if (m_printerConfig != null)
            {
                m_printerConfig.SetParameter("System Settings,General,Date", m_strTodayDate);
                m_printerConfig.SetParameter("System Settings,General,Time", m_strTodayTime);
                m_printerConfig.Dispose();
            }
        }

        /// <summary>
        /// Answers No to a pending exit question and restores the product prompt; otherwise selects
        /// the left product. Both the keypad and the serial left marker arrive here.
        /// </summary>
        private static void LeftKeyPressed()
        {
            if (m_blnAskedForExiting)
            {
                m_txtOtherLine1.Data = PLEASE_SELECT_PRODUCT;
                m_txtOtherLine2.Data = "";
                m_blnAskedForExiting = false;
            }
            else
            {
                SelectProduct(13);
            }
        }

        /// <summary>
        /// Answers Yes to a pending exit question by queueing the ExitApp action; otherwise selects
        /// the right product.
        /// </summary>
        private static void RightKeyPressed()
        {
            if (m_blnAskedForExiting)
            {
                m_txtOtherLine1.Data = "Closing application...";
                m_txtOtherLine2.Data = "";
                m_FormAction = FromAction.ExitApp;
                m_tmrAction.Enabled = true;
            }
            else
            {
                SelectProduct(14);
            }
        }

        /// <summary>
        /// Redraws m_drawingLabel as the generic carton label: a rotated barcode with its readable
        /// text along one edge, three header lines, the product detail lines, an image and a
        /// storage line. A running vertical position, qrCodeHeight, starts at 600 and moves down
        /// after each line, so inserting or removing a line shifts every line below it.
        /// </summary>
        private static void CreateGenericLabel()
        {
            string fontName  = "Univers";
            string fontBrand = "Univers Bold";
            string fontBold  = "Univers Bold";

            int verticalV2 = 600;
            int horizontalM3 = 0;
            int horizontalM2 = 320;
            int headerHeight = 140;

            // The readable barcode text is placed 20 units past the 140-unit barcode height, at
            // 160.
            int horizontalM1 = headerHeight + 20;
            int horizontalF1V2 = 170;
            int horizontalF2V2 = 320;
            int qrCodeHeight = verticalV2;
            int separatorHeight = 35;

            string text = "";

            m_drawingLabel.PartialRendering = true;
            // Clear removes the previous label's items, which is needed because the same drawing
            // object is reused for every print.
            m_drawingLabel.Clear();

            //Barcode
            text = m_strSelectedProductEAN128CodeGeneric.Replace("(", "").Replace(")", "").Replace(" ", "");
            // The barcode data is the GS1 string with brackets and spaces removed. It is drawn
            // rotated 270 degrees with its own text disabled, and the bracketed form is drawn
            // separately below.
            Drawing.Barcode bCode = new Drawing.Barcode(horizontalM3,
                                                    horizontalM2,
                                                    "EAN128");
            bCode.BarWidthWide = 2;
            bCode.Direction = Drawing.Rotation.Rotate270;
            bCode.Height = headerHeight;
            bCode.Data = text;
            bCode.Text.Enabled = false;
            bCode.Alignment = Drawing.Alignment.CenterLeft;

            m_drawingLabel += bCode;

            //Train Display Number
            text = m_strSelectedProductEAN128CodeGeneric;
            // The bracketed GS1 text is rotated like the barcode so that it runs beside it.
            Drawing.Text hearderSide1 = new Drawing.Text(horizontalM1,
                                        horizontalM2,
                                        fontName);
            hearderSide1.PartialRendering = true;
            hearderSide1.Direction = Drawing.Rotation.Rotate270;
            hearderSide1.CharacterEncoding = CharacterEncoding.Windows_1252;
            hearderSide1.Alignment = Drawing.Alignment.BottomLeft;
            hearderSide1.Height = 7;
            hearderSide1.Slant = 0;
            hearderSide1.Data = text;

            m_drawingLabel += hearderSide1;

            // Company
            text = "EXAMPLE PRODUCE";
            // The header lines start at 600 and step down 40 then 30 units, giving 600, 560 and
            // 530.
            InsertLabelText(m_drawingLabel, horizontalF2V2, qrCodeHeight, text, fontBrand, 7, Drawing.Alignment.BottomLeft);
            qrCodeHeight = qrCodeHeight - 40;

            // Company address
            text = "1 Sample Street, Exampletown";
            InsertLabelText(m_drawingLabel, horizontalF2V2, qrCodeHeight, text, fontBrand, 7, Drawing.Alignment.BottomLeft);
            qrCodeHeight = qrCodeHeight - 30;

            // Company address 2
            text = "EXAMPLE STATE 0000";
            InsertLabelText(m_drawingLabel, horizontalF2V2, qrCodeHeight, text, fontBrand, 7, Drawing.Alignment.BottomLeft);
            // Two separator steps follow the header: 530 minus 35 twice puts the first product
            // line at 460.
            qrCodeHeight = qrCodeHeight - separatorHeight;

            qrCodeHeight = qrCodeHeight - separatorHeight;

            // Product Title
            text = "VARIETY: " + m_strSelectedProductDescription;
            // Product lines step down 35 each: variety 460, second description 425, grade 390,
            // count 355, batch 320, grower 285, field 250, packer 215 and serial 180.
            InsertLabelText(m_drawingLabel, horizontalF1V2, qrCodeHeight, text, fontName, 7, Drawing.Alignment.BottomMiddle);
            qrCodeHeight = qrCodeHeight - separatorHeight;

            text = m_strSelectedProductDescription2;
            InsertLabelText(m_drawingLabel, horizontalF1V2, qrCodeHeight, text, fontName, 7, Drawing.Alignment.BottomMiddle);
            qrCodeHeight = qrCodeHeight - separatorHeight;

            text = "GRADE: " + m_strSelectedProductGradeDescription;
            InsertLabelText(m_drawingLabel, horizontalF1V2, qrCodeHeight, text, fontName, 7, Drawing.Alignment.BottomMiddle);
            qrCodeHeight = qrCodeHeight - separatorHeight;

            // A carton size of exactly "0" prints as bulk pack, while the barcode still carries
            // "00" under AI (30).
            if (m_strSelectedProductCartonSize=="0")
            {
                text = "COUNT: BULK PACK";
            }
            else
            {
                text = "COUNT: " + m_strSelectedProductCartonSize;
            }
            InsertLabelText(m_drawingLabel, horizontalF1V2, qrCodeHeight, text, fontName, 7, Drawing.Alignment.BottomMiddle);
            qrCodeHeight = qrCodeHeight - separatorHeight;

            text = "BATCH NUMBER: " + m_strSelectedProductBatchNo;
            InsertLabelText(m_drawingLabel, horizontalF1V2, qrCodeHeight, text, fontName, 7, Drawing.Alignment.BottomMiddle);
            qrCodeHeight = qrCodeHeight - separatorHeight;

            text = "GROWER ID: " + m_strSelectedProductGrowerID;
            InsertLabelText(m_drawingLabel, horizontalF1V2, qrCodeHeight, text, fontName, 7, Drawing.Alignment.BottomMiddle);
            qrCodeHeight = qrCodeHeight - separatorHeight;

            text = "FIELD ID: " + m_strSelectedProductFieldID;
            InsertLabelText(m_drawingLabel, horizontalF1V2, qrCodeHeight, text, fontName, 7, Drawing.Alignment.BottomMiddle);
            qrCodeHeight = qrCodeHeight - separatorHeight;

            text = "PACKER ID: " + m_strOperatorCode;
            InsertLabelText(m_drawingLabel, horizontalF1V2, qrCodeHeight, text, fontName, 7, Drawing.Alignment.BottomMiddle);
            qrCodeHeight = qrCodeHeight - separatorHeight;

            text = "S/N: " + m_strSelectedProductSerialNumber;
            InsertLabelText(m_drawingLabel, horizontalF1V2, qrCodeHeight, text, fontName, 7, Drawing.Alignment.BottomMiddle);
            qrCodeHeight = qrCodeHeight - separatorHeight;

            // The image is placed at a fixed position, independent of the running line position.
            string strAusGrowthLogo = clsDeclaration.g_strAppPath + "Aus_Growth_Logo.bmp";
            Drawing.Image image = new Drawing.Image(310, 10, strAusGrowthLogo);
            m_drawingLabel += image;


            qrCodeHeight = qrCodeHeight - separatorHeight;

            text = "KEEP REFRIGERATED @ " + m_strSelectedProductMSAGrade + " DEG C";
            // The storage line is placed at a fixed position near the bottom rather than from
            // qrCodeHeight. The value of m_strSelectedProductMSAGrade fills the temperature.
            InsertLabelText(m_drawingLabel, 7, 15, text, fontBold, 6, Drawing.Alignment.BottomMiddle);
        }

        /// <summary>
        /// Builds the second layout, chosen by the other label name. It has the same barcode,
        /// header and product lines as the generic label, adds vendor, packed-on and best-before
        /// lines, and has no image. Its barcode reads m_strSelectedProductEAN128Code, which
        /// PrintCartonLabel builds from the same parts as the generic string.
        /// </summary>
        private static void CreateColesLabel()
        {
            string fontName  = "Univers";
            string fontBrand = "Univers Bold";
            string fontBold  = "Univers Bold";

            int verticalV2 = 600;
            int horizontalM3 = 0;
            int horizontalM2 = 320;
            int headerHeight = 140;

            int horizontalM1 = headerHeight + 20;
            int horizontalF1V2 = 170;
            int horizontalF2V2 = 320;
            int qrCodeHeight = verticalV2;
            int separatorHeight = 35;

            string text = "";

            m_drawingLabel.PartialRendering = true;
            m_drawingLabel.Clear();

            //Barcode
            text = m_strSelectedProductEAN128Code.Replace("(", "").Replace(")", "").Replace(" ", "");
            Drawing.Barcode bCode = new Drawing.Barcode(horizontalM3,
                                                    horizontalM2,
                                                    "EAN128");
            bCode.BarWidthWide = 2;
            bCode.Direction = Drawing.Rotation.Rotate270;
            bCode.Height = headerHeight;
            bCode.Data = text;
            bCode.Text.Enabled = false;
            bCode.Alignment = Drawing.Alignment.CenterLeft;

            m_drawingLabel += bCode;

            //Train Display Number
            text = m_strSelectedProductEAN128Code;
            Drawing.Text hearderSide1 = new Drawing.Text(horizontalM1,
                                        horizontalM2,
                                        fontName);
            hearderSide1.PartialRendering = true;
            hearderSide1.Direction = Drawing.Rotation.Rotate270;
            hearderSide1.CharacterEncoding = CharacterEncoding.Windows_1252;
            hearderSide1.Alignment = Drawing.Alignment.BottomLeft;
            hearderSide1.Height = 7;
            hearderSide1.Slant = 0;
            hearderSide1.Data = text;

            m_drawingLabel += hearderSide1;

            // Company
            text = "EXAMPLE PRODUCE";
            InsertLabelText(m_drawingLabel, horizontalF2V2, qrCodeHeight, text, fontBrand, 7, Drawing.Alignment.BottomLeft);
            qrCodeHeight = qrCodeHeight - 40;

            // Company address
            text = "1 Sample Street, Exampletown";
            InsertLabelText(m_drawingLabel, horizontalF2V2, qrCodeHeight, text, fontBrand, 7, Drawing.Alignment.BottomLeft);
            qrCodeHeight = qrCodeHeight - 30;

            // Company address 2
            text = "EXAMPLE STATE 0000";
            InsertLabelText(m_drawingLabel, horizontalF2V2, qrCodeHeight, text, fontBrand, 7, Drawing.Alignment.BottomLeft);
            qrCodeHeight = qrCodeHeight - separatorHeight;

            qrCodeHeight = qrCodeHeight - separatorHeight;

            // Product Title
            text = "VARIETY: " + m_strSelectedProductDescription;
            InsertLabelText(m_drawingLabel, horizontalF1V2, qrCodeHeight, text, fontName, 7, Drawing.Alignment.BottomMiddle);
            qrCodeHeight = qrCodeHeight - separatorHeight;

            text = m_strSelectedProductDescription2;
            InsertLabelText(m_drawingLabel, horizontalF1V2, qrCodeHeight, text, fontName, 7, Drawing.Alignment.BottomMiddle);
            qrCodeHeight = qrCodeHeight - separatorHeight;

            text = "GRADE: " + m_strSelectedProductGradeDescription;
            InsertLabelText(m_drawingLabel, horizontalF1V2, qrCodeHeight, text, fontName, 7, Drawing.Alignment.BottomMiddle);
            qrCodeHeight = qrCodeHeight - separatorHeight;

            if (m_strSelectedProductCartonSize == "0")
            {
                text = "COUNT: BULK PACK";
            }
            else
            {
                text = "COUNT: " + m_strSelectedProductCartonSize;
            }
            InsertLabelText(m_drawingLabel, horizontalF1V2, qrCodeHeight, text, fontName, 7, Drawing.Alignment.BottomMiddle);
            qrCodeHeight = qrCodeHeight - separatorHeight;

            text = "BATCH NUMBER: " + m_strSelectedProductBatchNo;
            InsertLabelText(m_drawingLabel, horizontalF1V2, qrCodeHeight, text, fontName, 7, Drawing.Alignment.BottomMiddle);
            qrCodeHeight = qrCodeHeight - separatorHeight;

            text = "GROWER ID: " + m_strSelectedProductGrowerID;
            InsertLabelText(m_drawingLabel, horizontalF1V2, qrCodeHeight, text, fontName, 7, Drawing.Alignment.BottomMiddle);
            qrCodeHeight = qrCodeHeight - separatorHeight;

            text = "FIELD ID: " + m_strSelectedProductFieldID;
            InsertLabelText(m_drawingLabel, horizontalF1V2, qrCodeHeight, text, fontName, 7, Drawing.Alignment.BottomMiddle);
            qrCodeHeight = qrCodeHeight - separatorHeight;

            text = "PACKER ID: " + m_strOperatorCode;
            InsertLabelText(m_drawingLabel, horizontalF1V2, qrCodeHeight, text, fontName, 7, Drawing.Alignment.BottomMiddle);
            qrCodeHeight = qrCodeHeight - separatorHeight;

            text = "S/N: " + m_strSelectedProductSerialNumber;
            InsertLabelText(m_drawingLabel, horizontalF1V2, qrCodeHeight, text, fontName, 7, Drawing.Alignment.BottomMiddle);
            qrCodeHeight = qrCodeHeight - separatorHeight;

            // The extra lines continue the 35-unit steps after the serial at 180: vendor 145,
            // packed on 110 and best before 75.
            text = "VENDOR: " + m_strSelectedProductVendorID;
            InsertLabelText(m_drawingLabel, horizontalF1V2, qrCodeHeight, text, fontName, 7, Drawing.Alignment.BottomMiddle);
            qrCodeHeight = qrCodeHeight - separatorHeight;

            // The dd/MMM/yyyy format writes the month as its abbreviated name in the current
            // culture.
            text = "PACKED ON: " + m_dtSelectedProductPackedOn.ToString("dd/MMM/yyyy");
            InsertLabelText(m_drawingLabel, horizontalF1V2, qrCodeHeight, text, fontName, 7, Drawing.Alignment.BottomMiddle);
            qrCodeHeight = qrCodeHeight - separatorHeight;

            text = "BEST BEFORE: " + m_dtSelectedProductBestBefore.ToString("dd/MMM/yyyy");
            InsertLabelText(m_drawingLabel, horizontalF1V2, qrCodeHeight, text, fontName, 7, Drawing.Alignment.BottomMiddle);
            qrCodeHeight = qrCodeHeight - separatorHeight;

            qrCodeHeight = qrCodeHeight - separatorHeight;

            text = "KEEP REFRIGERATED @ " + m_strSelectedProductMSAGrade + " DEG C";
            // Here the storage line sits at x 90, unlike the generic layout.
            InsertLabelText(m_drawingLabel, 90, 15, text, fontBold, 6, Drawing.Alignment.BottomMiddle);
        }

        /// <summary>
        /// Adds one unrotated text item to the given drawing.
        /// </summary>
        private static void InsertLabelText(Drawing drawingLabel, int intX, int intY, string strData, string strFontName= "Swiss 721 BT", int intFontSize = 7, Drawing.Alignment txtAlignment= Drawing.Alignment.BottomMiddle)
        {
            Drawing.Text labelText = new Drawing.Text(intX,
                                        intY,
                                        strFontName);
            // Rotation 0 is forced here, while the barcode and its readable text use 270.
            labelText.Direction = Drawing.Rotation.Rotate0;
            labelText.CharacterEncoding = CharacterEncoding.Windows_1252;
            labelText.Alignment = txtAlignment;
            // The size argument goes into Height; the callers here pass 6 or 7.
            labelText.Height = intFontSize;
            labelText.Slant = 0;
            labelText.Data = strData;

            drawingLabel += labelText;

        }

        /// <summary>
        /// Writes the drawing's item list to an XML file with XmlSerializer, in a form ImportXml
        /// can read back.
        /// </summary>
        private static void ExportXml(Drawing drawingLabel, string filename)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(List<Drawing.Base>));
            TextWriter writer = new StreamWriter(filename);
            serializer.Serialize(writer, drawingLabel.DrawingObjects);
            writer.Close();
        }

        /// <summary>
        /// Replaces the drawing's whole item list with the list read from an XML file written by
        /// ExportXml.
        /// </summary>
        private static void ImportXml(Drawing drawingLabel, string filename)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(List<Drawing.Base>));
            TextReader reader = new StreamReader(filename);
            // Prohibit makes the reader throw on any document type declaration, and a null
            // resolver means no external resource is loaded while reading.
            System.Xml.XmlReaderSettings xmlSettings = new System.Xml.XmlReaderSettings { DtdProcessing = System.Xml.DtdProcessing.Prohibit, XmlResolver = null };
            System.Xml.XmlReader xmlReader = System.Xml.XmlReader.Create(reader, xmlSettings);
            drawingLabel.DrawingObjects = (List<Drawing.Base>)serializer.Deserialize(xmlReader);
            reader.Close();
            reader.Dispose();
        }

        /// <summary>
        /// The configuration is created before the layout so that the clock can be set during the
        /// first load. An error during startup is written to the console, and the process exits
        /// with code 1.
        /// </summary>
        static int Main(string[] args)
        {
            Console.WriteLine("Start Application");

            try
            {
                m_printerConfig = new Configuration();
                // IniLayouts returns only after the canvas loop ends, so reaching the return of 0
                // means the session ended without an exception escaping. The key and action
                // handlers catch their own exceptions and show them on screen.
                IniLayouts();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return 1;
            }
            return 0;

        }

        /// <summary>
        /// Maps keypad codes to actions: 10 queues a data refresh, 13 and 14 go to the left and
        /// right handlers, 15 asks whether to exit, 16 starts a print cycle without a badge, and 11
        /// does nothing. Each handled key is logged to the console; an exception instead shows its
        /// message on the first status line.
        /// </summary>
        public static void m_keypad_KeyUp(object o, Keypad.KeyEventArgs evArgs)
        {
            try
            {
                int intKeyChar = (int)evArgs.KeyChar;
                switch (intKeyChar)
                {
                    case 11: // Down arrow
                        break;
                    case 10: // Middle Key - refresh data
                        m_txtOtherLine1.Data    = REFRESH_DATA;
                        m_txtOtherLine2.Data    = PLEASE_WAIT;
                        m_FormAction            = FromAction.RefreshData;
                        m_tmrAction.Enabled     = true;
                        break;
                    case 13: // Left Key
                        LeftKeyPressed();
                        break;
                    case 14: // Right Key
                        RightKeyPressed();
                        break;
                    case 15: // Up Key
                        // The exit question clears the product lines from the screen but not the
                        // selected product fields.
                        m_txtDescLine1.Data = "";
                        m_txtDescLine2.Data = "";
                        m_txtCartonSizeLine.Data = "";
                        m_txtOtherLine1.Data = "Exit Application?";
                        m_txtOtherLine2.Data = "Left: NO      Right: YES";
                        m_blnAskedForExiting = true;
                        break;
                    case 16: // Feed key
                        if (m_blnPrinterDateTimeUpdated)
                        {
                            // With the clock set, the feed key reloads product data, sets a fixed
                            // operator with code "0" and starts the waiting timer, so a product
                            // can be chosen and printed without a badge scan. Without the clock,
                            // the key is ignored.
                            RefreshProductList();
                            m_strOperatorName = "Valtatia Admin";
                            m_strOperatorCode = "0";
                            m_tmrWaitingForProduct.Enabled = true;
                        }
                        break;
                    default: break;
                }
                Console.WriteLine("Key code: " + intKeyChar.ToString());
            }
            catch (Exception exp)
            {
                m_txtOtherLine1.Data = exp.Message;
            }
        }

        /// <summary>
        /// Serial input arrives here. Keypad markers act as key presses, and any other text is
        /// taken as a badge RFID. While the unit is waiting to print, badge scans are ignored,
        /// but the keypad markers still act.
        /// </summary>
        private static void m_MonitorCOM_DataReceived(string strData)
        {
            // The length test is on the raw text, so a chunk made only of control characters
            // passes it and ends up as an empty badge value.
            if (strData.Length>0)
            {
                string strAlvitec = strData.Replace("\n", "").Replace("\r", "");
                strAlvitec = Regex.Replace(strAlvitec, @"[\u0000-\u001F]", string.Empty);

                // Contains is used, so a marker anywhere in the chunk counts. The left marker is
                // checked first and wins if both appear.
                if (strAlvitec.Contains(LEFT_KEYPAD))
                {
                    LeftKeyPressed();
                    return;
                }

                if (strAlvitec.Contains(RIGHT_KEYPAD))
                {
                    RightKeyPressed();
                    return;
                }

                if (m_blnWaitForPrintingLabel)
                {
                    return;
                }

                // The badge is only stored and flagged here; the detect timer queues the lookup
                // within about 100 ms.
                m_strOperatorRFID = strAlvitec;
                m_blnWaitForPrintingLabel = true;
                m_blnReloadOperator = true;
            }
        }

        /// <summary>
        /// Disables the timer around the monitor's Watchdog call and re-enables it afterwards. An
        /// exception from Watchdog skips the re-enable and is not caught here, so the checks stop.
        /// </summary>
        private static void m_tmrCOMWatchdog_Tick(object sender, Canvas.TimerEventArgs e)
        {
            m_tmrCOMWatchdog.Enabled = false;

            // Check for USB disconnect as open but no read thread running
            m_MonitorCOM.Watchdog();

            // Continue Watchdog monitoring
            m_tmrCOMWatchdog.Enabled = true;
        }

        /// <summary>
        /// Runs once a second after an operator is identified. If a product has been selected, it
        /// queues the PrintLabel action and stops. If there is no product data, it clears the
        /// operator and stops. Otherwise it counts one tick and, once the count passes the limit,
        /// clears the operator and returns to the scan prompt. With a limit of 5, the screen shows
        /// 5, 4, 3, 2, 1, 0 over six ticks, and the sixth tick ends the wait.
        /// </summary>
        private static void m_tmrWaitingForProduct_Tick(object sender, Canvas.TimerEventArgs e)
        {
            // Both status lines are overwritten on every tick, which also replaces an exit
            // question. Clearing m_blnAskedForExiting keeps the left and right keys selecting
            // products.
            m_txtOtherLine1.Data    = PLEASE_SELECT_PRODUCT;
            m_txtOtherLine2.Data    = string.Format("Exiting in {0} secs", (m_intTotalSecondsWaitForProduct - m_intCurrTimeoutSecond));
            Console.WriteLine("Exiting in {0} secs", (m_intTotalSecondsWaitForProduct - m_intCurrTimeoutSecond));
            m_blnAskedForExiting    = false;
            m_canvas.Refresh();

            // A non-blank selected description means a product was chosen; SelectProduct sets it
            // and PrintCartonLabel clears it.
            if (m_strSelectedProductDescription.Trim() != "")
            {
                m_txtOtherLine1.Data    = PRINT_LABEL;
                m_txtOtherLine2.Data    = "";
                m_FormAction            = FromAction.PrintLabel;
                m_tmrAction.Enabled     = true;
                // The counter is reset so the next operator's wait starts from zero.
                m_intCurrTimeoutSecond  = 0;
                m_tmrWaitingForProduct.Enabled = false;
                m_blnWaitForPrintingLabel = false;
            }
            else
            {
                if (m_blnProductListExisting)
                {
                    m_intCurrTimeoutSecond++;
                    // Set again on each tick so badges stay locked out during the countdown.
                    m_blnWaitForPrintingLabel = true;
                }
                else
                {
                    m_tmrWaitingForProduct.Enabled      = false;
                    m_intCurrTimeoutSecond              = 0;

                    m_strOperatorCode = "";
                    m_strOperatorName = "";
                    m_strOperatorRFID                   = "";
                    m_txtOperatorLine.Data = OPERATOR_UNKNOWN;
                    m_txtOtherLine1.Data                = PRODUCT_LIST_NOT_FOUND;
                    m_txtOtherLine2.Data                = PLEASE_SEND_DATA1;
                    m_blnWaitForPrintingLabel = false;
                    return;

                }

            }

            if (m_intCurrTimeoutSecond > m_intTotalSecondsWaitForProduct)
            {
                m_tmrWaitingForProduct.Enabled      = false;
                m_intCurrTimeoutSecond              = 0;

                m_strOperatorCode = "";
                m_strOperatorName = "";
                m_strOperatorRFID                   = "";


                m_txtOperatorLine.Data              = OPERATOR_UNKNOWN;
                m_txtOtherLine1.Data                = PLEASE_SCAN_OPERATOR;
                m_txtOtherLine2.Data                = "";
                m_blnWaitForPrintingLabel = false;
            }
        }

        /// <summary>
        /// Bridges the serial handler to the action timer: when a badge is flagged, it clears the
        /// flag, shows the loading prompt and queues ScanOperator. The serial handler ignores
        /// badges while m_blnWaitForPrintingLabel is set, so m_strOperatorRFID holds until the
        /// lookup runs.
        /// </summary>
        public static void m_tmrDetectOperator_Tick(object sender, Canvas.TimerEventArgs e)
        {
            if (m_blnReloadOperator)
            {
                m_blnReloadOperator     = false;
                m_txtOperatorLine.Data  = LOADING_OPERATOR;
                m_txtOtherLine1.Data    = PLEASE_WAIT;
                m_txtOtherLine2.Data    = "";
                m_txtDescLine1.Data     = "";
                m_txtDescLine2.Data     = "";
                m_FormAction            = FromAction.ScanOperator;
                m_tmrAction.Enabled     = true;
            }
        }

        /// <summary>
        /// Runs the step in m_FormAction once per enable. The timer is disabled before the work, so
        /// one request gives exactly one run even if the step is slow or throws; any exception is
        /// shown on the first status line.
        /// </summary>
        public static void m_tmrAction_TimerHandler(Object obj, Canvas.TimerEventArgs evArgs)
        {
            m_tmrAction.Enabled = false;
            try
            {
                switch (m_FormAction)
                {
                    // LoadData must run first, because it loads the settings RefreshDateTime needs
                    // and checks the databases before the clock is read.
                    case FromAction.LoadData:
                        m_txtOperatorLine.Data = OPERATOR_UNKNOWN;
                        clsMethods.CheckDir(clsDeclaration.g_strAppPath);
                        m_AppSettings = clsSettings.LoadSettings(clsDeclaration.g_strSettingFilePath);
                        clsDBMethods.CheckDatabases();
                        RefreshDateTime();
                        break;
                    case FromAction.RefreshDatetime:
                        RefreshDateTime();
                        break;
                    // The refreshed message is written before a possible clock retry, so a failed
                    // retry replaces it with the not-detected prompt.
                    case FromAction.RefreshData:
                        RefreshProductList();
                        m_txtOtherLine1.Data = DATA_REFRESHED;
                        m_txtOtherLine2.Data = "";
                        if (!m_blnPrinterDateTimeUpdated)
                        {
                            RefreshDateTime();
                        }
                        break;
                    case FromAction.ScanOperator:
                        // Product data is refreshed on every badge scan, so a newly delivered
                        // import file is picked up before the operator lookup. Without a set
                        // clock, the lookup is skipped and the scan lock is released.
                        RefreshProductList();

                        if (!m_blnPrinterDateTimeUpdated)
                        {
                            m_txtOperatorLine.Data = OPERATOR_UNKNOWN;
                            m_txtOtherLine1.Data = DATE_TIME_NOT_DETECTED;
                            m_txtOtherLine2.Data = PRESS_MIDDLE_BUTTON1;
                            m_blnWaitForPrintingLabel = false;
                        }
                        else
                        {
                            SelectOperator();
                        }
                        break;
                    case FromAction.PrintLabel:
                        PrintCartonLabel();
                        break;
                    case FromAction.ExitApp:
                        ExitApp();
                        break;
                    default: break;
                }
            }
            catch (Exception ex)
            {
                m_txtOtherLine1.Data = ex.Message;
            }
        }
    }
}
