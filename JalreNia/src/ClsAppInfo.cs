/*
 * Loads the updater's settings once, when the object is built, from two files and exposes them as
 * read-only properties. The constructor first reads init.txt from the program's startup folder,
 * splits its trimmed text on '|' and keeps the first 27 fields. It then parses C:\init.xml for the
 * SQL Server login and database names. Each read has its own try, so a failure in one leaves the
 * other's result intact. Each outcome is kept as a status string ("Sucess", "Fail" or a
 * missing-file message), which callers check through outReadInit and outReadSQLInfo before using
 * the values.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml.Linq;

namespace JalreNia
{
    /// <summary>
    /// Reads init.txt beside the exe (one line, fields separated by '|') and C:\init.xml (the SQL
    /// Server login). outReadInit and outReadSQLInfo tell how each read went.
    /// </summary>
    class ClsAppInfo
    {
        string readInit;
        string readSQLInfo;
        /// <summary>
        /// Holds the first 27 '|'-separated fields of init.txt, which the out... properties below
        /// read by position; when the read fails the entries stay null.
        /// </summary>
        string[] init = new string[27];
        string Srvname, uid, pwd;
        string strDatabase, strDatabaseConfig, strDatabaseLog;

        public ClsAppInfo()
        {
            try
            {
                string path = Application.StartupPath + "\\init.txt";
                if (File.Exists(path))
                {
                    // Trim drops surrounding whitespace such as a final newline, so the last field
                    // does not carry it; a '|' inside a value would shift every later field by
                    // one.
                    string[] fields = File.ReadAllText(path).Trim().Split('|');
                    // Fields beyond 27 are ignored, and fewer than 27 fails the whole read with
                    // nothing copied; for example "tcp|2015|C:\CHXDTCTY\Download\" gives 3 fields
                    // and "Fail".
                    if (fields.Length >= init.Length)
                    {
                        Array.Copy(fields, init, init.Length);
                        readInit = "Sucess";
                    }
                    else readInit = "Fail";
                }
                else readInit = "Missing init.txt config file";
            }
            catch
            {
                // Any exception from reading or splitting the file is reported the same way as a
                // short file.
                readInit = "Fail";
            }

            try
            {
                if (File.Exists("C:\\init.xml"))
                {
                    // Parse throws on malformed XML, which the catch turns into "Fail"; a missing
                    // child element is not an error, because the explicit string conversion of a
                    // null element yields null.
                    XElement root = XDocument.Parse(File.ReadAllText("C:\\init.xml")).Root;
                    Srvname = (string)root.Element("server");
                    uid = (string)root.Element("user");
                    pwd = (string)root.Element("password");
                    strDatabase = (string)root.Element("database");
                    strDatabaseConfig = (string)root.Element("databaseconfig");
                    strDatabaseLog = (string)root.Element("databaselog");
                    // Set even when some elements were absent, so success here does not mean every
                    // login value is non-null.
                    readSQLInfo = "Sucess";
                }
                else readSQLInfo = "Missing C:\\init.xml file";
            }
            catch
            {
                readSQLInfo = "Fail";
            }
        }

        /// <summary>
        /// Every branch of the constructor assigns both status strings, so they are never null once
        /// the object exists.
        /// </summary>
        public string outReadInit { get { return readInit; } }
        public string outReadSQLInfo { get { return readSQLInfo; } }

        public string outurlinit { get { return init[0]; } }
        public string outfileinit { get { return init[1]; } }
        public string outresourceDownloadFolder { get { return init[2]; } }
        public string outresourceDownloadHandle { get { return init[3]; } }
        public string outresourceDownloadFolderUnzip { get { return init[4]; } }
        public string outstrFileDownload { get { return init[5]; } }
        public string outstrFileUpdated { get { return init[6]; } }
        public string outagasdir { get { return init[7]; } }
        public string outagaslogdir { get { return init[8]; } }
        /// <summary>
        /// Indexes 9 and 10 have no property, but init.txt must still hold them so that the later
        /// positions line up.
        /// </summary>
        public string outstrProcessname { get { return init[11]; } }
        public string outAutoSendMaildir { get { return init[12]; } }
        public string outstrEmailProcess { get { return init[13]; } }
        public string outresourceDownloadSQLScript { get { return init[14]; } }
        public string outGaldevioGatewaySvcdir { get { return init[15]; } }
        public string outTankServicedir { get { return init[16]; } }
        public string outPumpServicedir { get { return init[17]; } }
        public string outJalreNiaServicedir { get { return init[18]; } }
        public string outGaldevioWebScadadir { get { return init[19]; } }
        public string outDBScriptdir { get { return init[20]; } }
        public string outstrGaldevioGatewaySvcProcess { get { return init[21]; } }
        public string outstrTankServiceProcess { get { return init[22]; } }
        public string outstrPumpServiceProcess { get { return init[23]; } }
        public string outJalreNiaServiceProcess { get { return init[24]; } }
        public string outS3Mdir { get { return init[25]; } }
        public string outstrS3MProcess { get { return init[26]; } }

        public string outSrvname { get { return Srvname; } }
        public string outuid { get { return uid; } }
        public string outpwd { get { return pwd; } }
        public string outstrDatabase { get { return strDatabase; } }
        public string outstrDatabaseConfig { get { return strDatabaseConfig; } }
        public string outstrDatbaseLog { get { return strDatabaseLog; } }
    }
}
