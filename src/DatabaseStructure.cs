/*
 * Wraps a SQLite database file given by name. The constructors make sure the file exists, and each
 * query or command opens its own connection through OpenConn and runs inside a transaction. Write
 * statements go through SQLiteCmdExecution, which commits and closes the connection itself. Reads
 * go through SQLiteCmdResult, which returns an open reader; closing that reader also closes the
 * connection. The two DiskInfo lookups bind a start time, the current time and global_var.ServerIP
 * as parameters, against the database named in global_var.Database_Name.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace SSDScopeApp
{
    class DatabaseStructure
    {
        // 執行區段

        public DatabaseStructure(){
            // 如果沒有指定資料庫，就自動產生 data.db 為資料庫
            CreateSQLiteDatabase("data.db");
        }

        /// <summary>
        /// Passing a path makes sure that file exists. The argument is not stored, so every later
        /// call still takes the database name as its own argument.
        /// </summary>
        public DatabaseStructure(string Database)
        {
            CreateSQLiteDatabase(Database);
        }
        // 工具箱區段
        // 這裡有著自己的連線方法與開啟資料庫的動作
        public SQLiteConnection OpenConn(string Database)
        {
            string SqlCon = string.Format(@"Data Source= " + Database + ";Version=3;New=False;Compress=True;");
            SQLiteConnection Sconn = new SQLiteConnection();
            Sconn.ConnectionString = SqlCon;
            if (Sconn.State == System.Data.ConnectionState.Open)
            {
                Sconn.Close();
            }
            // The caller owns the opened connection and must close it, or hand that job to a
            // reader opened with CloseConnection.
            Sconn.Open();
            return Sconn;
        }

        // 建立資料庫部分
        // 這裡要先看看資料庫會不會不存在，因為這個是會自動新增的東西，所以就先建立吧
        public void CreateSQLiteDatabase(string Database)
        {
            //建立資料庫,然後連線這個東西
            string SqlCon = string.Format(@"Data Source= " + Database + ";Version=3;New=False;Compress=True;");
            SQLiteConnection conn = new SQLiteConnection();
            conn.ConnectionString = SqlCon;
            // With System.Data.SQLite, opening a connection to a missing file creates it; the
            // connection is closed right away because only the file is needed.
            conn.Open();
            conn.Close();
        }

        // 開放 SQLite 的指令執行寫入部分
        public void SQLiteCmdExecution(string Database,string SqlSelectString)
        {
            SQLiteConnection Sconn = OpenConn(Database);
            SQLiteCommand Scmd = new SQLiteCommand(SqlSelectString, Sconn);
            SQLiteTransaction tran;
            try
            {
                // If no transaction can be started, a message goes to the console, the connection
                // is closed and the caller gets the error.
                tran = Sconn.BeginTransaction();
            }
            catch
            {
                Console.WriteLine("1.NONONONONONONO");
                Sconn.Close();
                // A bare throw passes on the original exception with its stack trace.
                throw;
            }
            
            try
            {
                Scmd.Transaction = tran;
                Scmd.ExecuteNonQuery();
                tran.Commit();
            }
            catch (Exception e)
            {
                // The statement's changes are rolled back and the connection closed before the
                // error reaches the caller, so no partial write is kept.
                tran.Rollback();
                Sconn.Close();
                // Rethrowing with "throw e" resets the stack trace.
                throw e;
            }
            //操作完畢將連線關閉
            if (Sconn.State == System.Data.ConnectionState.Open)
            {
                Sconn.Close();
            }

        }

        // 開放 SQLite 的指令執行讀取部分
        public SQLiteDataReader SQLiteCmdResult(string Database, string SqlSelectString)
        {
            // An empty parameter array lets plain SQL text run through the same code as the
            // parameterized lookups.
            return SQLiteCmdResult(Database, SqlSelectString, new SQLiteParameter[0]);
        }

        // 帶參數的讀取部分
        private SQLiteDataReader SQLiteCmdResult(string Database, string SqlSelectString, SQLiteParameter[] parameters)
        {
            SQLiteConnection Sconn = OpenConn(Database);
            SQLiteCommand Scmd = new SQLiteCommand(SqlSelectString, Sconn);
            Scmd.Parameters.AddRange(parameters);
            SQLiteTransaction tran;
            try
            {
                tran = Sconn.BeginTransaction();
            }
            catch
            {
                Console.WriteLine("2.NONONONONONONO");
                Sconn.Close();
                // Here the caller gets null instead of an exception, unlike SQLiteCmdExecution.
                return null;
            }
            try
            {
                Scmd.Transaction = tran;
                // CloseConnection ties the connection's lifetime to the reader: closing the
                // returned reader also closes the connection, which is why the lookups below call
                // Close on it.
                SQLiteDataReader sr = Scmd.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                tran.Commit();
                return sr;
            }
            catch (Exception e)
            {
                tran.Rollback();
                Sconn.Close();
                throw e;
            }
        }

        
        // 開放基本硬碟: 日誌部分
        public bool WriteDiskLog(string disk_event)
        {
            return true;
        }

        // 描述: 根據時間搜尋硬碟狀態，
        // 傳遞參數: SearchBeginTime 為搜尋起自的時間,傳遞值為字串格式
        // 江湖俗稱: SQLiteCmdResult()建構本文
        public string GetDatabaseInformation(string SearchBeginTime)
        {
            string result = "";
            string sql = @"SELECT * FROM DiskInfo WHERE DATE BETWEEN @BeginTime and @EndTime and ServerIP = @ServerIP  order by DATE limit 1";
            Console.WriteLine(sql);
            // SearchBeginTime is a string, and a date format string only affects DateTime values,
            // so it is bound exactly as given. Only EndTime is turned into the yyyyMMdd HH:mm:ss
            // layout, so the caller's text should follow that same layout for BETWEEN to match.
            SQLiteDataReader sqlout = SQLiteCmdResult(global_var.Database_Name, sql, new SQLiteParameter[]
            {
                new SQLiteParameter("@BeginTime", string.Format("{0:yyyyMMdd HH:mm:ss}", (SearchBeginTime))),
                new SQLiteParameter("@EndTime", string.Format("{0:yyyyMMdd HH:mm:ss}", DateTime.Now)),
                new SQLiteParameter("@ServerIP", global_var.ServerIP)
            });
            // 讀出結果
            while (sqlout.Read())
            {
                // The first 16 columns are joined with @ between them and none after the last, so
                // columns A, B, ..., P give A@B@...@P. With LIMIT 1 at most one row is read, and
                // no match leaves the empty string.
                for (int i = 0; i < 16; i++)
                {
                    result += sqlout[i].ToString();
                    if (i != 15) result += "@";
                }
            }
            sqlout.Close();
            return result;
        }

        // 狀態詢問句 - 功能提供: 取得目前是否有 row? 依照時間搜尋
        // 遞交字串: SearchBeginTime 查尋日期為..
        public string GetDatabaseInformationCount(string SearchBeginTime)
        {
            // Starts as the text 0. COUNT(*) always returns one row, so it is replaced by the
            // count, such as 3.
            string result = "0";
            string sql = @"SELECT COUNT(*) FROM DiskInfo WHERE DATE BETWEEN @BeginTime and @EndTime and ServerIP = @ServerIP";
            Console.WriteLine(sql);
            SQLiteDataReader sqlout = SQLiteCmdResult(global_var.Database_Name, sql, new SQLiteParameter[]
            {
                new SQLiteParameter("@BeginTime", string.Format("{0:yyyyMMdd HH:mm:ss}", (SearchBeginTime))),
                new SQLiteParameter("@EndTime", string.Format("{0:yyyyMMdd HH:mm:ss}", DateTime.Now)),
                new SQLiteParameter("@ServerIP", global_var.ServerIP)
            });
            // 讀出結果
            while (sqlout.Read())
            {
                    result = sqlout[0].ToString();
            }
            sqlout.Close();
            return result;
        }

    }
}
