/*
 * Appends event lines to an Eventlog.dat file and can also insert them as rows into a SQL Server
 * table. The constructor reads the log directory, database login and database name from a
 * ClsAppInfo instance, falling back to fixed defaults. WriteToEventlog writes only when the file
 * already exists and the text differs from the last entry, then calls SqlInsert when asked.
 * SqlInsert stamps each row with a seconds-style value from getAydate. Every failure is caught and
 * dropped, so callers never see an exception.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Windows.Forms;


namespace JalreNia
{
    class ClsEventLog
    {
        string agasdir;
        string fileName;
        string filePath;
        string strUid;
        string strPwd;
        string strSqlServer;
        string strDatabaselog;
        string GaldevioGatewaySvcdir;
        string strDatabase;
        /// <summary>
        /// Last Description;Comment pair written by this instance, used to skip an entry that
        /// repeats it immediately.
        /// </summary>
        string prevlog;
        int lresult;
        ClsAppInfo clsInfo = new ClsAppInfo();
        ErrorLogger Errorlog = new ErrorLogger();
        public ClsEventLog()
      {
          try
          {
              GaldevioGatewaySvcdir = clsInfo.outGaldevioGatewaySvcdir;  

              // The directory is joined to the relative path with no separator, so it must already
              // end with a backslash.
              if (GaldevioGatewaySvcdir != null)
                  fileName =GaldevioGatewaySvcdir + @"TankPumpInventory\Log\Eventlog.dat";
              else
                  fileName = @"C:\CHXDTCTY\GaldevioGateway\TankPumpInventory\Log\Eventlog.dat";
              
              filePath = GaldevioGatewaySvcdir;
              strUid = clsInfo.outuid;
              strPwd = clsInfo.outpwd;
              strSqlServer = clsInfo.outSrvname;
              // A null database name falls back to GasStation; the login values are copied as they
              // are, even when null.
              if (clsInfo.outstrDatabase != null)
                  strDatabase = clsInfo.outstrDatabase;
              else
                  strDatabase = "GasStation";
              
          }
          catch
          {
          }
      }
        public void WriteToEventlog(string Description, string Comment,string flag,bool sqlinsert)
        {
            try
            {
                // The file is never created here; if it is missing, nothing is written and no SQL
                // insert happens.
                if (File.Exists(fileName))
                {
                // Only back-to-back repeats are skipped: A, A, B writes A then B, and a later A is
                // written again.
                if (prevlog != (Description + ";" + Comment))
                 {
                    using (FileStream fs = new FileStream(fileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                    {
                        using (StreamWriter sw = new StreamWriter(fs))
                        {
                            sw.WriteLine(DateTime.Now.ToString("dd/MM/yyyy,HH:mm:ss") + "; GaldevioUpdated: " + Description + ";" + Comment);
                            sw.Close();
                            fs.Close();
                        }
                    }
                    prevlog = Description + ";" + Comment;
                   if(sqlinsert)
                    {
                        // Only entries that pass the file and repeat checks reach the database.
                        SqlInsert(Description, Comment, flag);                   
                    }
                 }
                 }
            }
            catch { }
        }
        /// <summary>
        /// Insert eventlog to eventlog table.
        /// </summary>
        private void SqlInsert(string Description, string Comment, string flag)
        {
            try
            {
                using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection ("user id = " + strUid + ";password = " + strPwd + ";server=" + strSqlServer + ";database=" + strDatabase + ";connection timeout=30"))
                {
                    conn.Open();
                    int currentAYDate = getAydate(DateTime.Now);

                    // Time comes from the server clock, while AYDate comes from the local clock,
                    // so the two may differ.
                    string sql = "INSERT INTO CHXD.Eventlog(Time,Description,EventCodeID,AYDate,Status) VALUES (getdate(),@Description,@EventCodeID,@AYDate," + 1 + " )";
                    System.Data.SqlClient.SqlCommand updatecommand = new System.Data.SqlClient.SqlCommand(sql, conn);
                    updatecommand.Parameters.AddWithValue("@Description", Description + ";" + Comment);
                    // A null flag is stored as an empty string.
                    updatecommand.Parameters.AddWithValue("@EventCodeID", flag ?? string.Empty);
                    updatecommand.Parameters.AddWithValue("@AYDate", currentAYDate);
                    updatecommand.ExecuteNonQuery();
                    conn.Close();
                }
            }
            catch (Exception)
            {
            }
        }
        private int getAydate(DateTime calDate)
        {
            // Reset before parsing so a failed call returns -999 rather than a value left from an
            // earlier call.
            lresult = 0;
            string keepdate;
            keepdate = calDate.ToString("yyyy/MM/dd HH:mm:ss");
            try
            {
                // Each year counts 416 days and each month 32 days. For example, 1977/01/01
                // 00:00:00 gives 1*416*86400 + 1*32*86400 + 1*86400 = 38793600.
                lresult = (System.Convert.ToInt32(keepdate.Substring(0, 4)) - 1976) * 416 * 24 * 60 * 60 + System.Convert.ToInt32(keepdate.Substring(5, 2)) * 32 * 24 * 60 * 60 + System.Convert.ToInt32(keepdate.Substring(8, 2)) * 24 * 60 * 60 + System.Convert.ToInt32(keepdate.Substring(11, 2)) * 60 * 60 + System.Convert.ToInt32(keepdate.Substring(14, 2)) * 60 + System.Convert.ToInt32(keepdate.Substring(17, 2));
            }
            catch (Exception error)
            {
                lresult = -999;
                Errorlog.WriteToErrorLog("getAydate", error.Message, error.StackTrace, error.Source);
            }
            return lresult;
        }
    }
}
