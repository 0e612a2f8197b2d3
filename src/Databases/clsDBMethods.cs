/*
 * Holds the SQLite access for products, operators and product transactions. CheckDatabases creates
 * the three tables when the database file is absent, and the public methods build SQL text by
 * concatenation and run it through SQLExcuteNonQuery, SQLExcuteScalar or SQLGetDataTable. Each of
 * those helpers opens its own connection for a single command and then closes it, so no connection
 * or transaction is held between calls. Text values are quoted inline after SafeSqlLiteral doubles
 * their single quotes, while integers are appended unquoted. The class is static and keeps no
 * state beyond the path and connection string it reads at startup.
 */
using System;
using System.IO;
using System.Data;
using Intermec.Printer;
using Mono.Data.Sqlite;
using Valtatia.PCSPrinterInterface.Classes;

namespace Valtatia.PCSPrinterInterface.Databases
{
	public class clsDBMethods
	{ 
		/// <summary>
		/// Both are copied from clsDeclaration when the class is first used, so later reassignment
		/// of those globals is not seen here.
		/// </summary>
		private static string m_strDBFilePath = clsDeclaration.g_strDBFilePath;
		private static string m_strSQLConnection = clsDeclaration.g_strSQLConnection;
		private const string m_strConstAppDBVersion = "PCSGraderIntDBVer";
		
		/// <summary>
		/// Tables are created only when the database file does not yet exist; CREATE TABLE IF NOT
		/// EXISTS makes a repeat call harmless.
		/// </summary>
		public static void CheckDatabases(){
			if(!File.Exists(m_strDBFilePath)){
				CreateTables();
			}
			CheckDBSchema();
		}
		
		private static void CheckDBSchema(){
		}
		
		/// <summary>
		/// No table declares a foreign key, so the order of these three calls carries no
		/// dependency.
		/// </summary>
		private static void CreateTables(){
			CreateTableProducts();
			CreateTableProductTransactions();
			CreateTableOperators();
		}
		
		private static void CreateTableOperators(){
			
			string strSQL;
			
			strSQL = "CREATE TABLE IF NOT EXISTS " + 
				"Operators (" + 
				"RecordID INTEGER PRIMARY KEY AUTOINCREMENT," +
				"OperatorCode VARCHAR(50)," +
				"OperatorName VARCHAR(50)," +
				"OperatorRFIDCode VARCHAR(50)" +
				");";
			
			SQLExcuteNonQuery(strSQL);
		}
		
		private static void CreateTableProducts(){
			
			string strSQL;

			// Each row pairs a left and a right product with a printer number and address; carton
			// size and offset are the only INTEGER columns on each side.
			strSQL = "CREATE TABLE IF NOT EXISTS " +
			 	"Products(" +
			 	"RecordID INTEGER PRIMARY KEY AUTOINCREMENT," +
				"LeftProductCode VARCHAR(25)," +
				"LeftProductEANBarcode VARCHAR(25)," +
				"LeftProductDescription VARCHAR(50)," +
				"LeftProductDescription2 VARCHAR(50)," +
				"LeftProductCartonSize INTEGER," +
				"LeftProductMSAGrade VARCHAR(50)," +
				"LeftProductGradeCode VARCHAR(50)," +
				"LeftProductGradeDescription VARCHAR(50)," +
				"LeftProductOffset INTEGER," +
				"LeftProductFieldID VARCHAR(50)," +
				"LeftProductGrowerID VARCHAR(50)," +
				"LeftProductVendorID VARCHAR(50)," +
				"LeftProductLotNo VARCHAR(50)," +
				"LeftProductLabelName VARCHAR(50)," +
				"RightProductCode VARCHAR(25)," +
				"RightProductEANBarcode VARCHAR(25)," +
				"RightProductDescription VARCHAR(50)," +
				"RightProductDescription2 VARCHAR(50)," +
				"RightProductCartonSize INTEGER," +
				"RightProductMSAGrade VARCHAR(50)," +
				"RightProductGradeCode VARCHAR(50)," +
				"RightProductGradeDescription VARCHAR(50)," +
				"RightProductOffset INTEGER," +
				"RightProductFieldID VARCHAR(50)," +
				"RightProductGrowerID VARCHAR(50)," +
				"RightProductVendorID VARCHAR(50)," +
				"RightProductLotNo VARCHAR(50)," +
				"RightProductLabelName VARCHAR(50)," +
				"PrinterNo VARCHAR(50)," +
				"PrinterIPAddress VARCHAR(50)" +
			 ");";
			
			SQLExcuteNonQuery(strSQL);
		}
		private static void CreateTableProductTransactions(){
			
			string strSQL;

			// PrintSuccess and PrintResult are written at insert and can be rewritten later by
			// UpadteProductTransactions through RecordID.
			strSQL = "CREATE TABLE IF NOT EXISTS " +
			 	"ProductTransactions ( "
			 	+ "RecordID INTEGER PRIMARY KEY AUTOINCREMENT, "
				+ "ProductCode VARCHAR(50), "
				+ "ProductCartonSize INTEGER, "
				+ "OperatorCode VARCHAR(50), "
				+ "BayNo VARCHAR(10), "
				+ "BatchNo VARCHAR (10), "
				+ "GradeCode VARCHAR (50), "
				+ "GrowerID VARCHAR (50), "
				+ "FieldID	VARCHAR (50), "
				+ "LotNo VARCHAR (50), "
			 	+ "PackedOnDate Datetime, "
				+ "OffSet INTEGER, "
			 	+ "PrintSuccess INTEGER, "
			 	+ "PrintResult VARCHAR (50)"
			 + ");";
			
			SQLExcuteNonQuery(strSQL);
		}
		
		private static void CreateTableDBVersion(){
			string strSQL;
			
			strSQL = "CREATE TABLE IF NOT EXISTS xDBVersion (" +
				"[Property] NVARCHAR(50)," +
				"[Value] NVARCHAR(50)" +
				");";
			
			SQLExcuteNonQuery(strSQL);
		}

		public static DataTable GetProducts(){
			string strSQL;
			
			// Returns every row; the DataTable takes its column names and types from the reader in
			// SQLGetDataTable.
			strSQL = "SELECT * FROM Products";
			
			DataTable dtProducts = SQLGetDataTable(strSQL);
			
			return dtProducts;
			
		}
		
		public static void DeleteAllProducts(){
			string strSQL;
			
			strSQL = "Delete FROM Products";
			
			SQLExcuteNonQuery(strSQL);
		}
		
		
		/// <summary>
		/// Every argument, numeric ones included, is written as a quoted string, and SQLite's
		/// column affinity stores integer-looking text in the INTEGER columns as integers. Null
		/// arguments become empty strings, not NULL. The column list and the VALUES list must stay
		/// in the same order, because values are matched by position.
		/// </summary>
		public static void InsertProducts(
			string strLeftProductCode,
			string strLeftProductEANBarcode,
			string strLeftProductDescription,
			string strLeftProductDescription2,
			string strLeftProductCartonSize,
			string strLeftProductMSAGrade,
			string strLeftProductGradeCode,
			string strLeftProductGradeDescription,
			string strLeftProductOffset,
			string strLeftProductFieldID,
			string strLeftProductGrowerID,
			string strLeftProductVendorID,
			string strLeftProductLotNo,
			string strLeftProductLabelName,
			string strRightProductCode,
			string strRightProductEANBarcode,
			string strRightProductDescription,
			string strRightProductDescription2,
			string strRightProductCartonSize,
			string strRightProductMSAGrade,
			string strRightProductGradeCode,
			string strRightProductGradeDescription,
			string strRightProductOffset,
			string strRightProductFieldID,
			string strRightProductGrowerID,
			string strRightProductVendorID,
			string strRightProductLotNo,
			string strRightProductLabelName,
			string strPrinterNo,
			string strPrinterIPAddress){
			
			string strSQL;
			
			strSQL = "Insert INTO Products(" +
				"LeftProductCode ," +
				"LeftProductEANBarcode ," +
				"LeftProductDescription ," +
				"LeftProductDescription2 ," +
				"LeftProductCartonSize ," +
				"LeftProductMSAGrade ," +
				"LeftProductGradeCode ," +
				"LeftProductGradeDescription ," +
				"LeftProductOffset ," +
				"LeftProductFieldID ," +
				"LeftProductGrowerID ," +
				"LeftProductVendorID ," +
				"LeftProductLotNo ," +
				"LeftProductLabelName ," +
				"RightProductCode ," +
				"RightProductEANBarcode ," +
				"RightProductDescription ," +
				"RightProductDescription2 ," +
				"RightProductCartonSize ," +
				"RightProductMSAGrade ," +
				"RightProductGradeCode ," +
				"RightProductGradeDescription ," +
				"RightProductOffset ," +
				"RightProductFieldID ," +
				"RightProductGrowerID ," +
				"RightProductVendorID ," +
				"RightProductLotNo ," +
				"RightProductLabelName ," +
				"PrinterNo ," +
				"PrinterIPAddress " +
			 ")";		
						
			strSQL += "VALUES(" +			
				"'" + SafeSqlValue(strLeftProductCode) + "'," +
				"'" + SafeSqlValue(strLeftProductEANBarcode) + "'," +
				"'" + SafeSqlValue(strLeftProductDescription) + "'," +
				"'" + SafeSqlValue(strLeftProductDescription2) + "'," +
				"'" + SafeSqlValue(strLeftProductCartonSize) + "'," +
				"'" + SafeSqlValue(strLeftProductMSAGrade) + "'," +
				"'" + SafeSqlValue(strLeftProductGradeCode) + "'," +
				"'" + SafeSqlValue(strLeftProductGradeDescription) + "'," +
				"'" + SafeSqlValue(strLeftProductOffset) + "'," +
				"'" + SafeSqlValue(strLeftProductFieldID) + "'," +
				"'" + SafeSqlValue(strLeftProductGrowerID) + "'," +
				"'" + SafeSqlValue(strLeftProductVendorID) + "'," +
				"'" + SafeSqlValue(strLeftProductLotNo) + "'," +
				"'" + SafeSqlValue(strLeftProductLabelName) + "'," +
				"'" + SafeSqlValue(strRightProductCode) + "'," +
				"'" + SafeSqlValue(strRightProductEANBarcode) + "'," +
				"'" + SafeSqlValue(strRightProductDescription) + "'," +
				"'" + SafeSqlValue(strRightProductDescription2) + "'," +
				"'" + SafeSqlValue(strRightProductCartonSize) + "'," +
				"'" + SafeSqlValue(strRightProductMSAGrade) + "'," +
				"'" + SafeSqlValue(strRightProductGradeCode) + "'," +
				"'" + SafeSqlValue(strRightProductGradeDescription) + "'," +
				"'" + SafeSqlValue(strRightProductOffset) + "'," +
				"'" + SafeSqlValue(strRightProductFieldID) + "'," +
				"'" + SafeSqlValue(strRightProductGrowerID) + "'," +
				"'" + SafeSqlValue(strRightProductVendorID) + "'," +
				"'" + SafeSqlValue(strRightProductLotNo) + "'," +
				"'" + SafeSqlValue(strRightProductLabelName) + "'," +
				"'" + SafeSqlValue(strPrinterNo) + "'," +
				"'" + SafeSqlValue(strPrinterIPAddress) + "'" +
			 ")";
			
			SQLExcuteNonQuery(strSQL);
		}
	
		public static DataTable SelectOperator(string strOperatorRFID){
			string strSQL;
			
			// Exact match on the RFID code. The table has no unique constraint, so the result may
			// hold zero, one or several rows.
			strSQL = "Select * FROM Operators WHERE OperatorRFIDCode= '" +  SafeSqlLiteral(strOperatorRFID) + "'";
			
			DataTable dtb = SQLGetDataTable(strSQL);
			
			return dtb;
		}
		
		public static void DeleteAllOperators(){
			string strSQL;
			
			strSQL = "Delete FROM Operators";
			
			SQLExcuteNonQuery(strSQL);
		}
		
		/// <summary>
		/// The caller supplies complete SQL statements, and the last must end with a semicolon
		/// because COMMIT follows it directly. Running them inside one transaction commits all the
		/// rows together, and this relies on the command executing several statements from one
		/// text.
		/// </summary>
		public static void InsertOperatorBulk(string strSQL){
			strSQL = "BEGIN TRANSACTION; " + strSQL;
			strSQL += " COMMIT;";
			
			SQLExcuteNonQuery(strSQL);
		}
		
		public static void InsertOperator(string strOperatorCode, string strOperatorName, string strOperatorRFIDCode){

			string strSQL;
			
			strSQL = "Insert INTO Operators" +
				"(OperatorCode, OperatorName, OperatorRFIDCode)";
			
			
						
			strSQL += " VALUES('" + 
				SafeSqlLiteral(strOperatorCode) + "', '" + 
				SafeSqlLiteral(strOperatorName) + "', '" +
				SafeSqlLiteral(strOperatorRFIDCode) + 
					"')";
			
			SQLExcuteNonQuery(strSQL);
		}
		public static object InsertProductTransactions(
			string strProductCode,
			int intProductCartonSize,
			string strOperatorCode,
			string strBayNo,
			string strBatchNo,
			string strGradeCode,
			string strGrowerID,
			string strFieldID,
			string strLotNo,
			DateTime dtPackedOn,
			int intOffSet,
			int intPrintSuccess,
			string strPrintResult){
		
											
			string strSQL;
			
			strSQL = "Insert INTO ProductTransactions " +
			 	"( ProductCode, ProductCartonSize, OperatorCode, BayNo, BatchNo, GradeCode, GrowerID, FieldID, LotNo, PackedOnDate, OffSet, PrintSuccess, PrintResult)";
			
			// Text values are quoted and escaped; carton size, offset and print success go in as
			// bare integers. The packing time is stored as text in year-month-day, 24-hour form,
			// which sorts in time order.
			strSQL += " VALUES('" + 
				SafeSqlLiteral(strProductCode) + "'," + 
				intProductCartonSize + ", '" +
				SafeSqlLiteral(strOperatorCode) + "', '" +
				SafeSqlLiteral(strBayNo)+ "', '" +
				SafeSqlLiteral(strBatchNo) + "', '" +
				SafeSqlLiteral(strGradeCode) + "', '" +
				SafeSqlLiteral(strGrowerID) + "', '" +
				SafeSqlLiteral(strFieldID) + "', '" +
				SafeSqlLiteral(strLotNo) + "', '" +
				SafeSqlLiteral(dtPackedOn.ToString("yyyy-MM-dd HH:mm:ss")) + "', " +
				intOffSet + ", " +
				intPrintSuccess + ", '" +
				SafeSqlLiteral(strPrintResult) + "');";
			
			// The SELECT runs in the same command after the insert. ExecuteScalar returns the
			// first column of the first row produced, which here is the largest RecordID in the
			// table.
			strSQL += " Select Max(RecordID) FROM ProductTransactions";
			
			object o =  SQLExcuteScalar(strSQL);

			return o;
		}
		
		/// <summary>
		/// Updates the row with that RecordID; an unknown ID changes nothing and raises no error.
		/// </summary>
		public static void UpadteProductTransactions(int intTransID, int intPrintSuccess, string strPrintResult){
		
			string strSQL;
			
			strSQL = "UPDATE ProductTransactions " + 
				" SET PrintSuccess=" + intPrintSuccess +
				" , PrintResult='" + SafeSqlLiteral(strPrintResult) + "'" + 
				" WHERE RecordID=" + intTransID
				;
			
			SQLExcuteNonQuery(strSQL);
		}
	
		/// <summary>
		/// Opens a fresh connection for this one command, returns the number of rows it changed,
		/// and passes any exception on to the caller.
		/// </summary>
		public static int SQLExcuteNonQuery(string strSQL){
			
			int intRows = 0;
			try
			{
				using(IDbConnection conn = new SqliteConnection(m_strSQLConnection)){
					conn.Open();
					using(IDbCommand cmd = conn.CreateCommand()){
						cmd.CommandText = strSQL;
						intRows = cmd.ExecuteNonQuery();
						cmd.Dispose();
					}
					conn.Close();
				}
			}
			catch(Exception ex){
				throw ex;
			}
			
			return intRows;
		}
		
		/// <summary>
		/// ExecuteScalar returns the first column of the first row, or null when the command yields
		/// no rows, so callers must handle null as well as a value.
		/// </summary>
		public static object SQLExcuteScalar(string strSQL){
	        object res = new object();
			
			try
			{
				using(IDbConnection conn = new SqliteConnection(m_strSQLConnection)){
					conn.Open();
					using(IDbCommand cmd = conn.CreateCommand()){
						cmd.CommandText = strSQL;
						res = cmd.ExecuteScalar();
						cmd.Dispose();
					}
					conn.Close();
				}
			
			}catch(Exception ex){
				throw ex;
			}
			
	        return res;
		}
		
		/// <summary>
		/// Builds the table's columns from the reader before loading any rows, so a query with no
		/// rows still returns a table that has its columns.
		/// </summary>
		public static DataTable SQLGetDataTable(string strSQL){
			
			DataTable dt = new DataTable();

			try
			{
				using(IDbConnection conn = new SqliteConnection(m_strSQLConnection)){
					conn.Open();
					using(IDbCommand cmd = conn.CreateCommand()){
						cmd.CommandText = strSQL;
						using(IDataReader dr = cmd.ExecuteReader()){
							
							int fieldCount = dr.FieldCount;

							for (int i = 0; i < fieldCount; i++){
								dt.Columns.Add(dr.GetName(i), dr.GetFieldType(i));
							}
							
							// BeginLoadData turns off notifications, index upkeep and constraints
							// while rows are added; EndLoadData restores them.
							dt.BeginLoadData();
							
	                        // One array is refilled for each row and handed to Rows.Add.
	                        object[] values = new object[fieldCount];
	                        
	                        while (dr.Read()){
							
								for (int i = 0; i < fieldCount; i++){
	                                values[i] = dr[i];
								}
								
	                            dt.Rows.Add(values);
	                        }

	                        dt.EndLoadData();
	                        
	                        dr.Close(); 
	                        dr.Dispose();
						}
						cmd.Dispose();
					}
					conn.Close();
				}
			}
			catch(Exception ex){
				throw ex;
			}
	        return dt;
	    } 
		
		/// <summary>
		/// Doubles each single quote so the value stays inside its quoted literal; for example,
		/// it's becomes it''s.
		/// </summary>
		public static string SafeSqlLiteral(string inputSQL){
			return inputSQL.Replace("'", "''");
		}
		
		private static string SafeSqlValue(string inputSQL){
			// Null becomes an empty string, so the column receives '' rather than NULL.
			return null == inputSQL ? string.Empty : SafeSqlLiteral(inputSQL);
		}
	}
}
