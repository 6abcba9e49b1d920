using System;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Win32;
using System.ServiceProcess;
using System.Text;
using System.Configuration;
using System.Xml.Linq;
using Newtonsoft.Json;
using System.Reflection;
using System.Linq;
using Ionic.Zip;
using Microsoft.Web.Administration;
using System.Diagnostics;
using System.Management;
using System.Data;
using System.Data.SqlClient;
using System.Threading;
using Application = System.Windows.Forms.Application;

namespace JalreNia
{
    public partial class AutoUpdated : Form
    {
        /// <summary>
        /// Copies the settings ClsAppInfo has already read into fields, then sets up the tray icon,
        /// both timers, the local progress file and the logon Run entry, picks the transfer mode,
        /// and resumes an update that an earlier run left half done. All of this happens only when
        /// both configuration reads report "Sucess", spelled exactly as compared here. Otherwise
        /// only the label is filled with the reasons and neither timer is started, so the window
        /// stays open but idle.
        /// </summary>
        public AutoUpdated()
        {
            InitializeComponent();
            // The tray icon reuses the form's own icon and stays hidden until the user closes the
            // window, at which point AutoUpdated_FormClosing shows it instead of letting the form
            // close.
            notifyAutoUpdate.Icon = this.Icon;
            notifyAutoUpdate.Visible = false;
            if (clsinfo.outReadInit == "Sucess" && clsinfo.outReadSQLInfo == "Sucess")
            {
                // The port watcher ticks every 1000 ms and decides whether tmrscan may run. If the
                // listening port is taken it disables tmrscan again, so the tmrscan.Enabled = true
                // set further down can be undone on the first watcher tick.
                TimerWaitListenerPort.Enabled = true;
                try
                {
                    resourceDownloadFolder = clsinfo.outresourceDownloadFolder;
                    resourceDownloadHandle = clsinfo.outresourceDownloadHandle;
                    resourceDownloadFolderUnzip = clsinfo.outresourceDownloadFolderUnzip;

                    uid = clsinfo.outuid;
                    pwd = clsinfo.outpwd;
                    Srvname = clsinfo.outSrvname;
                    strdatabaseconfig = clsinfo.outstrDatabaseConfig;
                    strdatabaselog = clsinfo.outstrDatbaseLog;

                    urlinit = clsinfo.outurlinit;
                    fileinit = clsinfo.outfileinit;

                    agasdir = clsinfo.outagasdir;
                    agaslogdir = clsinfo.outagaslogdir;

                    // This path is overwritten a few lines below by one built under
                    // GaldevioGatewaySvcdir. Only that later path is used by the file check, by
                    // ReadTxt and by every Writetxt call in this class.
                    updateprogresstxtpath = agasdir +"\\TankPumpInventory\\Files\\updatedprogress.txt";

                    strProcessName = clsinfo.outstrProcessname;

                    strFileUpdated = clsinfo.outstrFileUpdated;
                    strFileDownload = clsinfo.outstrFileDownload;
                    AutoSendMaildir = clsinfo.outAutoSendMaildir;
                    strEmailProcess = clsinfo.outstrEmailProcess;

                    resourceDowloadSQLScript = clsinfo.outresourceDownloadSQLScript;
                    strDatabase = clsinfo.outstrDatabase;

                    //service and dir
                    GaldevioGatewaySvcdir = clsinfo.outGaldevioGatewaySvcdir;
                    TankServicedir = clsinfo.outTankServicedir;
                    PumpServicedir = clsinfo.outPumpServicedir;
                    JalreNiaServicedir = clsinfo.outJalreNiaServicedir;
                    GaldevioWebScadadir = clsinfo.outGaldevioWebScadadir;
                    DBScriptdir = clsinfo.outDBScriptdir;

                    strGaldevioGatewaySvcProcess = clsinfo.outstrGaldevioGatewaySvcProcess;
                    strTankServiceProcess = clsinfo.outstrTankServiceProcess;
                    strPumpServiceProcess = clsinfo.outstrPumpServiceProcess;
                    strJalreNiaServiceProcess = clsinfo.outJalreNiaServiceProcess;

                    // GaldevioGatewaySvcdir is concatenated directly with "TankPumpInventory", so
                    // the configured directory must end with a backslash for the path to be well
                    // formed. The same holds for the other service directories, which are joined
                    // to bare file names such as "TankService.exe".
                    updateprogresstxtpath = GaldevioGatewaySvcdir + "TankPumpInventory\\Files\\updatedprogress.txt";
                    // ConfigurationManager.AppSettings returns null for a missing key, so ToString
                    // throws here. The outer catch then skips every remaining setup step,
                    // including the tmrscan start and the resume logic below.
                    SQLScriptName = ConfigurationManager.AppSettings["SQLScriptName"].ToString() ;

                    //s3m init
                    S3Mdir = clsinfo.outS3Mdir;
                    strS3MProcess = clsinfo.outstrS3MProcess;

                    // The static path is set before TimerWaitListenerPort creates the ServerMulTcp
                    // instance on a background thread, so the listener sees it from its first use.
                    ServerMulTcp.path = resourceDownloadFolder;

                    // tmrscan_Tick counts these one-second ticks in indextimer. Its 30-minute
                    // cycle, the 120-tick first check and the every-third-tick database polls all
                    // assume this 1000 ms interval.
                    tmrscan.Interval = 1000;
                    tmrscan.Enabled = true;

                    // The local progress file holds the same two-character flag as the database
                    // row: the first character for the Galdevio job and the second for S3M. A new
                    // file is seeded with "99", the digit ReadFlagUpdatedProgress also pads a
                    // one-character value with. Writetxt only overwrites a file that exists, so
                    // creating the file here is what makes later writes land at all.
                    if (!File.Exists(updateprogresstxtpath))
                    {
                        try
                        {
                            using (StreamWriter sw = File.CreateText(updateprogresstxtpath))
                            {
                                sw.WriteLine("99");
                            }
                        }
                        catch (Exception ex)
                        {
                            Errorlog.WriteToErrorLog("Create Updatedprocresstxt ", ex.Message, ex.StackTrace, ex.Source);
                        }
                        
                    }

                    // The stored text is whatever the tick last saved, in the "dd/MM/yyyy hh:mm:ss
                    // tt" form, so it is shown as is and never parsed.
                    LastCheckUpdate.Text = JalreNia.Properties.Settings.Default.LastCheckedUpdate;
                    // startApp makes tmrscan_Tick run one extra check when indextimer reaches 120,
                    // which is about two minutes after start with the one-second interval. After
                    // that only the 30-minute cycle and incoming-package signals trigger checks.
                    startApp = true;
                    TypeofUpdate = WarmUpdate;

                    Eventlog.WriteToEventlog("Khoi dong chuong trinh GaldevioUpdate", "", uflag, false);
                    lblinfo.Text = "Khoi dong chuong trinh Galdevio Updated";
                    try
                    {
                        // Removing and then re-adding the value under the same name rewrites the
                        // HKCU Run entry with the current executable path. checkAU ends true only
                        // if the add succeeds; if the removal succeeded and the add failed, it is
                        // left false.
                        if (RemoveFromStartup(Application.ProductName))
                        {
                            JalreNia.Properties.Settings.Default.checkAU = false;
                            JalreNia.Properties.Settings.Default.Save();
                        }
                            
                        if (RunOnStartup(Application.ProductName, Application.ExecutablePath))
                        {
                            JalreNia.Properties.Settings.Default.checkAU = true;
                            JalreNia.Properties.Settings.Default.Save();
                        }
                    }
                    catch(Exception ex)
                    {
                        Errorlog.WriteToErrorLog("Properties ", ex.Message, ex.StackTrace, ex.Source);
                    }

                    // The literal "tcp" selects mode 2, where packages arrive through the listener
                    // and are unzipped by Completed_for_Tcp. Any other value is used as the base
                    // URL that downloadfile prefixes to fileinit, which is mode 1.
                    if (urlinit == "tcp")
                    {
                        UpdateMode = 2;
                        lblinfo.Text = "Khởi động cập nhật Galdevio tự động!\nChờ nhận file cập nhật từ ApiGaldevioCloud.";
                        Eventlog.WriteToEventlog("JalreNia:GaldevioUpdated with tcp", "", uflag, false);
                    }
                        
                    else
                    {
                        UpdateMode = 1;
                        Eventlog.WriteToEventlog("GaldevioUpdated with ftp", "", uflag, false);
                        lblinfo.Text = "Khoi dong GaldevioUpdated-Ftp";
                    }

                    if (UpdateMode == 1)
                    {
                        // Mode 1 needs download credentials from init.txt beside the executable.
                        // If they cannot be read, this only logs and updates the label. The timers
                        // still run, and downloadfile then uses whatever strFtpuser and strFtppass
                        // hold.
                        if (!ReadFtpInfo(Application.StartupPath + "\\init.txt"))
                        {
                            Eventlog.WriteToEventlog("Khong doc duoc thong tin Server download", "", uflag, false);
                            lblinfo.Text = "Kiem tra lai tai khoan file init.txt";
                            Eventlog.WriteToEventlog("kiem tra file init.txt ", "", uflag, false);
                        }
                    }

                    //read updatedprogress.txt
                    strFlagUpdated = ReadTxt(updateprogresstxtpath);
                    // ReadTxt joins all lines without separators, so the first character is the
                    // Galdevio stage saved by a previous run. "3" means permission was already
                    // recorded, so the job jumps straight to stage "3". Of the flags set for
                    // processes that are not running, b_ChopheptatGaldevioGatewaySvc makes stage
                    // "3" call bColdUpdate on the very next tick.
                    if (strFlagUpdated != "")
                    {
                        if (strFlagUpdated[0].ToString() == "3" )
                        {
                            startupdated = true;
                            TypeofUpdate = WarmUpdate;
                            warmupdateprogress = "3";

                            if (!IsProcessOpen(strProcessName))
                            {
                                b_ChopheptatGaldevio = true;
                            }
                            if (!IsProcessOpen(strGaldevioGatewaySvcProcess))
                            {
                                b_ChopheptatGaldevioGatewaySvc = true;
                            }
                            if (!IsProcessOpen(strPumpServiceProcess))
                            {
                                b_ChopheptatPumpService  = true;
                            }
                        }
                        // With "5" the job also resumes at stage "3". If the gateway process is
                        // running, stage "3" still reads this same "5" from the file on the next
                        // tick and calls bColdUpdate. If the process is absent, the allow flag and
                        // the process check give two more triggers for the same call.
                        if (strFlagUpdated[0].ToString() == "5") 
                        {
                            startupdated = true;
                            if (IsProcessOpen(strGaldevioGatewaySvcProcess))
                            {
                                TypeofUpdate = WarmUpdate;
                                warmupdateprogress = "3";
                            }
                            else
                            {
                                TypeofUpdate = WarmUpdate;
                                warmupdateprogress = "3";
                                b_ChopheptatGaldevioGatewaySvc = true;
                            }
                        }
                    }
                    // strFlagUpdated is scratch space shared with tmrscan_Tick. Every user clears
                    // it after reading, so a stale value never reaches the next stage check.
                    strFlagUpdated = "";
                }
                catch (Exception Ex)
                {
                    Errorlog.WriteToErrorLog("Public AutoUpdated", Ex.Message, Ex.StackTrace, Ex.Source);
                }
            }
            else
            {
                // Each status string is compared exactly, so a status that matches none of the
                // four lines leaves only the heading on the label.
                lblinfo.Text = "Lỗi khởi động AutoUpdate.Nguyên nhân:\n";
                if (clsinfo.outReadInit == "Fail")lblinfo.Text +="Lỗi file config init.txt!\n";
                if (clsinfo.outReadInit == "Missing init.txt config file") lblinfo.Text += "Lỗi thiếu file config init.txt!\n";
                if (clsinfo.outReadSQLInfo == "Fail") lblinfo.Text += "Lỗi file config C:\\init.xml!\n";
                if (clsinfo.outReadSQLInfo == "Missing C:\\init.xml file") lblinfo.Text += "Lỗi thiếu file config C:\\init.xml!\n";
            }
           
        }
        /// <summary>
        /// Only CloseReason.UserClosing is cancelled, and that turns a close into hide-to-tray. The
        /// exit handlers call Application.Exit, which closes with a different reason, so those
        /// closes go through. Hide runs in both cases, which is harmless when the form is closing
        /// anyway.
        /// </summary>
        private void AutoUpdated_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                this.ShowInTaskbar = false;
                notifyAutoUpdate.Visible = true;
            }
            this.Hide();
        }
        /// <summary>
        /// Passed as the event code for routine ClsEventLog messages. Other calls pass codes such
        /// as "4002" through "4005" with the last argument true.
        /// </summary>
        private const string uflag = "500";
        /// <summary>
        /// TypeofUpdate never takes any other value in this class. The const exists so it can serve
        /// as a case label in tmrscan_Tick's switch.
        /// </summary>
        const string WarmUpdate = "WarmUpdate";
        /// <summary>
        /// Field initializers run before the constructor body, so this instance already exists when
        /// the constructor tests outReadInit and copies the out* members.
        /// </summary>
        private ClsAppInfo clsinfo = new ClsAppInfo();
        private ClsEventLog Eventlog = new ClsEventLog();
        private ErrorLogger Errorlog = new ErrorLogger();
        /// <summary>
        /// Filled by ReadFtpInfo in mode 1 and passed by downloadfile as NetworkCredential for both
        /// the index file and the package download.
        /// </summary>
        private string strFtpuser, strFtppass;
        /// <summary>
        /// urlinit is either "tcp" or the base URL for mode 1. fileinit names the index file that
        /// mode 1 downloads into the startup folder; Completed compares finished download names
        /// against it to tell the index apart from the package.
        /// </summary>
        private string urlinit, fileinit;
        private string agasdir;
        private string agaslogdir;

        /// <summary>
        /// resourceDownloadFolder receives the zip in mode 1, resourceDownloadHandle holds the zip
        /// that mode 2 unzips, and resourceDownloadFolderUnzip is the extraction root. Every
        /// Compare and copy method reads its new files from that root.
        /// </summary>
        private string resourceDownloadFolder;
        private string resourceDownloadHandle;
        private string resourceDownloadFolderUnzip;
        private string AutoSendMaildir;
        private string strFileUpdated;
        private string strFileDownload;

        /// <summary>
        /// These directories are joined directly to file names and passed to CopyAllFileinFolder as
        /// copy destinations, so each must end with a backslash.
        /// </summary>
        private string GaldevioGatewaySvcdir;
        private string TankServicedir;
        private string PumpServicedir;
        private string JalreNiaServicedir;
        private string GaldevioWebScadadir;
        private string resourceDowloadSQLScript;
        private string DBScriptdir;
        private string SQLScriptName;

        /// <summary>
        /// Each name is used both as a ServiceController service name and as a substring for
        /// process matching in IsProcessOpen and killprocess, so it has to fit both uses.
        /// </summary>
        private string strGaldevioGatewaySvcProcess;
        private string strTankServiceProcess;
        private string strPumpServiceProcess;
        private string strJalreNiaServiceProcess;
        private string strDatabase;

        /// <summary>
        /// These per-component flags in bColdUpdate go true only after a stop has been verified,
        /// and each is reset to false after its copy, so a later call starts from false.
        /// </summary>
        private bool bcheckProcessGaldevioGatewaySvcEnd;
        private bool bcheckProcessTankServiceEnd;
        private bool bcheckProcessPumpServiceEnd;
        private bool bcheckProcessJalreNiaServiceEnd;
        private bool bcheckGaldevioWebScadaIISEnd;
        private bool bcheckSQLScriptEnd;

        private string filenamedownload;
        /// <summary>
        /// Holds the '|'-separated fields of the mode 1 index file. It is public static and carries
        /// state across the two phases of Completed: phase one fills it, and phase two recognises
        /// the package download by comparing the file name with info[1].
        /// </summary>
        public static List<string> info = new List<string>();
        private string resultReadtxt;
        /// <summary>
        /// bresult is shared scratch for CompareTwoFileIsDifferrent, SetFlagUpdatedProgress and
        /// AddColumTableSql. Each call overwrites it, so its value is only meaningful as the return
        /// of the call that just ran.
        /// </summary>
        private bool bresult;
        private bool bResultIsProcessOpen;
        private bool bResultRunexe;
        private bool bresultCopyGaldevioLog;
        private bool bcheckagas;
        /// <summary>
        /// startupdated, startEmailUpdated and startS3MUpdated are the three jobs that tmrscan_Tick
        /// drives. A successful unzip sets all three; each is cleared when its job finishes.
        /// </summary>
        private bool startupdated;
        private bool result;
        private bool UnzipResult;
        private bool startApp;
        private bool bResultColdUpdate;
        private bool bresultkillprocess;
        private bool bresultCopyGaldevioFile;
        private bool bResultCopyFolder;
        private bool bReadFtpInfo;
        private bool bresultCopyJalreNia;
        private bool bcheckemail;
        private bool startEmailUpdated;

        private bool bcheckProcessGaldevioEnd;
        /// <summary>
        /// Counts tmrscan ticks from 0 to 1800, then wraps to 0. Stage timing in tmrscan_Tick uses
        /// this count, including the modulo-3 polls.
        /// </summary>
        private long indextimer;

        /// <summary>
        /// Backing field for getAydate's result; -999 marks a failed conversion.
        /// </summary>
        private int lresult;
        string Srvname, uid, pwd;
        string strdatabaseconfig, strdatabaselog;

        /// <summary>
        /// warmupdateprogress moves through "1" (compare files), "2" (wait for permission in the
        /// database), "3" (wait for a trigger, then update) and "5" (finished). Values not listed
        /// fall to the default case and do nothing.
        /// </summary>
        private string TypeofUpdate;
        private string strProcessName;
        private string strEmailProcess;

        /// <summary>
        /// When b_ChopheptatGaldevioGatewaySvc is true, the Galdevio job may stop the gateway
        /// without waiting for the database permission. It is set by the manual update button or by
        /// resume logic, and cleared after a successful bColdUpdate.
        /// </summary>
        private bool b_ChopheptatGaldevio;
        private bool b_ChopheptatGaldevioGatewaySvc;
        private bool b_ChopheptatPumpService;
        /// <summary>
        /// Path of the local two-character progress file. The constructor fixes it and creates the
        /// file if it is missing.
        /// </summary>
        private string updateprogresstxtpath;
        private string warmupdateprogress;
        private string strReadFlagUpdatedProgress;
        private string strFlagUpdated;

        /// <summary>
        /// 1 for the URL download path and 2 for the TCP path. DownloadUpdatedtxt ignores any other
        /// value.
        /// </summary>
        private int UpdateMode;
        private string S3M;
        private string S3Mdir;
        private string strS3MProcess;
        /// <summary>
        /// S3MUpdatedProgress uses the same stage codes as the Galdevio job, but the S3M job reads
        /// and writes the second character of the shared flag.
        /// </summary>
        private string S3MUpdatedProgress;
        private bool startS3MUpdated;
        private bool b_ChopheptatS3M;

        #region------timer
        /// <summary>
        /// Runs once a second on the UI thread and schedules everything. Every 1800 ticks, once
        /// about 120 ticks after start, and whenever ServerMulTcp raises its flag, it fetches or
        /// unpacks a package. Then it advances each active job by at most one stage. Each stage
        /// sets fields that the next tick reads, so no stage waits inside a single tick except the
        /// long-running update methods.
        /// </summary>
        private void tmrscan_Tick(object sender, EventArgs e)
        {
            try
            {
                indextimer++;
                // 1800 ticks at 1000 ms is 30 minutes. Resetting to 0 restarts the cycle, so the
                // 120-tick check and the modulo-3 polls keep seeing values 0 to 1799.
                if (indextimer == 1800)
                {
                    indextimer = 0;
                    DownloadUpdatedtxt(UpdateMode);
                }
                // One-time early check. startApp is cleared before the call, so later cycles that
                // pass 120 do not repeat it.
                if (startApp)
                {
                    if (indextimer == 120)
                    {
                        startApp = false;
                        DownloadUpdatedtxt(UpdateMode);
                    }
                }

                // The static flag is cleared before the check runs, so one raised flag causes
                // exactly one DownloadUpdatedtxt call. The time shown and saved uses a 12-hour
                // clock with an AM/PM marker.
                if (ServerMulTcp.receiveFromEgas == true)
                {
                    ServerMulTcp.receiveFromEgas = false;
                    DownloadUpdatedtxt(UpdateMode);
                    LastCheckUpdate.Text = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss tt");
                    JalreNia.Properties.Settings.Default.LastCheckedUpdate = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss tt");
                    JalreNia.Properties.Settings.Default.Save();
                }

                if (startupdated)
                {
                    switch (TypeofUpdate)
                    {
                        // WarmUpdate is the only case, because the constructor and both buttons
                        // only ever assign that value.
                        case WarmUpdate:
                            switch (warmupdateprogress)
                            {
                                case "1":
                                    // Each pair compares the unzipped copy with the installed file
                                    // through CompareTwoFileIsDifferrent. A component counts as
                                    // changed when the installed file is missing, or when the new
                                    // file is more than 3600 getAydate units newer and its size
                                    // differs.
                                    bool gatewayChanged = CompareTwoFileIsDifferrent(resourceDownloadFolderUnzip + "\\GaldevioGateway\\GaldevioGatewaySvc.exe", GaldevioGatewaySvcdir + "GaldevioGatewaySvc.exe");
                                    bool tankChanged = CompareTwoFileIsDifferrent(resourceDownloadFolderUnzip + "\\TankService\\TankService.exe", TankServicedir + "TankService.exe");
                                    bool pumpChanged = CompareTwoFileIsDifferrent(resourceDownloadFolderUnzip + "\\PumpService\\PumpService.exe", PumpServicedir + "PumpService.exe");
                                    bool webScadaChanged = CompareTwoFileIsDifferrent(resourceDownloadFolderUnzip + "\\GaldevioWebScada\\Web.config", GaldevioWebScadadir + "Web.config");
                                    bool sqlScriptChanged = CompareTwoFileIsDifferrent(resourceDownloadFolderUnzip + "\\DB\\UpdateDBGaldevio2.sql", DBScriptdir + "UpdateDBGaldevio2.sql");
                                    bool toolsChanged = CompareTwoFileIsDifferrent(resourceDownloadFolderUnzip + "\\JalreNia\\JalreNiaService.exe", JalreNiaServicedir + "JalreNiaService.exe");

                                    // Nothing differs, but bColdUpdate is still called. It runs
                                    // the same six comparisons, finds nothing, touches nothing and
                                    // returns true, which ends the job at stage "5".
                                    if (!gatewayChanged && !tankChanged && !pumpChanged && !webScadaChanged && !sqlScriptChanged && !toolsChanged)
                                    {
                                        Eventlog.WriteToEventlog("Khong co ban cap nhat Galdevio moi", "",uflag, false);
                                        lblinfo.Text ="Không có bản cập nhật Galdevio mới.\nPhiên bản hiện tại của bạn là mới nhất!";
                                        if (bColdUpdate())
                                        {
                                            startupdated = false;
                                            warmupdateprogress = "5";
                                        }
                                    }
                                    else
                                    {
                                        // Set by the manual update button or by resume logic. It
                                        // skips the permission handshake and goes straight to
                                        // stage "3", where the same flag triggers bColdUpdate.
                                        if (b_ChopheptatGaldevioGatewaySvc)
                                        {
                                            warmupdateprogress = "3";
                                        }
                                        else
                                        {
                                            // Builds a readable list for the event log and label.
                                            // For example, a changed gateway and pump give
                                            // "GaldevioGatewayService;PumpService;". The last two
                                            // names are appended without a separator.
                                            string updatelist = (gatewayChanged ? "GaldevioGatewayService;" : "") + (tankChanged ? "TankService;" : "") + (pumpChanged ? "PumpService;" : "") + (webScadaChanged ? "GaldevioWebScada;" : "") + (sqlScriptChanged ? "SQLScript" : "") + (toolsChanged ? "JalreNia" : "");
                                            Eventlog.WriteToEventlog("Co file cap nhat Galdevio moi;" + updatelist, "", "4002", true);
                                            lblinfo.Text = "Có bản cập nhật Galdevio mới \nThông báo cập nhật đến người dùng!\nCác bản cập nhật bao gồm:" + updatelist;

                                            // Publishes "update waiting" by setting the first
                                            // character of the database flag to "1" and keeping
                                            // the second, so "99" becomes "19". The stage moves to
                                            // "2" only after the write succeeds or the value
                                            // already starts with "1". An empty read, which means
                                            // the query failed, leaves stage "1" to be retried on
                                            // the next tick.
                                            strFlagUpdated = ReadFlagUpdatedProgress();
                                            if (strFlagUpdated != "")
                                            {
                                                if (strFlagUpdated[0].ToString() != "1")
                                                {
                                                    if (SetFlagUpdatedProgress("1" + strFlagUpdated[1])) warmupdateprogress = "2";
                                                }
                                                else warmupdateprogress = "2";
                                            }
                                            strFlagUpdated = "";
                                        }
                                    }
                                    break;
                                case "2":
                                    // The database is read only when indextimer % 3 == 1, which is
                                    // every third second. The S3M job polls on remainder 2, so the
                                    // two jobs never query on the same tick.
                                    if (indextimer % 3 == 1)
                                    {
                                        strFlagUpdated = ReadFlagUpdatedProgress();
                                        if (strFlagUpdated != "")
                                        {
                                            // The job advances only when the database flag starts
                                            // with "3". No call in this class writes "3" as the
                                            // first database character. Once "3" is seen, it is
                                            // mirrored into the local file, so a restart resumes
                                            // at stage "3" through the constructor.
                                            if (strFlagUpdated[0].ToString() == "3")
                                            {
                                                Eventlog.WriteToEventlog("Egas cho phep cap nhat", "", "4003", true);
                                                lblinfo.Text = "Egas cho phép cập nhật";

                                                Writetxt(updateprogresstxtpath, "3" + strFlagUpdated[1]);
                                                warmupdateprogress = "3";
                                            }
                                        }
                                        strFlagUpdated = "";
                                    }
                                    break;
                                case "3":
                                    // Stage "3" has three independent triggers, checked in order
                                    // within one tick, and any of them runs bColdUpdate. The first
                                    // is the local file starting with "5"; no write in this class
                                    // puts "5" first. The second is the allow flag. The third is
                                    // the gateway process being absent.
                                    strFlagUpdated = ReadTxt(updateprogresstxtpath);
                                    if (strFlagUpdated != "")
                                    {
                                        if (strFlagUpdated[0].ToString() == "5")
                                        {
                                            Eventlog.WriteToEventlog("Tien hanh cap nhat", "-All Pump is idle", uflag, false);
                                            lblinfo.Text = "All pumps are idle.Tiến hành cập nhật";
                                            if (bColdUpdate())
                                            {
                                                startupdated = false;
                                                warmupdateprogress = "5";
                                                b_ChopheptatGaldevioGatewaySvc = false;
                                            }
                                        }
                                    }
                                    strFlagUpdated = "";

                                    // Manual or resumed permission. The flag is cleared after
                                    // success, so later ticks do not repeat the update.
                                    if (b_ChopheptatGaldevioGatewaySvc)
                                    {
                                        Eventlog.WriteToEventlog("Tien hanh cap nhat", "-Cho phep tat Galdevio", uflag, false);
                                        lblinfo.Text = "Cho phép tắt Galdevio. Tiến hành cập nhật";
                                        if (bColdUpdate())
                                        {
                                            startupdated = false;
                                            warmupdateprogress = "5";
                                            b_ChopheptatGaldevioGatewaySvc = false;
                                        }
                                    }

                                    // Uses the literal "GaldevioGatewaySvc" as a process-name
                                    // substring, not strGaldevioGatewaySvcProcess. If no such
                                    // process runs, nothing needs to be stopped, so the update
                                    // proceeds without permission.
                                    if (!IsProcessOpen("GaldevioGatewaySvc"))
                                    {
                                        Eventlog.WriteToEventlog("Tien hanh cap nhat", "-Galdevio was power off", uflag, false);
                                        lblinfo.Text = "Galdevio was power off.Tiến hành cập nhật";
                                        if (bColdUpdate())
                                        {
                                            startupdated = false;
                                            warmupdateprogress = "5";
                                            b_ChopheptatGaldevioGatewaySvc = false;
                                        }
                                    }

                                    break;
                                default:
                                    break;
                            }
                            break;
                        default:
                            break;
                    }
                }

                // bColdEmailUpdate returns false only when it throws. In that case the email job
                // is retried on every tick; otherwise one attempt clears the job.
                if (startEmailUpdated)
                {
                    if (bColdEmailUpdate())
                    {
                        startEmailUpdated = false;
                    }
                }

                // Same stage scheme as the Galdevio job, but driven by the KTMS folder in the
                // package and by the second character of the shared flag.
                if (startS3MUpdated)
                {
                    switch (S3MUpdatedProgress)
                    {
                        case "1":
                            // CompareFileUpdated returns a '|'-terminated list of file names, or
                            // "" when S3Mdir does not exist or nothing differs. Both cases end the
                            // job here at stage "5".
                            if (CompareFileUpdated(S3Mdir, resourceDownloadFolderUnzip+@"\KTMS\")!="")
                            {
                                if (b_ChopheptatS3M)
                                {
                                    S3MUpdatedProgress = "3";
                                }
                                else
                                {
                                    Eventlog.WriteToEventlog("Co file cap nhat S3M moi", "", "4002", false);

                                    // Sets only the second character to "1", so "59" becomes "51".
                                    // As for the Galdevio job, the stage moves on only after the
                                    // write succeeds or the value is already "1".
                                    strFlagUpdated = ReadFlagUpdatedProgress();
                                    if (strFlagUpdated != "")
                                    {
                                        if (strFlagUpdated[1].ToString() != "1")
                                        {
                                            if (SetFlagUpdatedProgress(strFlagUpdated[0] + "1")) S3MUpdatedProgress = "2";
                                        }
                                        else S3MUpdatedProgress = "2";
                                    }
                                    strFlagUpdated = "";
                                }
                            }
                            else
                            {
                                startS3MUpdated = false;
                                S3MUpdatedProgress = "5";
                                Eventlog.WriteToEventlog("Khong co ban cap nhat S3M moi", "", uflag, false);
                            }
                            break;
                        case "2":
                            // Polls on remainder 2 of every three ticks, one tick after the
                            // Galdevio poll.
                            if (indextimer% 3==2)
                            {
                                strFlagUpdated = ReadFlagUpdatedProgress();
                                if (strFlagUpdated != "")
                                {
                                    // Permission is the second database character being "3". It is
                                    // mirrored into the local file next to the current first
                                    // character, and the allow flag set here is what stage "3"
                                    // tests.
                                    if (strFlagUpdated[1].ToString() == "3")
                                    {
                                        Eventlog.WriteToEventlog("Egas cho phep cap nhat S3M", "", "4003", false);

                                        Writetxt(updateprogresstxtpath, strFlagUpdated[0] + "3");
                                        S3MUpdatedProgress = "3";
                                        b_ChopheptatS3M = true;
                                    }
                                }
                                strFlagUpdated = "";
                            }
                            break;
                        case "3":
                            // A failed bColdS3MUpdate sends the job back to stage "1" with
                            // permission cleared. After a rollback the installed files still
                            // differ from the package, so stage "1" writes "1" again and the
                            // permission handshake starts over.
                            if (b_ChopheptatS3M)
                            {
                                Eventlog.WriteToEventlog("Tien hanh cap nhat", "-Cho phep tat S3M", uflag, false);
                                lblinfo.Text = "Cho phep tat S3M";
                                if (bColdS3MUpdate())
                                {
                                    startS3MUpdated = false;
                                    S3MUpdatedProgress = "5";
                                    b_ChopheptatS3M = false;
                                    lblinfo.Text ="Cap nhat KTMS Thanh Cong";
                                }
                                else
                                {
                                    S3MUpdatedProgress = "1";
                                    b_ChopheptatS3M = false;
                                    lblinfo.Text = "Cap nhat KTMS Lai";
                                }
                            }
                            break;
                    }
                }
                    
            }
            catch(Exception Ex)
            {
                // One exception ends this tick only. All stage fields keep their values, so the
                // same stage runs again a second later.
                Errorlog.WriteToErrorLog("TmrScan", Ex.Message, Ex.StackTrace, Ex.Source);
            }
        }
		#endregion
		
        /// <summary>
        /// Restores the two start-up checkboxes from user settings. checkStartS3M is not restored
        /// and is hidden in the designer. Exceptions from the settings are ignored, which leaves
        /// the boxes unchecked.
        /// </summary>
        private void AutoUpdated_Load(object sender, EventArgs e)
        {
            try {
				checkStartGaldevioUpdated.Checked = JalreNia.Properties.Settings.Default.checkAU;
				checkStartAutoSendMail.Checked = JalreNia.Properties.Settings.Default.checkSM;
            } catch (Exception)
            {
            }
			
        }

        /// <summary>
        /// This one-argument overload waits at most 3 seconds and only calls Start when the service
        /// reports Stopped. InvalidOperationException is swallowed. result starts true and is never
        /// changed, so every call that does not throw returns true.
        /// </summary>
        private bool StartService(String servicename)
        {
            bool result = true;
            TimeSpan timeout = new TimeSpan(0, 0, 3);
            ServiceController MyService;
            MyService = new ServiceController();
            MyService.ServiceName = servicename;


            if (MyService.Status == ServiceControllerStatus.Stopped)
            {


                try
                {
                    MyService.Start();
                    MyService.WaitForStatus(ServiceControllerStatus.Running, timeout);
                }
                catch (InvalidOperationException)
                {
                }

            }

            return result;
        }

        /// <summary>
        /// Kills every process whose name contains processname, except the two listed names, and
        /// waits without a timeout for each one to exit. That wait runs on the UI thread when
        /// called from tmrscan_Tick. The first exception stops the loop, leaves any remaining
        /// matches running and returns false.
        /// </summary>
        private bool killprocess(string processname)
        {
            bresultkillprocess = true;
            try
            {
                Process[] AllProcesses = Process.GetProcesses();
                
                for (int i = 0; i < AllProcesses.Length; i++)
                {
                    Process P = AllProcesses[i];

                    // The check is a case-sensitive substring match, so a short name also matches
                    // longer process names. The two exclusions keep matching from killing those
                    // two processes.
                    if (P.ProcessName.Contains(processname) && P.ProcessName != "GaldevioUpdated" && P.ProcessName != "GaldevioTemperature")
                    {
                        P.Kill();
                        P.WaitForExit();
                    }
                }
                
            }
            catch (Exception Ex)
            {
                bresultkillprocess = false;
                Errorlog.WriteToErrorLog("KillProcess", Ex.Message, Ex.StackTrace, Ex.Source);
            }

            return bresultkillprocess;

        }

        /// <summary>
        /// Reports whether any running process name contains name, with the same two exclusions as
        /// killprocess. The loop has no early exit, but the result is the same once one match is
        /// found. An exception while listing returns false, which callers read as "not running".
        /// </summary>
        private bool IsProcessOpen(string name)
        {
            bResultIsProcessOpen = false;
            try
            {
                Process[] AllProcesses = Process.GetProcesses();

                for (int i = 0; i < AllProcesses.Length; i++)
                {
                    Process P = AllProcesses[i];
                    if (P.ProcessName.Contains(name) && P.ProcessName != "GaldevioUpdated" && P.ProcessName != "GaldevioTemperature")
                    {
                        bResultIsProcessOpen = true;
                    }
                }
            }
            catch (Exception Ex)
            {
                bResultIsProcessOpen =false ;
                Errorlog.WriteToErrorLog("IsProcessOpen", Ex.Message, Ex.StackTrace, Ex.Source);
            }
            return bResultIsProcessOpen;
        }
        /// <summary>
        /// Counts watcher ticks, which equal seconds, spent waiting for the port to become free.
        /// </summary>
        private int CountWaitPortClosed = 0;
        /// <summary>
        /// Each second, checks whether port 2015 has an active TCP listener. If it does not, the
        /// handler starts the receiver once, turns itself off and enables tmrscan. While the port
        /// is taken, tmrscan stays disabled, so no update check runs until the port frees up.
        /// </summary>
        private void TimerWaitListenerPort_Tick(object sender, EventArgs e)
        {
            CountWaitPortClosed++;
            // The free-port test always uses 2015, while the receiver below listens on the port
            // parsed from clsinfo.outfileinit. It falls back to 2015 only when parsing fails.
            if (!PortInUse(2015))
            {
                ThreadStart startReceiver = new ThreadStart(() =>
                {
                    int port = 2015;
                    try
                    {
                        port = int.Parse(clsinfo.outfileinit);
                    }
                    catch (Exception exc){
                        Errorlog.WriteToErrorLog("port tcp config", exc.Message, exc.StackTrace, exc.Source);
                    }
                    // The thread only runs the ServerMulTcp constructor and does not keep the
                    // instance. Because the thread is a background thread, it does not keep the
                    // process alive on exit.
                    ServerMulTcp server = new ServerMulTcp(port);
                });

                Thread bootThread = new Thread(startReceiver);
                bootThread.IsBackground = true;
                bootThread.Start();

                // Turning the watcher off here means the receiver is started at most once per run,
                // even if it later stops.
                TimerWaitListenerPort.Enabled = false;

                tmrscan.Interval = 1000;
                tmrscan.Enabled = true;
                lblinfo.Text = "Khởi động cập nhật Galdevio tự động!\nChờ nhận file cập nhật từ ApiGaldevioCloud.";
            }
            else
            {
                // tmrscan is disabled on every busy tick. At 86400 ticks, one day at the 1000 ms
                // interval, the watcher stops and the label says the start failed; no receiver is
                // started after that.
                tmrscan.Interval = 1000;
                tmrscan.Enabled = false;
                lblinfo.Text = "Khởi động cập nhật Galdevio tự động!!!\nLỗi Port 2015 đang sử dụng bởi ứng dụng khác. Đang chờ " + CountWaitPortClosed +" giây" ;
                if (CountWaitPortClosed == 86400)
                {
                    lblinfo.Text = "Khởi động cập nhật Galdevio tự động thất bại!!!\nLỗi Port 2015 đang sử dụng bởi ứng dụng khác. Vui lòng kiểm tra lại";
                    TimerWaitListenerPort.Enabled = false;
                }
            }
        }
        /// <summary>
        /// Only active TCP listeners count, so a port used only by outgoing or established
        /// connections reports false.
        /// </summary>
        public static bool PortInUse(int port)
        {
            bool inUse = false;

            IPGlobalProperties ipProperties = IPGlobalProperties.GetIPGlobalProperties();
            IPEndPoint[] ipEndPoints = ipProperties.GetActiveTcpListeners();

            foreach (IPEndPoint endPoint in ipEndPoints)
            {
                if (endPoint.Port == port)
                {
                    inUse = true;
                    break;
                }
            }

            return inUse;
        }

        /// <summary>
        /// Splits the whole file on '|' with no trimming. For example, "a|b|c" gives three items,
        /// and a trailing newline stays inside the last item. A missing file or a read error
        /// returns an empty list, which Completed's Count &gt; 3 test then rejects.
        /// </summary>
        private List<string > ReadUpdatedtxt(string path)
        {
            List<string> result = new List<string>();
            try
            {
                if (File.Exists(path))
                {
                    string file = File.ReadAllText(path);
                    string[] detail = file.Split('|');
                    foreach (var item in detail)
                    {
                        result.Add(item);
                    }
                }
            }
            catch (Exception Ex)
            {
                Errorlog.WriteToErrorLog("ReadUpdatedtxt", Ex.Message, Ex.StackTrace, Ex.Source);
            }
            
            return result;
        }

        /// <summary>
        /// Overwrites the whole file only when it already exists. A missing file returns true
        /// without writing anything. The result is kept in the shared field result, and callers
        /// ignore it.
        /// </summary>
        private bool Writetxt(string paths,string value)
        {
            try
            {
                result = true;
                if (File.Exists(paths))
                {
                    File.WriteAllText(paths, value);
                }
            }
            catch (Exception e)
            {
                result = false;
                Errorlog.WriteToErrorLog("SetUpdatedProgress", e.Message, e.StackTrace, e.Source);
            }
            return result;
        }

        /// <summary>
        /// Concatenates all lines into one string, so callers can index its first and second
        /// characters directly. A missing file skips the reset, so the method returns the field's
        /// previous value, which is null before any successful read. A read error returns "".
        /// </summary>
        private string ReadTxt(string paths)
        {
            try
            {
                if (File.Exists(paths))
                {
                    resultReadtxt = "";
                    string[] list = System.IO.File.ReadAllLines(paths);
                    for (int i = 0; i < list.Length; i++)
                    {
                        resultReadtxt += list[i];
                    }
                }
                
            }
            catch (Exception e)
            {
                resultReadtxt = "";
                Errorlog.WriteToErrorLog("ReadTxt", e.Message, e.StackTrace, e.Source);
            }

            return resultReadtxt;
        }

        /// <summary>
        /// Downloads furl + dfile into destination + dfile with WebClient and the mode 1
        /// credentials. On success it calls Completed synchronously, and Completed may start the
        /// next download, so the caller gets the name back only after that whole chain has run. On
        /// any failure it returns null and Completed is not called.
        /// </summary>
        private string downloadfile(string furl, string dfile, string destination)
        {
            string local = destination + dfile;
            string remote = furl + dfile;
            try
            {
                using (var client = new WebClient())
                {
                    client.Credentials = new NetworkCredential(strFtpuser, strFtppass);
                    var data = client.DownloadData(remote);
                    using (var stream = File.Create(local))
                    {
                        stream.Write(data, 0, data.Length);
                        stream.Close();
                    }
                }
            }
            catch (Exception e)
            {
                // null is the failure marker that both the check below and DownloadUpdatedtxt's
                // assignment rely on.
                dfile = null;
                Errorlog.WriteToErrorLog("DownloadFile", e.Message, e.StackTrace, e.Source);

            }
            if (dfile != null)
            {
                Completed(dfile);
            }
            return dfile;
        }

        /// <summary>
        /// Decides from the index file fields whether the Galdevio files need an update: data[2]
        /// and data[3] are the time and size for galdevio.exe, data[4] and data[5] for Tools.exe,
        /// and data[6] and data[7] for Galdevio.aspx in agaslogdir. A file counts as updated when
        /// the remote time is more than 3600 getAydate units ahead and its size differs, or when
        /// the local file is missing. Each later file is checked only while nothing has matched
        /// yet.
        /// </summary>
        private bool CheckGaldevioUpdated(List<string> data)
        {
            try
            {
                bcheckagas = false;
                if (File.Exists(agasdir + @"\galdevio.exe"))
                {
                    DateTime agasdate = File.GetLastWriteTime(agasdir + "\\galdevio.exe");
                    Int64 agassize = new System.IO.FileInfo(agasdir + @"\galdevio.exe").Length;
                    // Worked case: data[2] = 5000000 and a local time of 4990000 give 10000, which
                    // is over 3600, so the sizes decide. A local time of 4998000 gives 2000, so
                    // there is no update whatever the size.
                    if ((Convert.ToInt32(data[2]) - getAydate(agasdate)) > 3600)
                    {
                        if (agassize != Convert.ToInt64(data[3]))
                        {
                            bcheckagas = true;
                            Eventlog.WriteToEventlog("Co file Galdevio moi", "", uflag, false);
                            lblinfo.Text = "Co file Galdevio updated";
                        }
                        else
                        {
                            Eventlog.WriteToEventlog("No have updated. Size is equal", "", uflag, false);
                            lblinfo.Text = "No have updated. Size is equal";
                        }
                    }
                    else
                    {
                        lblinfo.Text ="Khong co file cap nhat moi hoac da cap nhat roi";
                    }
                }
                else
                {
                    bcheckagas = true;
                }

                // Reached only when galdevio.exe gave no update. A missing Tools.exe counts as an
                // update.
                if (!bcheckagas)
                {
                    if (File.Exists(agasdir + "\\Tools.exe"))
                    {
                        DateTime agastooldate = File.GetLastWriteTime(agasdir + "\\Tools.exe");
                        Int64 jalreniasize = new System.IO.FileInfo(agasdir + @"\Tools.exe").Length;
                        if ((Convert.ToInt32(data[4]) - getAydate(agastooldate)) > 3600)
                        {
                            if (jalreniasize != Convert.ToInt64(data[5]))
                            {
                                bcheckagas = true;

                                Eventlog.WriteToEventlog("Co file JalreNia updated", "", uflag, false);
                                lblinfo.Text = "Co file JalreNia updated";
                            }
                        }
                    }
                    else
                    {
                        bcheckagas = true;
                    }
                }

                // Same rule for the web page, using fields 6 and 7.
                if (!bcheckagas)
                {
                    if (File.Exists(agaslogdir + @"\Galdevio.aspx"))
                    {
                        DateTime aspxdate = File.GetLastWriteTime(agaslogdir + @"\Galdevio.aspx");
                        Int64 aspxsize = new System.IO.FileInfo(agaslogdir + @"\Galdevio.aspx").Length;
                        if ((Convert.ToInt32(data[6]) - getAydate(aspxdate)) > 3600)
                        {
                            if (aspxsize != Convert.ToInt64(data[7]))
                            {
                                bcheckagas = true;
                                
                                Eventlog.WriteToEventlog("Co file GaldevioAspx updated", "", uflag, false);
                                lblinfo.Text = "Co file Galdevio aspx updated";
                            }
                        }
                    }
                    else
                    {
                        bcheckagas = true;
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, including an index file with fewer than eight fields that makes
                // data[7] throw, counts as "no update".
                bcheckagas = false;
                Errorlog.WriteToErrorLog("CheckGaldevioUpdated", e.Message, e.StackTrace, e.Source);
            }

            return bcheckagas;
        }

        /// <summary>
        /// Applies the same time-and-size rule to AutoSendMail.exe using fields 8 and 9. A missing
        /// local file counts as an update, and too few fields throw and count as none.
        /// </summary>
        private bool CheckEmailUpdated(List<string> data)
        {
            try
            {
                bcheckemail = false;

                if (!bcheckemail)
                {
                    if (File.Exists(AutoSendMaildir + "\\AutoSendMail.exe"))
                    {
                        DateTime AutoSendMail = File.GetLastWriteTime(AutoSendMaildir + "\\AutoSendMail.exe");
                        Int64 agassize = new System.IO.FileInfo(AutoSendMaildir + @"\AutoSendMail.exe").Length;
                        if ((Convert.ToInt32(data[8]) - getAydate(AutoSendMail)) > 3600)
                        {
                            if (agassize != Convert.ToInt64(data[9]))
                            {
                                bcheckemail = true;
                                Eventlog.WriteToEventlog("Co file AutoSendMail updated", "", uflag, false);
                            }
                        }
                    }
                    else
                    {
                        bcheckemail = true;
                    }
                }
            }
            catch (Exception ex)
            {
                bcheckemail = false;
                Errorlog.WriteToErrorLog("CheckAutoSendMailUpdated", ex.Message, ex.StackTrace, ex.Source);
            }

            return bcheckemail;
        }

        /// <summary>
        /// Mode 2 entry point. It empties the extraction folder, unzips the named file from
        /// resourceDownloadHandle and, on success, starts all three jobs at stage "1". If the zip
        /// is missing or fails to extract, the folder is left empty and no job starts.
        /// </summary>
        private void Completed_for_Tcp(string filenamedownload)
        {
            try
            {
                if (Directory.Exists(resourceDownloadFolderUnzip))
                {
                    // Clearing first means files from an earlier package cannot remain and be
                    // compared as if they were new.
                    delefileinfolder(resourceDownloadFolderUnzip);
                }

                if (File.Exists(resourceDownloadHandle + "\\" + filenamedownload))
                {
                    if (!Directory.Exists(resourceDownloadFolderUnzip)) Directory.CreateDirectory(resourceDownloadFolderUnzip);
                    if (unZip(resourceDownloadHandle + "\\" + filenamedownload, resourceDownloadFolderUnzip))
                    {
                        // The Galdevio job starts at stage "1" even if a previous run was waiting
                        // at another stage, so a new package restarts the comparison.
                        startupdated = true;
                        warmupdateprogress = "1";
                        Eventlog.WriteToEventlog("Check Galdevio updated daily", "",uflag, false);
                        startEmailUpdated = true;

                        startS3MUpdated = true;
                        S3MUpdatedProgress = "1";
                        lblinfo.Text = "Unzip done. Check Galdevio updated";
                    }
                }
            }
            catch (Exception ex)
            {
                Errorlog.WriteToErrorLog("Completed_tcp", ex.Message, ex.StackTrace, ex.Source);
            }
        }

        /// <summary>
        /// Starts one update check. In mode 1 it downloads the index file; the download calls
        /// Completed, which may download and unzip the package in the same call. In mode 2 it
        /// unzips the configured package file from disk. Any other mode does nothing.
        /// </summary>
        private void DownloadUpdatedtxt(int UpdateMode)
        {
            try
            {
                switch (UpdateMode)
                {
                    case 1:
                        // The previous index file is deleted first, so the file in the startup
                        // folder always comes from this download or does not exist.
                        if (File.Exists(Application.StartupPath + "\\" + fileinit)) { File.Delete(Application.StartupPath + "\\" + fileinit); }
                        Eventlog.WriteToEventlog("Downloading file ", urlinit + fileinit, uflag, false);
                        lblinfo.Text = "Downloading file " + urlinit + fileinit;
                        filenamedownload = downloadfile(urlinit, fileinit, Application.StartupPath + "\\");                        
                        break;
                    case 2:
                        Completed_for_Tcp(strFileUpdated);
                        break;
                    default:
                        break;
                }

            }  
            catch (Exception ex)
            {
                Errorlog.WriteToErrorLog("DownloadUpdatedtxt", ex.Message, ex.StackTrace, ex.Source);
            }
        }

        /// <summary>
        /// Updates AutoSendMail only when its unzipped exe differs from the installed one. It kills
        /// the running process, copies the folder, rewrites the Run entry when the exe is present,
        /// and launches the exe again. The result stays true unless something throws, because
        /// bCopyAutoSendMail and the other helpers catch their own errors.
        /// </summary>
        private bool bColdEmailUpdate()
        {
            bool result = true;
            try
            {
                if (CompareTwoFileIsDifferrent(resourceDownloadFolderUnzip + "\\AutoSendMail\\AutoSendMail.exe", AutoSendMaildir + "\\AutoSendMail.exe"))
                {
                    if (killprocess(strEmailProcess)) ;
                    if (bCopyAutoSendMail()) ;
                    if (File.Exists(AutoSendMaildir + "\\AutoSendMail.exe"))
                    {
                        // Removing and re-adding the Run value rewrites it with the current path.
                        // checkSM ends true only if the add succeeds.
                        if (RemoveFromStartup("AutoSendMail"))
                        {
                            Eventlog.WriteToEventlog("AutoSendMail Remove From Startup-auto", "",uflag, false);
                            JalreNia.Properties.Settings.Default.checkSM = false;
                            JalreNia.Properties.Settings.Default.Save();
                        }
                        if (RunOnStartup("AutoSendMail", AutoSendMaildir + strEmailProcess))
                        {
                            JalreNia.Properties.Settings.Default.checkSM = true;
                            JalreNia.Properties.Settings.Default.Save();

                        }
                    }
                    else
                    {
                        Eventlog.WriteToEventlog("khong co file AutoSendMail","", uflag, false);
                    }
                    if (bRunexe(AutoSendMaildir + "\\AutoSendMail.exe")) { Eventlog.WriteToEventlog("Da xong cap nhat AutoSendMail ", "", uflag, false); }
                }
            }
            catch (Exception e)
            {
                result = false;
                Errorlog.WriteToErrorLog("ColdEmailUpdate", e.Message, e.StackTrace, e.Source);
            }

            return result;
        }

        /// <summary>
        /// Runs the full Galdevio update for whichever of six components differ. It marks "7" in
        /// both progress stores and then updates, in this order: the IIS site, TankService,
        /// PumpService, the gateway service, the SQL script and the JalreNia service. Each
        /// component has its own try, so one failure does not stop the others. It returns true
        /// unless code outside those blocks throws, so a component that fails to stop still yields
        /// true.
        /// </summary>
        private bool bColdUpdate()
        {
            bResultColdUpdate = true;
            string flag = "";
            try
            {
                bool gatewayChanged = CompareTwoFileIsDifferrent(resourceDownloadFolderUnzip + "\\GaldevioGateway\\GaldevioGatewaySvc.exe", GaldevioGatewaySvcdir + "GaldevioGatewaySvc.exe");
                bool tankChanged = CompareTwoFileIsDifferrent(resourceDownloadFolderUnzip + "\\TankService\\TankService.exe", TankServicedir + "TankService.exe");
                bool pumpChanged = CompareTwoFileIsDifferrent(resourceDownloadFolderUnzip + "\\PumpService\\PumpService.exe", PumpServicedir + "PumpService.exe");
                bool webScadaChanged = CompareTwoFileIsDifferrent(resourceDownloadFolderUnzip + "\\GaldevioWebScada\\Web.config", GaldevioWebScadadir + "Web.config");
                bool sqlScriptChanged = CompareTwoFileIsDifferrent(resourceDownloadFolderUnzip + "\\DB\\UpdateDBGaldevio2.sql", DBScriptdir + "UpdateDBGaldevio2.sql");
                bool toolsChanged = CompareTwoFileIsDifferrent(resourceDownloadFolderUnzip + "\\JalreNia\\JalreNiaService.exe", JalreNiaServicedir + "JalreNiaService.exe");

                // When nothing differs the method returns true without touching services or flags,
                // which is what stage "1" relies on when it calls it with no changes.
                if (gatewayChanged || tankChanged || pumpChanged || webScadaChanged || sqlScriptChanged || toolsChanged)
                {
                    // Keeps the S3M character: "19" becomes "79". ReadFlagUpdatedProgress pads
                    // single characters, so a length of 1 or less here means the read failed and
                    // returned "". In that case both stores get just "7".
                    flag = ReadFlagUpdatedProgress();
                    if (flag.Length > 1)
                    {
                        if (SetFlagUpdatedProgress("7" + flag[1])) { };
                        if (Writetxt(updateprogresstxtpath, "7" + flag[1])) { };

                    }
                    else
                    {
                        if (SetFlagUpdatedProgress("7")) { };
                        if (Writetxt(updateprogresstxtpath, "7")) { };
                    }

                    try
                    {
                        // ServerManager opens the IIS configuration through
                        // Microsoft.Web.Administration. It is created even when the web part is
                        // unchanged, so a failure here lands in the catch that reports a web
                        // update failure.
                        ServerManager manager = new ServerManager();
                        if (webScadaChanged)
                        {
                            lblinfo.Text += "\nBắt đầu cập nhật GaldevioWebScada...";

                            // CompareTwoFileIsDifferrent reports a change when the installed
                            // Web.config is missing, so that case reaches this branch. Here it is
                            // skipped rather than installed fresh.
                            if (!System.IO.File.Exists(GaldevioWebScadadir + "Web.config"))
                            {
                                lblinfo.Text += "\nThư mục cài đặt Galdevio không tồn tại GaldevioWebScada. Bỏ qua cập nhật";
                                bcheckGaldevioWebScadaIISEnd = false;
                            }
                            else
                            {
                                //stop GaldevioWebScada IIS 
                                try
                                {
                                    bool siteFound = false;
                                    // Stops every site named exactly "GaldevioWebScada". A missing
                                    // site or a failed stop still sets the flag, so the copy runs
                                    // either way.
                                    for (int i = 0; i < manager.Sites.Count; i++)
                                    {
                                        Site site = manager.Sites[i];
                                        if (site.Name == "GaldevioWebScada")
                                        {
                                            siteFound = true;
                                            site.Stop();
                                            lblinfo.Text += "\nDừng IIS GaldevioWebScada thành công.\n";
                                        }
                                    }
                                    if (!siteFound) lblinfo.Text +="\nKhông tồn tại IIS GaldevioWebScada.\n";
                                    bcheckGaldevioWebScadaIISEnd = true;
                                }
                                catch
                                {
                                    lblinfo.Text += "\nDừng IIS GaldevioWebScada thất bại.\n";
                                    bcheckGaldevioWebScadaIISEnd = true;
                                }

                            }
                            // Copies the whole unzipped site folder over the installed one, then
                            // starts the site again whether or not the copy worked.
                            if (bcheckGaldevioWebScadaIISEnd)
                            {
                                if (bCopyNew_GaldevioFile(resourceDownloadFolderUnzip + @"\GaldevioWebScada\", GaldevioWebScadadir))
                                {
                                    lblinfo.Text += "Copy thư mục GaldevioWebScada thành công.\n";
                                }
                                else
                                {
                                    Errorlog.WriteToErrorLog("Copy GaldevioWebScadaFile", "", "", "");
                                }
                                bcheckGaldevioWebScadaIISEnd = false;

                                //start GaldevioWebScada IIS
                                try
                                {
                                    for (int i = 0; i < manager.Sites.Count; i++)
                                    {
                                        Site site = manager.Sites[i];
                                        if (site.Name == "GaldevioWebScada")
                                        {
                                            site.Start();
                                            lblinfo.Text +="Cập nhật GaldevioWebScada xong. GaldevioWebScada IIS Running!\n";
                                        }
                                    }
                                }
                                catch
                                {
                                    lblinfo.Text += "Cập nhật GaldevioWebScada xong.GaldevioWebScada IIS Stopped.\n";
                                }

                            }

                        }
                    }
                    catch
                    {
                        lblinfo.Text += "Cập nhật GaldevioWebScada thất bại!!!\n";
                        Eventlog.WriteToEventlog("Loi cap nhat Galdevio; GaldevioWebScada", "", "4005", true);
                    }

                    //Tankservice
                    try
                    {
                        // Stopping is tried in two rounds, first as a service and then by killing
                        // processes. Each round uses the configured name and the literal
                        // "Tankservice", which differ in case and so match different processes.
                        // The update copies only if the check after the two rounds finds neither a
                        // non-stopped service nor a process.
                        if (tankChanged)
                        {
                            lblinfo.Text += "\nBắt đầu cập nhật TankService...";

                            if (IsServiceOpen(strTankServiceProcess))
                            {
                                if (!StopService(strTankServiceProcess,5000))
                                {
                                    if (killprocess(strTankServiceProcess) || killprocess("Tankservice") )
                                    {}
                                    else lblinfo.Text += "\nDừng Tank Service lỗi lần 1";
                                }
                            }

                            if (IsProcessOpen(strTankServiceProcess) || IsProcessOpen("Tankservice"))
                            {
                                if (killprocess(strTankServiceProcess)||killprocess("Tankservice"));
                                else
                                {
                                    if (StopService(strTankServiceProcess, 5000))
                                    { }
                                    else lblinfo.Text += "\nDừng Tank Service lỗi lần 2";
                                }
                            }
                            

                            // Service "open" means any state other than Stopped, so a service
                            // still in StopPending blocks the copy here.
                            if (IsServiceOpen(strTankServiceProcess) || IsServiceOpen("Tankservice") || IsProcessOpen(strTankServiceProcess) || IsProcessOpen("Tankservice") )
                            {
                                Eventlog.WriteToEventlog("Loi cap nhat Galdevio; TankService", "", "4005", true);
                                lblinfo.Text += "\nLỗi stop TankService. Vui lòng kiểm tra và cập nhật lại";
                                bcheckProcessTankServiceEnd = false;
                            }
                            else
                            {
                                bcheckProcessTankServiceEnd = true;
                                lblinfo.Text += "\nDừng TankService thành công.\n";
                            }
                            if (bcheckProcessTankServiceEnd)
                            {
                                if (bCopyNew_GaldevioFile(resourceDownloadFolderUnzip + @"\TankService\", TankServicedir))
                                {
                                    lblinfo.Text += "Copy TankService thành công.\n";
                                }
                                else
                                {
                                    Errorlog.WriteToErrorLog("Copy TankServiceFile", "", "", "");
                                }

                                bcheckProcessTankServiceEnd = false;

                                // The start is retried once, and the second result is not checked.
                                // The label below reports the real state from IsServiceOpen
                                // instead.
                                if (IsServiceExits(strTankServiceProcess))
                                {
                                    if (StartService(strTankServiceProcess, 5000))
                                    {
                                    }
                                    else
                                    {
                                        StartService(strTankServiceProcess, 5000);
                                    }
                                }
                                if (IsServiceOpen(strTankServiceProcess))
                                {
                                    lblinfo.Text += "Cập nhật TankService xong. TankService Running!\n";
                                }
                                else
                                {
                                    lblinfo.Text += "Cập nhật TankService xong.TankService Stopped.\n";
                                }

                            }
                        }
                    }
                    catch
                    {
                        Eventlog.WriteToEventlog("Loi cap nhat Galdevio; TankService", "", "4005", true);
                    }

                    //PumpService
                    try
                    {
                        // Same two-round stop, verify, copy and restart as TankService, using
                        // strPumpServiceProcess. The verify step also checks the literal
                        // "Pumpservice".
                        if (pumpChanged)
                        {
                            lblinfo.Text += "\nBắt đầu cập nhật PumpService...";

                            if (IsServiceOpen(strPumpServiceProcess))
                            {
                                if (StopService(strPumpServiceProcess,5000))
                                {
                                }
                                else
                                {
                                    if (killprocess(strPumpServiceProcess)) ;
                                    else lblinfo.Text += "\nDừng Pump Service lỗi lần 1";
                                }

                            }

                            if (IsProcessOpen(strPumpServiceProcess))
                            {
                                if (killprocess(strPumpServiceProcess)) ;
                                else
                                {
                                    if (StopService(strPumpServiceProcess, 5000))
                                    {
                                    }
                                    else lblinfo.Text += "\nDừng Pump Service lỗi lần 2";
                                }

                            }

                            if (IsServiceOpen(strPumpServiceProcess) || IsServiceOpen("Pumpservice") || IsProcessOpen(strPumpServiceProcess) || IsProcessOpen("Pumpservice"))
                            {
                                Eventlog.WriteToEventlog("Loi cap nhat Galdevio; PumpService", "", "4005", true);
                                lblinfo.Text += "\nDừng PumpService lỗi. Vui lòng kiểm tra và cập nhật lại.";
                                bcheckProcessPumpServiceEnd = false;
                            }
                            else
                            {
                                bcheckProcessPumpServiceEnd = true;
                                lblinfo.Text += "\nDừng PumpService thành công.\n";
                            }

                            if (bcheckProcessPumpServiceEnd)
                            {
                                if (bCopyNew_GaldevioFile(resourceDownloadFolderUnzip + @"\PumpService\", PumpServicedir))
                                {
                                    lblinfo.Text += "Copy PumpService thành công.\n";
                                }
                                else
                                {
                                    Errorlog.WriteToErrorLog("Copy PumpServiceFile", "", "", "");
                                }

                                bcheckProcessTankServiceEnd = false;

                                if (IsServiceExits(strPumpServiceProcess))
                                {
                                    if (!StartService(strPumpServiceProcess, 5000))
                                    {
                                        StartService(strPumpServiceProcess, 5000);
                                    }
                                }

                                if (IsServiceOpen(strPumpServiceProcess))
                                {
                                    lblinfo.Text += "Cập nhật PumpService xong. PumpService Running!\n";
                                }
                                else
                                {
                                    lblinfo.Text += "Cập nhật PumpService xong.PumpService Stopped!\n";
                                }

                            }
                        }
                    }
                    catch
                    {
                        Eventlog.WriteToEventlog("Loi cap nhat Galdevio; PumpService", "", "4005", true);
                    }

                    //GaldevioGateway Svc
                    try
                    {
                        // Same pattern for the gateway. It also tries the literal
                        // "GaldevioGatewayXpSvc" so that either name is stopped before the copy.
                        if (gatewayChanged)
                        {
                            lblinfo.Text += "\nBắt đầu cập nhật GaldevioGateway Service...";
                            if (IsServiceOpen(strGaldevioGatewaySvcProcess))
                            {
                                if (StopService(strGaldevioGatewaySvcProcess,5000))
                                {
                                }
                                else
                                {
                                    if (killprocess(strGaldevioGatewaySvcProcess)) ;
                                    else lblinfo.Text += "\nDừng GaldevioGateway Service lỗi lần 1";
                                }
                            }

                            if (IsProcessOpen(strGaldevioGatewaySvcProcess) || IsProcessOpen("GaldevioGatewayXpSvc"))
                            {
                                if (killprocess(strGaldevioGatewaySvcProcess) || killprocess("GaldevioGatewayXpSvc")) { }
                                else
                                {
                                    if (StopService(strGaldevioGatewaySvcProcess, 5000))
                                    {
                                    }
                                    else lblinfo.Text += "\nDừng GaldevioGateway Service lỗi lần 2";
                                }

                            }

                            if (IsServiceOpen("GaldevioGatewaySvc") || IsServiceOpen("GaldevioGatewayXpSvc") || IsProcessOpen("GaldevioGatewaySvc") || IsProcessOpen("GaldevioGatewayXpSvc"))
                            {
                                Eventlog.WriteToEventlog("Loi cap nhat Galdevio; GaldevioGateway Service", "", "4005", true);
                                lblinfo.Text += "\nDừng GaldevioGateway Service lỗi. Vui lòng kiểm tra và cập nhật lại";
                                bcheckProcessGaldevioGatewaySvcEnd = false;
                            }
                            else
                            {
                                bcheckProcessGaldevioGatewaySvcEnd = true;
                                lblinfo.Text += "\nDừng GaldevioGateway Service thành công.\n";
                            }

                            if (bcheckProcessGaldevioGatewaySvcEnd)
                            {
                                // The view program is killed before the copy. It is relaunched
                                // from a fixed path afterwards only if it was running and the
                                // gateway service came back up. A failed relaunch is ignored.
                                bool CloseGaldevioView = false;
                                if (IsProcessOpen("GaldevioGatewayView"))
                                {
                                    CloseGaldevioView = true;
                                    if (killprocess("GaldevioGatewayView")) lblinfo.Text += "\nDừng GaldevioView thành công"; else lblinfo.Text += "\nDừng GaldevioView lỗi";
                                }
                                else
                                {
                                    CloseGaldevioView = false;
                                }
                                if (bCopyNew_GaldevioFile(resourceDownloadFolderUnzip + @"\GaldevioGateway\", GaldevioGatewaySvcdir))
                                {
                                    lblinfo.Text += "Copy GaldevioGateway thành công.\n";
                                }
                                else
                                {
                                    Errorlog.WriteToErrorLog("CopyGaldevioGatewayFile", "", "", "");
                                }

                                bcheckProcessGaldevioGatewaySvcEnd = false;

                                if (IsServiceExits(strGaldevioGatewaySvcProcess))
                                {
                                    if (StartService(strGaldevioGatewaySvcProcess, 5000))
                                    {
                                    }
                                    else
                                    {
                                        StartService(strGaldevioGatewaySvcProcess, 5000);
                                    }
                                }

                                if (IsServiceOpen(strGaldevioGatewaySvcProcess))
                                {
                                    try
                                    {
                                        if (CloseGaldevioView)
                                        {
                                            Process.Start("C:\\CHXDTCTY\\GaldevioGateway\\GaldevioGatewayView.exe");
                                        }
                                    }
                                    catch { }
                                    Eventlog.WriteToEventlog("Da xong cap nhat", "", "4004", true);
                                    lblinfo.Text += "Đã cập nhật GaldevioGateway Service xong. GaldevioGatewaySvc Running!\n";
                                }
                                else
                                {
                                    lblinfo.Text += "Đã cập nhật GaldevioGateway Service xong. GaldevioGatewaySvc Stopped!\n";
                                }

                            }
                        }
                    }
                    catch
                    {
                        Eventlog.WriteToEventlog("Loi cap nhat Galdevio; GaldevioGateway Service", "", "4005", true);
                    }

                    //update sql script
                    try
                    {
                        // The script needs the gateway stopped, so the gateway is stopped again
                        // here; the gateway section above may already have restarted it. Only the
                        // service state is checked before the script runs, not lingering
                        // processes.
                        if (sqlScriptChanged)
                        {
                            bcheckSQLScriptEnd = false;
                            lblinfo.Text += "\nBắt đầu cập nhật Database...";
                            if (IsServiceOpen(strGaldevioGatewaySvcProcess))
                            {
                                if (StopService(strGaldevioGatewaySvcProcess,5000))
                                {
                                }
                                else
                                {
                                    if (killprocess(strGaldevioGatewaySvcProcess)) ;
                                    else lblinfo.Text += "\nDừng GaldevioGateway Service lỗi lần 1";
                                }

                            }

                            if (IsProcessOpen(strGaldevioGatewaySvcProcess) || IsProcessOpen("GaldevioGatewayXpSvc"))
                            {
                                if (killprocess(strGaldevioGatewaySvcProcess) || killprocess("GaldevioGatewayXpSvc")) { }
                                else
                                {
                                    if (StopService(strGaldevioGatewaySvcProcess, 5000))
                                    {
                                    }
                                    else lblinfo.Text += "\nDừng GaldevioGateway Service lỗi lần 2";
                                }

                            }

                            if (IsServiceOpen(strGaldevioGatewaySvcProcess) )
                            {
                                lblinfo.Text += "\nDừng GaldevioGateway Service thất bại. Vui lòng kiểm tra và cập nhật lại!";
                                bcheckSQLScriptEnd = false;
                            }
                            else
                            {
                                lblinfo.Text += "\nDừng GaldevioGateway Service thành công!. Chạy Script";
                                bcheckSQLScriptEnd = true;
                            }

                            if (bcheckSQLScriptEnd)
                            {
                                string strscript = "";
                                if (bCopyNew_GaldevioFile(resourceDownloadFolderUnzip + @"\DB\", DBScriptdir))
                                {
                                    lblinfo.Text += "Copy DB SQL script thành công.\n";
                                }
                                else
                                {
                                    Errorlog.WriteToErrorLog("CopySQLDBScriptFile", "", "", "");
                                }
                                try
                                {
                                    // The script is read from the installed DB folder after the
                                    // copy. If the copy failed, whatever older file is there is
                                    // what runs.
                                    strscript = System.IO.File.ReadAllText(DBScriptdir + "\\UpdateDBGaldevio2.sql");
                                }
                                catch(Exception)
                                {
                                    strscript = null;
                                    lblinfo.Text += "\nLỗi đọc file script";
                                    
                                }
                                if (strscript != null)
                                {
                                    // The gateway is started again whether the script succeeded or
                                    // failed, and the label shows bRunSQLScript's message with the
                                    // final service state.
                                    string scriptResult = bRunSQLScript(strscript);
                                    if (IsServiceExits(strGaldevioGatewaySvcProcess))
                                    {
                                        if (StartService(strGaldevioGatewaySvcProcess, 5000))
                                        {
                                        }
                                        else
                                        {
                                            StartService(strGaldevioGatewaySvcProcess, 5000);
                                        }
                                    }
                                    if (IsServiceOpen(strGaldevioGatewaySvcProcess))
                                    {
                                        lblinfo.Text += scriptResult +".GaldevioGateway Running!\n";
                                    }
                                    else
                                    {
                                        lblinfo.Text += scriptResult + ".GaldevioGateway Stopped!\n";
                                    }
                                }
                                else
                                {
                                    if (IsServiceExits(strGaldevioGatewaySvcProcess))
                                    {
                                        if (StartService(strGaldevioGatewaySvcProcess, 5000))
                                        {
                                        }
                                        else
                                        {
                                            StartService(strGaldevioGatewaySvcProcess, 5000);
                                        }
                                    }
                                    if (IsServiceOpen(strGaldevioGatewaySvcProcess))
                                    {
                                        lblinfo.Text += "Lỗi đọc file SQL Script!.GaldevioGateway Running!\n";
                                    }
                                    else
                                    {
                                        lblinfo.Text += "Lỗi đọc file SQL Script!.GaldevioGateway Stopped!\n";
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                        // Any exception in this block still restarts the gateway, so a failed
                        // script update does not leave it stopped.
                        if (IsServiceExits(strGaldevioGatewaySvcProcess))
                        {
                            if (StartService(strGaldevioGatewaySvcProcess, 5000))
                            {
                            }
                            else
                            {
                                StartService(strGaldevioGatewaySvcProcess, 5000);
                            }
                        }
                        if (IsServiceOpen(strGaldevioGatewaySvcProcess))
                        {
                            lblinfo.Text += "Cập nhật SQL Script thất bại.GaldevioGateway Running\n";
                        }
                        else
                        {
                            lblinfo.Text += "Cập nhật SQL Script thất bại. GaldevioGateway Stopped\n";
                        }
                        Eventlog.WriteToEventlog("Loi cap nhat Galdevio; SQL Script", "", "4005", true);
                    }

                    //Update Galdevio Tool 
                    try
                    {
                        // Same stop, verify, copy and restart pattern for the JalreNia service.
                        // Its event log call passes false as the last argument, unlike the other
                        // components.
                        if (toolsChanged)
                        {
                            lblinfo.Text += "\nBắt đầu cập nhật JalreNia...";
                            if (IsServiceOpen(strJalreNiaServiceProcess))
                            {
                                if(StopService(strJalreNiaServiceProcess, 5000))
                                {

                                }
                                else 
                                {
                                    if (killprocess(strJalreNiaServiceProcess)) ;
                                    else lblinfo.Text += "\nDừng JalreNia Service lỗi lần 1";
                                }
                            }   
                             
                            if (IsProcessOpen(strJalreNiaServiceProcess))
                            {
                                if (killprocess(strJalreNiaServiceProcess)) { }
                                else
                                {
                                    if (StopService(strJalreNiaServiceProcess, 5000))
                                    {
                                    }
                                    else lblinfo.Text += "\nDừng JalreNia Service lỗi lần 2";
                                }
                                
                            }
                               
                            if (IsServiceOpen(strJalreNiaServiceProcess) || IsProcessOpen(strJalreNiaServiceProcess))
                            {
                                lblinfo.Text += "\nLỗi stop JalreNia Service. Vui lòng kiểm tra và cập nhật lại";
                                bcheckProcessJalreNiaServiceEnd = false;
                            }
                            else
                            {
                                bcheckProcessJalreNiaServiceEnd = true;
                                lblinfo.Text += "\nDừng JalreNia Service thành công.\n";
                            }
                            if (bcheckProcessJalreNiaServiceEnd)
                            {
                                if (bCopyNew_GaldevioFile(resourceDownloadFolderUnzip + @"\JalreNia\", JalreNiaServicedir))
                                {
                                    lblinfo.Text += "Copy JalreNia Service thành công.\n";
                                }

                                bcheckProcessJalreNiaServiceEnd = false;

                                if (IsServiceExits(strJalreNiaServiceProcess))
                                {
                                    if (StartService(strJalreNiaServiceProcess, 5000))
                                    {
                                    }
                                    else
                                    {
                                        StartService(strJalreNiaServiceProcess, 5000);
                                    }
                                }

                                if (IsServiceOpen(strJalreNiaServiceProcess))
                                {
                                    lblinfo.Text += "Cập nhật JalreNia Service xong. JalreNia Service Running!\n";
                                }
                                else
                                {
                                    lblinfo.Text += "Cập nhật JalreNia Service xong.JalreNia Service Stopped.\n";
                                }

                            }
                        }
                    }
                    catch
                    {
                        Eventlog.WriteToEventlog("Loi cap nhat Galdevio; JalreNia Service", "", "4005", false);
                    }
                }
            }
            catch (Exception Ex)
            {
                // Only exceptions outside the per-component blocks reach here, for example from
                // the comparisons or the flag writes.
                bResultColdUpdate = false;
                Errorlog.WriteToErrorLog("ColdUpdate", Ex.Message, Ex.StackTrace,Ex.Source );
                Eventlog.WriteToEventlog("Loi cap nhat Galdevio", "","4005", true);
            }

            return bResultColdUpdate;
        }

        /// <summary>
        /// Returns CopyAllFileinFolder's result. That method catches its own exceptions and returns
        /// false, so callers see failure through the return value.
        /// </summary>
        private bool bCopyNew_GaldevioFile(string resource,string destination)
        {
            bool result = true;
            try
            {
                // copy new file
                if (CopyAllFileinFolder(resource, destination))
                {
                    result = true;
                }
                else
                {
                    result = false;
                }
            }
            catch(Exception)
            {
                bresultCopyGaldevioFile = false;
            }

            return result;
        }

        /// <summary>
        /// Runs the whole script text as one SqlCommand against the database named by the DBName
        /// app setting, with a 180-second connection timeout and a 120-second command timeout. It
        /// returns a message for the label, not a bool: one success text, or an error text that
        /// carries the exception message.
        /// </summary>
        public string bRunSQLScript(string strscript)
        {
            SqlConnection mycnn = new SqlConnection("user id = " + uid + ";password = " + pwd + ";server=" + Srvname + ";database = " + ConfigurationManager.AppSettings["DBName"].ToString() + ";connection timeout=180");
            string result = "";
            try
            {
                if (mycnn.State == ConnectionState.Closed)
                {
                    mycnn.Open();
                }

                SqlCommand mc = new SqlCommand(strscript, mycnn);
                mc.CommandTimeout = 120;
                mc.ExecuteNonQuery();
                mycnn.Close();
                result= "Chạy SQL Script thành công!!!";
            }
            catch (Exception ex)
            {
                mycnn.Close();
                result = "Lỗi chạy file script. Nguyên nhân:" + ex.Message;
            }
            return result;
        }

        /// <summary>
        /// Copies the unzipped GaldevioGateway folder into the gateway directory and returns the
        /// copy result. Any exception is logged and gives false.
        /// </summary>
        private bool bCopyGaldevioFile()
        {
            bresultCopyGaldevioFile = true;
            try
            {
                // copy new file
                if (CopyAllFileinFolder(resourceDownloadFolderUnzip + @"\GaldevioGateway\", GaldevioGatewaySvcdir))
                {
                    bresultCopyGaldevioFile = true;
                }
                else
                {
                    bresultCopyGaldevioFile = false;
                }
            }
            catch (Exception Ex)
            {
                bresultCopyGaldevioFile = false;
                Errorlog.WriteToErrorLog("CopyGaldevioGatewayFile", Ex.Message, Ex.StackTrace, Ex.Source);
            }

            return bresultCopyGaldevioFile;
        }

        /// <summary>
        /// Copies the package's DB script into agasdir under another name. A missing source copies
        /// nothing and still returns true.
        /// </summary>
        private bool bCopySQLScript()
        {
            bool result = true;
            try
            {
                if (File.Exists(resourceDownloadFolderUnzip+@"\DB\UpdateDBGaldevio2.sql"))
                {
                    File.Copy(resourceDownloadFolderUnzip + @"\DB\UpdateDBGaldevio2.sql", agasdir + "Updated_GaldevioDb.sql", true);
                }
            }
            catch (Exception)
            {
                result = false;
                
            }
            return result;
        }

        /// <summary>
        /// Returns true unless an exception escapes, and CopyAllFileinFolder catches its own. A
        /// failed copy is therefore only visible in the error log.
        /// </summary>
        private bool bCopyGaldevioLog()
        {
            bresultCopyGaldevioLog = true;
            try
            {
                if (CopyAllFileinFolder(resourceDownloadFolderUnzip + @"\Agaslog\", agaslogdir))
                {
                }
            }
            catch (Exception Ex)
            {
                bresultCopyGaldevioLog = false;
                Errorlog.WriteToErrorLog("CopyGaldevioLog", Ex.Message, Ex.StackTrace, Ex.Source);
            }
            return bresultCopyGaldevioLog;
        }

        /// <summary>
        /// Copies two files from the package's Galdevio folder into agasdir, overwriting existing
        /// ones. Each is skipped when absent; the first exception stops the rest and returns false.
        /// </summary>
        private bool bCopyJalreNia()
        {
            bresultCopyJalreNia = true;
            try
            {
                if (File.Exists(resourceDownloadFolderUnzip + @"\Galdevio\Tools.exe"))
                {
                    File.Copy(resourceDownloadFolderUnzip + @"\Galdevio\Tools.exe", agasdir + "Tools.exe", true);
                }
                if (File.Exists(resourceDownloadFolderUnzip + @"\Galdevio\Updated_GaldevioDb.sql"))
                {
                    File.Copy(resourceDownloadFolderUnzip + @"\Galdevio\Updated_GaldevioDb.sql", agasdir + "Updated_GaldevioDb.sql", true);
                }
            }
            catch (Exception Ex)
            {
                bresultCopyJalreNia = false;
                Errorlog.WriteToErrorLog("CopyJalreNia", Ex.Message, Ex.StackTrace, Ex.Source);
            }
            return bresultCopyJalreNia;
        }

        /// <summary>
        /// Same shape as bCopyGaldevioLog: a failed folder copy is logged inside
        /// CopyAllFileinFolder, and this still returns true.
        /// </summary>
        private bool bCopyAutoSendMail()
        {
            bool result = true;
            try
            {
                if (CopyAllFileinFolder(resourceDownloadFolderUnzip + @"\AutoSendMail\", AutoSendMaildir))
                {
                }
            }
            catch (Exception ex)
            {
                result = false;
                Errorlog.WriteToErrorLog("CopyAutoSendMail", ex.Message, ex.StackTrace, ex.Source);
            }
            return result;
        }

        /// <summary>
        /// Updates only the KTMS files that differ. It marks "7" in the second character, kills the
        /// process, copies with "_bak" backups and restarts the service. Success writes "9"; if the
        /// service does not come up, the backups are restored and "6" is written once the service
        /// runs again. It returns false only when the service could not be stopped or something
        /// threw, so a rolled-back update still returns true.
        /// </summary>
        private bool bColdS3MUpdate()
        {
            bool result = true;
            bool flagpass = false;
            string flag = "";
            try
            {
                string file_need_update = CompareFileUpdated(S3Mdir, resourceDownloadFolderUnzip + @"\KTMS\");
                string file_need_update_bak ="";
                if (file_need_update!="")
                {
                    flag = ReadFlagUpdatedProgress();
                    // Keeps the Galdevio character: "19" becomes "17". An empty read is replaced
                    // by "97", so flag[0] is always valid when "9" or "6" is written later.
                    if (flag.Length > 0)
                    {
                        if (SetFlagUpdatedProgress(flag[0] + "7")) { };
                        if (Writetxt(updateprogresstxtpath, flag[0] + "7")) { };
                    }
                    else
                    {
                        flag = "97";
                        if (SetFlagUpdatedProgress("97")) { };
                        if (Writetxt(updateprogresstxtpath, "97")) { };
                    }

                    // -------kill process--------
                    if (IsProcessOpen(strS3MProcess))
                    {
                        // The kill uses the service name as a process-name substring. A failure is
                        // only logged, and the check below decides whether to go on.
                        if (!killprocess(strS3MProcess))
                        {
                            Eventlog.WriteToEventlog("KillProcess Ktms fail", "1st", uflag, false);
                        }
                    }
                   

                    // If a service whose name contains the same text is still not Stopped, the
                    // process kill is tried once more instead of ServiceController.Stop.
                    if (IsServiceOpen(strS3MProcess))
                    {
                        if (!killprocess(strS3MProcess))
                        {
                            Eventlog.WriteToEventlog("KillProcess Ktms fail", "2st", uflag, false);
                        }
                    }
                    

                    // Any service still not Stopped cancels the copy and returns false, which
                    // sends tmrscan_Tick's S3M job back to stage "1".
                    if (IsServiceOpen(strS3MProcess) )
                    {
                        Eventlog.WriteToEventlog("Don't Stop Service KTMS", "",uflag, false);
                        result = false;
                    }

                    // -------copy file---------
                    if (result)
                    {
                        // The first copy renames each existing target to "<name>_bak" before
                        // overwriting it and collects those names, '|'-terminated, in
                        // file_need_update_bak for RollBack.
                        if (bCopyS3M(file_need_update, ref file_need_update_bak))
                        {
                            Eventlog.WriteToEventlog("Copy file KTMS", "1st", uflag, false);
                        }
                        else
                        {
                            // If the first copy fails, the copy without backups is retried in a
                            // tight loop for up to 3000 ms, holding the UI thread, and it stops at
                            // the first success. Files renamed to "_bak" before the failure keep
                            // their backup names.
                            DateTime recopyStart = DateTime.UtcNow;
                            flagpass = true;
                            while (flagpass)
                            {
                                if (bCopyS3M(file_need_update))
                                {
                                    Eventlog.WriteToEventlog("ReCopy file KTMS", "",uflag, false);
                                    flagpass = false;
                                }
                                if (DateTime.UtcNow.Subtract(recopyStart).TotalMilliseconds > 3000)
                                {
                                    flagpass = false;
                                    Eventlog.WriteToEventlog("Loi khi cap nhat KTMS", "3s", uflag, false);
                                }
                            }
                        }

                        // The start result is ignored; the IsServiceOpen check below decides
                        // between success and rollback.
                        if (IsServiceExits(strS3MProcess))
                        {
                            if (StartService(strS3MProcess, 5000))
                            {
                            }
                            else
                            {
                            }
                        }


                        // The service is running, so the S3M half of the flag becomes "9" in both
                        // the database and the local file, and the Galdevio half is kept.
                        if (IsServiceOpen(strS3MProcess))
                        {
                            Eventlog.WriteToEventlog("Da xong cap nhat KTMS ", "",uflag, false);
                            if (SetFlagUpdatedProgress(flag[0] + "9")) { };
                            if (Writetxt(updateprogresstxtpath, flag[0] + "9")) { };
                        }
                        else
                        {
                            // RollBack renames each "_bak" file back over the newly copied one,
                            // then the service is started again. "6" is written only if it is
                            // running afterwards; otherwise the flag stays at "7".
                            if (RollBack(file_need_update_bak))
                            {
                                if (IsServiceExits(strS3MProcess))
                                {
                                    StartService(strS3MProcess, 5000);
                                }
                            }
                            Eventlog.WriteToEventlog("Lỗi khi cập nhật KTMS", "Rolback",uflag, false);

                            if (IsServiceOpen(strS3MProcess))
                            {
                                Eventlog.WriteToEventlog("Da xong cap nhat KTMS", "Rolback",uflag, false);
                                if (SetFlagUpdatedProgress(flag[0] + "6")) { };
                                if (Writetxt(updateprogresstxtpath, flag[0] + "6")) { };
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                result = false;
                Errorlog.WriteToErrorLog("ColdS3MUpdate", e.Message, e.StackTrace, e.Source);
            }

            return result;
        }

        /// <summary>
        /// Copies the whole S3M folder from the package into S3Mdir. Errors inside
        /// CopyAllFileinFolder are logged there and this still returns true.
        /// </summary>
        private bool bCopyS3M()
        {
            bool result = true;
            try
            {
                if (CopyAllFileinFolder(resourceDownloadFolderUnzip + @"\S3M\", S3Mdir))
                {
                }
            }
            catch (Exception e)
            {
                result = false;
                Errorlog.WriteToErrorLog("CopyS3M", e.Message, e.StackTrace, e.Source);
            }
            return result;
        }

        /// <summary>
        /// Copies only the '|'-separated names given, skipping the empty entry after the trailing
        /// '|', from the package's KTMS folder into S3Mdir. If that folder is missing nothing is
        /// copied and it returns true. The first failing copy stops the loop and returns false.
        /// </summary>
        private bool bCopyS3M(string  strNameUpdated)
        {
            bool result = true;
            string[] file_need_update = strNameUpdated.Split('|');
            try
            {
                foreach(var remote in file_need_update)
                {
                    if (remote != "")
                    {
                        if (!Directory.Exists(S3Mdir)) Directory.CreateDirectory(S3Mdir);
                        if (Directory.Exists(resourceDownloadFolderUnzip+ @"\KTMS\"))
                        {
                           File.Copy(resourceDownloadFolderUnzip + @"\KTMS\" + remote, S3Mdir+ remote, true);
                        }
                    }
                   
                }
            }
            catch (Exception ex)
            {
                result = false;
                Errorlog.WriteToErrorLog("ReCopyS3M", ex.Message, ex.StackTrace, ex.Source);
            }
            return result;
        }

        /// <summary>
        /// Like the overload above, but before overwriting an existing file it renames that file to
        /// "&lt;name&gt;_bak" and appends "&lt;name&gt;_bak|" to strNamUpdatedBak. Because the
        /// string is passed by ref, the backups made before an exception are still recorded for
        /// RollBack.
        /// </summary>
        private bool bCopyS3M(string strNameUpdated,ref string strNamUpdatedBak)
        {
            bool result = true;
            string[] file_need_update = strNameUpdated.Split('|');
            try
            {
                foreach (var remote in file_need_update)
                {
                    if (remote != "")
                    {
                        if (!Directory.Exists(S3Mdir)) Directory.CreateDirectory(S3Mdir);
                        if (Directory.Exists(resourceDownloadFolderUnzip + @"\KTMS\"))
                        {
                            if (File.Exists(S3Mdir + remote))
                            {
                                // Rename deletes any older "_bak" first, so only one backup per
                                // file is kept.
                                Rename(S3Mdir + remote, S3Mdir + remote + "_bak");
                                strNamUpdatedBak = strNamUpdatedBak + remote + "_bak" + "|";
                            }
                            File.Copy(resourceDownloadFolderUnzip + @"\KTMS\" + remote, S3Mdir + remote, true);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                result = false;
                Errorlog.WriteToErrorLog("CopyS3M", ex.Message, ex.StackTrace, ex.Source);
            }
            return result;
        }

        /// <summary>
        /// Lists the top-level files of downloadPath that are missing from folderPath or differ
        /// from it in length or timestamp, as "name|name|". For example, an installed a.dll
        /// "1024|X" against a downloaded a.dll "2048|X" plus a new b.ini gives "a.dll|b.ini|".
        /// Files only present in folderPath are ignored. A missing folderPath or any error gives
        /// "".
        /// </summary>
        private string CompareFileUpdated(string folderPath, string downloadPath)
        {
            string file_need_update = "";
            try
            {
                if (Directory.Exists(folderPath))
                {
                    Hashtable table = FileInFolderInformation(folderPath);
                    Hashtable table1 = FileInFolderInformation(downloadPath);

                    foreach (DictionaryEntry enry1 in table1)
                    {

                        if (table.ContainsKey(enry1.Key))
                        {
                            string[] newInfo = enry1.Value.ToString().Split('|');
                            string[] oldInfo = table[enry1.Key].ToString().Split('|');
                            // Any difference in size or time counts here.
                            // CompareTwoFileIsDifferrent is stricter: the new file must be more
                            // than an hour newer and differ in size.
                            if ((newInfo[0] != oldInfo[0]) || (newInfo[1] != oldInfo[1]))
                            {
                                {
                                    file_need_update = file_need_update + enry1.Key + "|";
                                }
                            }
                        }
                        else
                        {
                            file_need_update = file_need_update + enry1.Key + "|";
                        }
                    }
                }
            }
            catch
            {
            }
            return file_need_update;
        }

        /// <summary>
        /// Maps each top-level file name to "length|getAydate(last write time)". Subfolders are not
        /// read. A missing folder or any error returns whatever was collected so far, which can be
        /// an empty table.
        /// </summary>
        private Hashtable FileInFolderInformation(string paths)
        {
            Hashtable table = new Hashtable();
            try
            {
                System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(paths);
                foreach (System.IO.FileInfo fi in di.GetFiles())
                {
                    string formatString = fi.Length + "|" + getAydate(fi.LastWriteTime);
                    table.Add(fi.Name, formatString);
                }
            }
            catch
            {
            }
            return table;
        }

        /// <summary>
        /// Always calls Start and then waits up to timeoutMilliseconds for Running.
        /// ServiceController.Start throws InvalidOperationException on a service that is already
        /// running, so that case returns false and is logged. Callers' retry after a false result
        /// therefore also returns false when the first start only ran slowly.
        /// </summary>
        private bool StartService(String serviceName, int timeoutMilliseconds)
        {
            bool result;
            ServiceController service = new ServiceController(serviceName);
            try
            {
                TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);
                service.Start();
                service.WaitForStatus(ServiceControllerStatus.Running, timeout);

                result = true;
            }
            catch(Exception ex)
            {
                result = false;
                Errorlog.WriteToErrorLog("StartService", ex.Message, ex.StackTrace, ex.Source);
            }
            return result;
        }

        /// <summary>
        /// Calls Stop and waits for Stopped. Stop on a service that is already stopped throws,
        /// which returns false, so bColdUpdate checks IsServiceOpen before calling it.
        /// </summary>
        private bool StopService(String serviceName, int timeoutMilliseconds)
        {
            bool result;
            ServiceController service = new ServiceController(serviceName);
            try
            {
                TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);
                service.Stop();
                service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                result =true;
            }
            catch (Exception ex)
            {
                result = false;
                Errorlog.WriteToErrorLog("StopService", ex.Message, ex.StackTrace, ex.Source);

            }

            return result;
        }

        /// <summary>
        /// Stops, then starts within one shared time budget. For example, with 5000 ms where the
        /// stop took 1200 ms, the start gets the remaining 3800 ms. Every exception is swallowed,
        /// so the caller gets no signal either way.
        /// </summary>
        private static void RestartService(String serviceName, int timeoutMilliseconds)
        {
            ServiceController service = new ServiceController(serviceName);
            try
            {
                int millisec1 = Environment.TickCount;
                TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);
                service.Stop();
                service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);

                // count the rest of the timeout
                int millisec2 = Environment.TickCount;
                timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds - (millisec2 - millisec1));

                service.Start();
                service.WaitForStatus(ServiceControllerStatus.Running, timeout);
            }
            catch
            {
            }
        }

        /// <summary>
        /// True when any installed service name contains name and that service is in any state
        /// other than Stopped, including the start and stop pending states. The match is a
        /// case-sensitive substring, as in IsProcessOpen.
        /// </summary>
        private bool IsServiceOpen(string name)
        {
            bool result = false;
            try
            {
                ServiceController[] services = ServiceController.GetServices();
                foreach (ServiceController sc in services)
                {
                    if (sc.ServiceName.Contains(name)&& sc.Status.ToString() != "Stopped")
                    {
                        result = true;
                    }

                }
            }
            catch (Exception ex)
            {
                result = false;
                Errorlog.WriteToErrorLog("IsServiceOpen", ex.Message, ex.StackTrace, ex.Source);
            }

            return result;
        }

        /// <summary>
        /// True when any installed service name contains name, whatever its state. bColdUpdate uses
        /// it to avoid starting a service that does not exist.
        /// </summary>
        private bool IsServiceExits(string name)
        {
            bool result = false;
            try
            {
                ServiceController[] services = ServiceController.GetServices();
                foreach (ServiceController sc in services)
                {
                    if (sc.ServiceName.Contains(name) )
                    {
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                result = false;
                Errorlog.WriteToErrorLog("IsServiceOpen", ex.Message, ex.StackTrace, ex.Source);
            }

            return result;
        }

        /// <summary>
        /// Each entry ends in "_bak", which is four characters. Remove(Length - 4) turns
        /// "app.dll_bak" back into "app.dll", and Rename deletes the newly copied file of that name
        /// before moving the backup into place.
        /// </summary>
        private bool RollBack(string strName)
        {
            bool result;
            try
            {
                string[] items = strName.Split('|');
                foreach (var item in items)
                {
                    if (item != "")
                    {
                        if (File.Exists(S3Mdir + item))
                        {
                            Rename(S3Mdir + item, S3Mdir + item.Remove(item.Length - 4));
                        }
                    }
                }
                result = true;
            }
            catch (Exception e)
            {
                result = false;
                Errorlog.WriteToErrorLog("RollBack", e.Message, e.StackTrace, e.Source);
            }
            return result;
        }

        /// <summary>
        /// Launches the exe with a default Process start and does not wait for it. A missing file
        /// returns false without trying.
        /// </summary>
        private bool bRunexe(string spaths)
        {
            bResultRunexe = true;
            try
            {
                if (File.Exists(spaths)) { System.Diagnostics.Process myProcessLuncher = new System.Diagnostics.Process(); myProcessLuncher.StartInfo.FileName = spaths; myProcessLuncher.Start(); }
                else
                {
                    bResultRunexe = false;
                }
            }
            catch (Exception Ex)
            {
                bResultRunexe = false;
                Errorlog.WriteToErrorLog("bResultRunexe", Ex.Message, Ex.StackTrace, Ex.Source);
            }
            return bResultRunexe;
        }

        /// <summary>
        /// Reads init.txt as '|'-separated fields and takes the user and password from fields 9 and
        /// 10 through FromHexString_2. A file with fewer fields throws IndexOutOfRangeException,
        /// which is logged and returns false.
        /// </summary>
        private bool ReadFtpInfo(string path)
        {
            try
            {
                bReadFtpInfo = true;
                if (File.Exists(path))
                {
                    string xmldata = File.ReadAllText(path);
                    if (xmldata != null)
                    {
                        string[] stringData = xmldata.Split('|');
                        strFtpuser = FromHexString_2(stringData[9]);
                        strFtppass = FromHexString_2(stringData[10]);
                    }
                }
                else
                {
                    bReadFtpInfo = false;
                }
            }
            catch (Exception ex)
            {
                bReadFtpInfo = false;
                Errorlog.WriteToErrorLog("ReadFtpInfo", ex.Message, ex.StackTrace, ex.Source);
            }
            return bReadFtpInfo;
        }

        /// <summary>
        /// Runs a conditional ALTER TABLE against strdatabaseconfig and returns true when the
        /// statement completes.
        /// </summary>
        private bool AddColumTableSql(string tableName, string colum)
        {
            try
            {
                SqlConnection jc = new SqlConnection("user id = " + uid + ";password = " + pwd + ";server=" + Srvname + ";database=" + strdatabaseconfig + ";connection timeout=30");
                jc.Open();
                string sqlcmd = "if not exists (select column_name from INFORMATION_SCHEMA.columns where table_name = @tableName and column_name = @colum)alter table Flag add UpdatedProgress nvarchar(10)";
                SqlCommand cmd = new SqlCommand(sqlcmd, jc);
                cmd.Parameters.AddWithValue("@tableName", (object)tableName ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@colum", (object)colum ?? DBNull.Value);
                cmd.ExecuteNonQuery();
                jc.Close();
                bresult = true;
            }
            catch (Exception ex)
            {
                bresult = false;
                Errorlog.WriteToErrorLog("AddColumTableSql", ex.Message, ex.StackTrace, ex.Source);
            }

            return bresult;
        }

        /// <summary>
        /// Writes the whole two-character progress value into the MD.Sysparams row keyed
        /// 'UpdatedProgress'. That is the database copy that ReadFlagUpdatedProgress reads and
        /// tmrscan_Tick polls. A failure returns false, and callers that gate a stage on this keep
        /// the stage and retry.
        /// </summary>
        private bool SetFlagUpdatedProgress(string value)
        {
            SqlConnection sqlcnn = new SqlConnection("user id = " + uid + ";password = " + pwd + ";server=" + Srvname + ";database=" + strDatabase + ";connection timeout=30");
            try
            {
                sqlcnn.Open();
                string sqlcmd = "Update MD.Sysparams SET SysValue = @value where C = 'UpdatedProgress'";
                SqlCommand cmd = new SqlCommand(sqlcmd, sqlcnn);
                cmd.Parameters.AddWithValue("@value", (object)value ?? DBNull.Value);
                cmd.ExecuteNonQuery();
                sqlcnn.Close();
                bresult = true;
            }
            catch (Exception ex)
            {
                bresult = false;
                Errorlog.WriteToErrorLog("SetFlagUpdatedProgress", ex.Message, ex.StackTrace, ex.Source);
                sqlcnn.Close();
            }

            return bresult;
        }

        /// <summary>
        /// Reads SysValue of the 'UpdatedProgress' row and pads a single character with "9", so "3"
        /// becomes "39" and callers can index both characters. If no row comes back, the field
        /// keeps its previous value. Any error returns "", which every caller treats as "try again
        /// later".
        /// </summary>
        private string ReadFlagUpdatedProgress()
        {
            SqlConnection cnn = new SqlConnection(@"user id = " + uid + ";password = " + pwd + ";server=" + Srvname + ";database=" + strDatabase + ";connection timeout=30");
            try
            {
                cnn.Open();
                SqlDataReader myreader = null;
                SqlCommand mycmd = new SqlCommand("SELECT TOP 1 SysValue FROM MD.Sysparams  where C='UpdatedProgress'", cnn);
                myreader = mycmd.ExecuteReader();

                while (myreader.HasRows && myreader.Read())
                {
                    strReadFlagUpdatedProgress = myreader[0].ToString();
                }

                myreader.Dispose();
                mycmd.Dispose();
                cnn.Close();

                if (strReadFlagUpdatedProgress.Length == 1)
                {
                    strReadFlagUpdatedProgress = strReadFlagUpdatedProgress + "9";
                }
            }
            catch (Exception ex)
            {
                cnn.Close();
                strReadFlagUpdatedProgress = "";
                Errorlog.WriteToErrorLog("ReadFlagUpdatedProgress", ex.Message, ex.StackTrace, ex.Source);
            }

            return strReadFlagUpdatedProgress;
        }

        /// <summary>
        /// Turns a timestamp into a seconds-like integer in which a month counts as 32 days and a
        /// year as 13 such months, so later times always give larger numbers. The field values are
        /// taken from the text form "yyyy/MM/dd HH:mm:ss". Only differences are used: 10:00:00 and
        /// 11:00:01 on the same day give 3601, which passes the "&gt; 3600" tests elsewhere. A
        /// failed conversion returns -999.
        /// </summary>
        private int getAydate(DateTime calDate)
        {
            lresult = 0;
            string dateText = calDate.ToString("yyyy/MM/dd HH:mm:ss");
            try
            {
                lresult = (Convert.ToInt32(dateText.Substring(0, 4)) - 1976) * (13 * 32 * 24 * 3600) + (Convert.ToInt32(dateText.Substring(5, 2))) * (32 * 24 * 3600) + (Convert.ToInt32(dateText.Substring(8, 2))) * (24 * 3600) + (Convert.ToInt32(dateText.Substring(11, 2))) * 3600 + (Convert.ToInt32(dateText.Substring(14, 2))) * 60 + (Convert.ToInt32(dateText.Substring(17, 2)));
            }
            catch (Exception ex)
            {
                lresult = -999;
                Errorlog.WriteToErrorLog("getAydate", ex.Message, ex.StackTrace, ex.Source);
            }
            return lresult;
        }

        /// <summary>
        /// True when filemoi exists and filecu does not. Also true when both exist, filemoi's time
        /// is more than 3600 getAydate units later, and the sizes differ. For example, a new file 2
        /// hours newer with the same size gives false, and one 30 minutes newer with a different
        /// size also gives false. A missing filemoi gives false.
        /// </summary>
        private bool CompareTwoFileIsDifferrent(string filemoi, string filecu)
        {
            try
            {
                bresult = false;
                if (File.Exists(filemoi) && File.Exists(filecu))
                {
                    DateTime filmoidate = File.GetLastWriteTime(filemoi);
                    Int64 filmoisize = new System.IO.FileInfo(filemoi).Length;
                    DateTime filcudate = File.GetLastWriteTime(filecu);
                    Int64 filcusize = new System.IO.FileInfo(filecu).Length;
                    if ((getAydate(filmoidate) - getAydate(filcudate)) > 3600)
                    {
                        if (filmoisize != filcusize)
                        {
                            bresult = true;
                        }
                    }
                }
                else
                {
                    if (File.Exists(filemoi) && !File.Exists(filecu))
                    {
                        bresult = true;
                    }
                }
            }
            catch (Exception ex)
            {
                bresult = false;
                Errorlog.WriteToErrorLog("CompareTwoFileisDifferrent", ex.Message, ex.StackTrace, ex.Source);
            }

            return bresult;
        }

        /// <summary>
        /// Deletes newName first and moves only if that delete succeeds. A failed delete is logged
        /// by deletefile and skips the move, but this still returns true; only a failing Move
        /// returns false.
        /// </summary>
        private bool Rename(string oldName, string newName)
        {
            bool result = true;
            try
            {
                if (deletefile(newName))
                {
                    File.Move(oldName, newName);
                }
            }
            catch (Exception ex)
            {
                result = false;
                Errorlog.WriteToErrorLog("Rename-Tcp", ex.Message, ex.StackTrace, ex.Source);
            }
            return result;
        }

        /// <summary>
        /// Handles a finished mode 1 download in two phases. When the name equals fileinit, it
        /// parses the index file into info and, if the Galdevio or AutoSendMail checks find
        /// something, empties resourceDownloadFolder and downloads the package from info[0] +
        /// info[1]. That download calls back into this method, and the second phase recognises
        /// info[1], unzips the package and starts all three jobs at stage "1".
        /// </summary>
        private void Completed(string filenamedownload)
        {
            try
            {
                if (filenamedownload == fileinit)
                {
                    Eventlog.WriteToEventlog("Downloaded file " + fileinit + " done", "Check info updated",uflag, false);
                    lblinfo.Text = "Downloaded file " + fileinit + " done Check info updated";
                    info.Clear();

                    info = ReadUpdatedtxt(Application.StartupPath + "\\" + fileinit);
                    if (info.Count > 3)
                    {
                        if (CheckGaldevioUpdated(info) || CheckEmailUpdated(info))
                        {
                            Eventlog.WriteToEventlog("Have updated file", "",uflag, false);
                            lblinfo.Text = "Have updated file";
                            if (!Directory.Exists(resourceDownloadFolder)) Directory.CreateDirectory(resourceDownloadFolder);
                            if (delefileinfolder(resourceDownloadFolder))
                            {
                            }
                            Eventlog.WriteToEventlog("Downloading file " + info[0] + info[1], "",uflag, false);
                            lblinfo.Text = "Downloading file " + info[0] + info[1];
                            filenamedownload = downloadfile(info[0], info[1], resourceDownloadFolder);

                        }
                    }
                }
                else
                {
                    if (info.Count > 3)
                    {
                        if (filenamedownload == info[1])
                        {
                            Eventlog.WriteToEventlog("Downloaded file " + info[1], " done ", uflag, false);
                            lblinfo.Text = "Downloaded file " + info[1] + " done ";
                            if (File.Exists(resourceDownloadFolder + "\\" + info[1]))
                            {
                                if (!Directory.Exists(resourceDownloadFolderUnzip)) Directory.CreateDirectory(resourceDownloadFolderUnzip);
                                if (unZip(resourceDownloadFolder + "\\" + info[1], resourceDownloadFolderUnzip))
                                {
                                    startupdated = true;
                                    warmupdateprogress = "1";
                                    startEmailUpdated = true;

                                    startS3MUpdated = true;
                                    S3MUpdatedProgress = "1";
                                    Eventlog.WriteToEventlog("Unzip done, Start updated", "",uflag, false);
                                    lblinfo.Text = "Unzip done. Start updated";
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception Ex)
            {
                Errorlog.WriteToErrorLog("Completed", Ex.Message, Ex.StackTrace, Ex.Source);
            }
        }

        /// <summary>
        /// Extracts the whole archive into unZipTo using Ionic.Zip and returns false on any error,
        /// which leaves the jobs unstarted.
        /// </summary>
        private bool unZip(string @file, string unZipTo)
        {
            UnzipResult = true;
            try
            {
                using (ZipFile zip = ZipFile.Read(file))
                {
                    zip.ExtractAll(unZipTo);
                }
            }
            catch (Exception Ex)
            {
                UnzipResult = false;
                Errorlog.WriteToErrorLog("Unzip", Ex.Message, Ex.StackTrace, Ex.Source);
            }
            return UnzipResult;
        }

        /// <summary>
        /// Deletes the file if it exists. A missing file is not an error, so this returns true and
        /// Rename can go ahead.
        /// </summary>
        private bool deletefile(string pathfile)
        {
            bool result = true;
            try
            {
                if (File.Exists(pathfile))
                {
                    File.Delete(pathfile);
                }
            }
            catch (Exception Ex)
            {
                result = false;
                Errorlog.WriteToErrorLog("DeleteFile", Ex.Message, Ex.StackTrace, Ex.Source);
            }
            return result;
        }

        /// <summary>
        /// Empties the folder but keeps the folder itself: first all files, then each subfolder
        /// recursively. The first failure stops the loop and returns false with the remaining
        /// entries left in place.
        /// </summary>
        private bool delefileinfolder(string paths)
        {
            bool result = true;
            try
            {
                System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(paths);
                foreach (System.IO.FileInfo file in di.GetFiles())
                {
                    file.Delete();
                }
                foreach (System.IO.DirectoryInfo dir in di.GetDirectories())
                {
                    dir.Delete(true);
                }
            }
            catch (Exception ex)
            {
                result = false;
                Errorlog.WriteToErrorLog("DeleteInFolder", ex.Message, ex.StackTrace, ex.Source);
            }

            return result;
        }

        /// <summary>
        /// Removes three fixed OCX file names from Destination, each only if it exists.
        /// CopyAllFileinFolder1 calls it and copies only if it succeeds.
        /// </summary>
        private bool deleteTest(string Destination)
        {
            bool result = true;
            try
            {
                if (File.Exists(Destination + "MFC40VC.ocx"))
                {
                    File.Delete(Destination + "MFC40VC.ocx");
                }
                if (File.Exists(Destination + "MFC42VC.OCX"))
                {
                    File.Delete(Destination + "MFC42VC.OCX");
                }
                if (File.Exists(Destination + "MFC44VC.OCX"))
                {
                    File.Delete(Destination + "MFC44VC.OCX");
                }
            }
            catch (Exception Ex)
            {
                result = false;
                Errorlog.WriteToErrorLog("delete file", Ex.Message, Ex.StackTrace, Ex.Source);
            }

            return result;
        }

        /// <summary>
        /// Variant of CopyAllFileinFolder that copies only into a Destination that already exists,
        /// after deleteTest. A missing Source or Destination returns true without copying anything.
        /// </summary>
        private bool CopyAllFileinFolder1(string Source, string Destination)
        {
            bResultCopyFolder = true;
            try
            {
                if (Directory.Exists(Source))
                {
                    if (Directory.Exists(Destination))
                    {
                        if (deleteTest(Destination))
                        {
                            string[] directories = Directory.GetDirectories(Source, "*",
                                                                    SearchOption.AllDirectories);
                            foreach (string dirPath in directories)
                                Directory.CreateDirectory(dirPath.Replace(Source, Destination));

                            string[] files = Directory.GetFiles(Source, "*.*",
                                                             SearchOption.AllDirectories);

                            foreach (string newPath in files)
                                File.Copy(newPath, newPath.Replace(Source, Destination), true);

                            bResultCopyFolder = true;
                        }
                        else
                        {
                            bResultCopyFolder = false;
                        }

                    }
                }
            }
            catch (Exception Ex)
            {
                bResultCopyFolder = false;
                Errorlog.WriteToErrorLog("CopyAllFileinFolder", Ex.Message, Ex.StackTrace, Ex.Source);
            }
            return bResultCopyFolder;
        }

        /// <summary>
        /// Mirrors Source into Destination by replacing the Source prefix in each path. For
        /// example, Source "U\TankService\" and a file "U\TankService\bin\a.dll" give Destination +
        /// "bin\a.dll". Since every caller's Source ends with a backslash, Destination needs one
        /// too or names run together. A missing Source returns true without copying, and existing
        /// files are overwritten.
        /// </summary>
        private bool CopyAllFileinFolder(string Source, string Destination)
        {
            bResultCopyFolder = true;
            try
            {
                if (Directory.Exists(Source))
                {
                        if (!Directory.Exists(Destination)) Directory.CreateDirectory(Destination);
                        string[] directories = Directory.GetDirectories(Source, "*",
                                                                SearchOption.AllDirectories);
                        foreach (string dirPath in directories)
                            Directory.CreateDirectory(dirPath.Replace(Source, Destination));

                        string[] files = Directory.GetFiles(Source, "*.*",
                                                         SearchOption.AllDirectories);

                        foreach (string newPath in files)
                            File.Copy(newPath, newPath.Replace(Source, Destination), true);
                }
            }
            catch (Exception Ex)
            {
                bResultCopyFolder = false;
                Errorlog.WriteToErrorLog("CopyAllFileinFolder", Ex.Message, Ex.StackTrace, Ex.Source);
            }
            return bResultCopyFolder;
        }

        /// <summary>
        /// CreateSubKey opens the HKCU Run key, or creates it if it is absent, and SetValue adds or
        /// replaces the entry, so calling this twice with the same title leaves one entry.
        /// </summary>
        private bool RunOnStartup(string AppTitle, string AppPath)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run"))
                {
                    key.SetValue(AppTitle, AppPath);
                }
            }
            catch (Exception ex)
            {
                Errorlog.WriteToErrorLog("RunOnStartup", ex.Message, ex.StackTrace, ex.Source);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Passing false to DeleteValue makes a missing entry a no-op rather than an error, so this
        /// returns true whether or not the title was registered.
        /// </summary>
        private bool RemoveFromStartup(string AppTitle, string AppPath = null)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run"))
                {
                    key.DeleteValue(AppTitle, false);
                }
            }
            catch (Exception ex)
            {
                Errorlog.WriteToErrorLog("RemoveFromStartup", ex.Message, ex.StackTrace, ex.Source);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads hexString two digits at a time, subtracts 6 from each byte and decodes the result
        /// as ASCII. An odd trailing digit is ignored. A byte below 6 gives a negative number,
        /// which Convert.ToByte rejects with OverflowException; ReadFtpInfo's catch handles that.
        /// </summary>
        public static string FromHexString_2(string hexString)
        {
            Byte[] bytes = new byte[hexString.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
                int kytu = Convert.ToInt32(bytes[i]) - 6;
                bytes[i] = Convert.ToByte(kytu);
            }
            return Encoding.ASCII.GetString(bytes);
        }

        /// <summary>
        /// Runs one check on demand. Clearing startApp stops the 120-tick automatic check from
        /// repeating it.
        /// </summary>
        private void btnWarmUpdated_Click(object sender, EventArgs e)
        {
            try
            {
                startApp = false;
                TypeofUpdate = WarmUpdate;
                Eventlog.WriteToEventlog("Start Warm Updated", "",uflag, true);
                lblinfo.Text = "Start Warm Updated";
                DownloadUpdatedtxt(UpdateMode);
            }
            catch (Exception Ex)
            {
                Errorlog.WriteToErrorLog("btnWarmUpdated", Ex.Message, Ex.StackTrace, Ex.Source);
            }

        }

        /// <summary>
        /// After confirmation, sets the allow flag and starts a check. Once a package is unpacked,
        /// stage "1" sees the allow flag and jumps to stage "3", where the same flag runs
        /// bColdUpdate on the next tick without the permission handshake. Cancel changes nothing.
        /// </summary>
        private void BtbColdUpdated_Click(object sender, EventArgs e)
        {
            try
            {
                DialogResult result = MessageBox.Show("Tạm Dừng Bán Hàng Khi Cập Nhật", "Cập nhật Galdevio", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
                if (result == DialogResult.OK)
                {
                    startApp = false;
                    TypeofUpdate = WarmUpdate;
                    Eventlog.WriteToEventlog("Su dung ColdUpdated", "", uflag, false);

                    b_ChopheptatGaldevioGatewaySvc = true;
                    DownloadUpdatedtxt(UpdateMode);
                }
            }
            catch (Exception Ex)
            {
                Errorlog.WriteToErrorLog("btnColdUpdated", Ex.Message, Ex.StackTrace, Ex.Source);
            }
        }

        /// <summary>
        /// Reverses the hide-to-tray done in AutoUpdated_FormClosing.
        /// </summary>
        internal void openToolStripMenuItem_Click(object sender, EventArgs e)
        {
            notifyAutoUpdate.Visible = false;
            this.ShowInTaskbar = true;
            this.Show();
        }

        /// <summary>
        /// After confirmation, applies each checkbox to its HKCU Run entry and saves the matching
        /// setting only when the registry call succeeds. AutoSendMail and S3M are registered only
        /// when their exe exists. Unchecking removes the entry whether or not it existed. Every
        /// exception is ignored.
        /// </summary>
        private void Confirm_Click(object sender, EventArgs e)
        {
            try
            {

                DialogResult result = MessageBox.Show("Xác nhận thay đổi ", "Start Up with Windows", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                if (result == DialogResult.OK)
                {
                    if (checkStartGaldevioUpdated.Checked)
                    {
                        if (RunOnStartup(Application.ProductName, Application.ExecutablePath))
                        {
                            Eventlog.WriteToEventlog("AutoUpdated Startup with windows", "",uflag, false);
                            JalreNia.Properties.Settings.Default.checkAU = true;
                            JalreNia.Properties.Settings.Default.Save();
                        }
                            
                    }
                    else
                    {
                        if (RemoveFromStartup(Application.ProductName))
                        {
                            Eventlog.WriteToEventlog("AutoUpdated Remove From Startup", "",uflag, false);
                            JalreNia.Properties.Settings.Default.checkAU = false;
                            JalreNia.Properties.Settings.Default.Save();
                        }
                            
                    }
                    // run and remove auto send mail
                    if (checkStartAutoSendMail.Checked)
                    {
                        if (File.Exists(AutoSendMaildir + "\\AutoSendMail.exe"))
                        {
                            if (RunOnStartup("AutoSendMail", AutoSendMaildir + strEmailProcess))
                            {
                                Eventlog.WriteToEventlog("AutoSendMail Startup with windows-manual", "",uflag, false);
                                JalreNia.Properties.Settings.Default.checkSM = true;
                                JalreNia.Properties.Settings.Default.Save();
                            }
                        }
                        else
                        {
                            Eventlog.WriteToEventlog("khong co file AutoSendMail-RunOnStartup","", uflag, false);
                        }
                    }
                    else
                    {
                        if (RemoveFromStartup("AutoSendMail"))
                        {
                            Eventlog.WriteToEventlog("AutoSendMail Remove From Startup-manual", "",uflag, false);
                            JalreNia.Properties.Settings.Default.checkSM = false;
                            JalreNia.Properties.Settings.Default.Save();
                        }
                    }
                    //Startup with windows
                    if (checkStartS3M.Checked)
                    {
                        if (File.Exists(S3Mdir + "\\S3M.exe"))
                        {
                            if (RunOnStartup("S3M", S3Mdir + strS3MProcess))
                            {
                                Eventlog.WriteToEventlog("S3M Startup with windows-manual", "", uflag, false);
                                JalreNia.Properties.Settings.Default.checkS3M = true;
                                JalreNia.Properties.Settings.Default.Save();
                            }
                        }
                        else
                        {
                            Eventlog.WriteToEventlog("khong co file S3M-RunOnStartup", "", uflag, false);
                        }
                    }
                    else
                    {
                        if (RemoveFromStartup("S3M"))
                        {
                            Eventlog.WriteToEventlog("S3M Remove From Startup-manual", "", uflag, false);
                            JalreNia.Properties.Settings.Default.checkS3M = false;
                            JalreNia.Properties.Settings.Default.Save();
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Enter in the password box acts like clicking Exit.
        /// </summary>
        private void txtExit_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                btnExit.PerformClick();
            }
        }

        /// <summary>
        /// Application.Exit closes forms with a reason other than UserClosing, so FormClosing does
        /// not cancel it. Environment.Exit(1) then ends the process with exit code 1, including the
        /// listener's background thread.
        /// </summary>
        private void closeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DialogResult result = MessageBox.Show("Bạn chắc chắn muốn tắt chương trình", "Galdevio Updated", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
            if (result == DialogResult.OK)
            {
                Eventlog.WriteToEventlog("Auto GaldevioUpdated Close", "",uflag, false);
                Application.Exit();
                Environment.Exit(1);
            }
        }

        /// <summary>
        /// Exits only when the password box holds a fixed text and the user confirms. A wrong text
        /// does nothing and shows no message.
        /// </summary>
        private void btnExit_Click(object sender, EventArgs e)
        {
            try
            {
                if (this.txtExit.Text == "admin123")
                {
                    DialogResult result = MessageBox.Show("Bạn chắc chắn muốn tắt chương trình", "Galdevio Updated", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
                    if (result == DialogResult.OK)
                    {
                        Eventlog.WriteToEventlog("Auto GaldevioUpdated Close", "",uflag, false);
                        Application.Exit();
                        Environment.Exit(1);
                    }
                }
            }
            catch (Exception Ex)
            {
                Errorlog.WriteToErrorLog("error exit", Ex.Message, Ex.StackTrace, Ex.Source);
            }
        }

        /// <summary>
        /// Toggles between two fixed window sizes, using the button's own text as the current
        /// state.
        /// </summary>
        private void btnAdvanced_Click(object sender, EventArgs e)
        {
            try {
                if (this.btnAdvanced.Text == "Advanced")
                {
                    this.Size = new System.Drawing.Size(316, 235);
                    this.btnAdvanced.Text = "Minimize";
                }
                else
                {
                    this.btnAdvanced.Text = "Advanced";
                    this.Size = new System.Drawing.Size(316, 135);
                }
            } catch (Exception)
            {

            }
            
        }
    }
}
