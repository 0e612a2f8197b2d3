/*
 * Holds compile-time path constants, each built from g_strAppPath, so changing that one value
 * moves the database, the two list files, the settings file and the transaction folder together.
 * The connection string puts "URI=file:" before the database path, and the transaction folder path
 * ends in '/' so file names can be appended directly.
 */
namespace Valtatia.PCSPrinterInterface.Classes
{
    #region Revised Class - May 5, 2016 - Add Predefined Constant Values using a Class for better reusability and accessibility
    public class clsDeclaration
    {
        public const string g_strAppPath = "/home/user/apps/Valtatia/PCSPrinterInterface/";
        public const string g_strDBFilePath = g_strAppPath + "ValtatiaDB.db";
        public const string g_strSQLConnection = "URI=file:" + g_strDBFilePath;
        public const string g_strProductListFilePath = g_strAppPath + "ValtatiaProductList.txt";
        public const string g_strOperatorListFilePath = g_strAppPath + "ValtatiaOperatorList.txt";
        public const string g_strSettingFilePath = g_strAppPath + "AppSettings.xml";
        public const string g_strTransactionFolderPath = g_strAppPath + "Transactions/";
    }
    #endregion

}
