/*
 * Removes two named autostart values from the Run key of both the current-user and local-machine
 * registry hives, deletes matching files from the user's Startup folder, and then ends any running
 * processes whose names contain one of three fixed strings. Main runs these steps in that order
 * and reports each one with a coloured console line: green for success, red for failure and yellow
 * for not found. A step that fails is reported and the next one still runs. The cleanup runs only
 * when the process holds the Administrator role. After it finishes, a timer ends the program ten
 * seconds later unless a key press ends it first.
 */
using System;
using System.Diagnostics;
using Microsoft.Win32;
using System.Security.Principal;
using System.IO;
using System.Threading;

namespace ObveVo
{
    /// <summary>
    /// Holds the whole tool: Main does all the cleanup, and the instance members exist only to
    /// drive the auto-close timer.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Holds the one auto-close timer; it is set only by StartAutoClose and is never disposed,
        /// so it lives until the process exits.
        /// </summary>
        static Timer timer;

        public void StartAutoClose()
        {
            // The first tick fires after 10000 ms and calls Environment.Exit, which ends the
            // process even while Main is blocked in ReadKey. That gives the ten-second auto close.
            // The static field keeps the timer from being collected while Main waits.
            timer = new Timer(new TimerCallback(timerC), null, 10000, 10000);

        }
        /// <summary>
        /// Runs on a thread-pool thread when the timer fires, and ends the process with exit code 0
        /// whatever Main is doing at that moment.
        /// </summary>
        void timerC(object state)
        {
            System.Environment.Exit(0);
        }
        static void Main(string[] args)
        {
            // The identity is disposed as soon as the role check is done; only the boolean result
            // is used from here on.
            bool isAdministrator;
            using (var identity = System.Security.Principal.WindowsIdentity.GetCurrent())
            {
                var principal = new System.Security.Principal.WindowsPrincipal(identity);
                isAdministrator = principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
            }
            // Without the Administrator role, the writable open of the local-machine Run key would
            // fail, so every step is skipped and only the message in the else branch is shown.
            if (isAdministrator)
            {
                // This instance is used only later, to start the auto-close timer.
                Program program = new Program();
                Console.WriteLine("Delete Startup From HKEY_CURRENT_USER Registry Start:");
                try
                {
                    // The key is opened writable so that DeleteValue can be called on it; if the
                    // key is missing, key is null and the next call throws into the outer catch.
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true))
                    {
                        // When the value is absent, GetValue returns null and ToString throws, so
                        // a missing entry ends up in the outer catch and prints the yellow
                        // not-exist line rather than a red failure.
                        string check = key.GetValue("AutoUpdate").ToString();
                        if (check != null)
                        {
                            // This inner try keeps a failed delete apart from a missing value: a
                            // failed delete prints red, while a missing value prints yellow from
                            // the outer catch.
                            try
                            {
                                key.DeleteValue("AutoUpdate");
                                Console.ForegroundColor = ConsoleColor.Green;
                                Console.WriteLine("Delete AutoUpdate Startup Registry Sucess");
                                Console.ResetColor();
                            }
                            catch
                            {
                                Console.ForegroundColor = ConsoleColor.Red;
                                Console.WriteLine("Delete AutoUpdate Startup Registry Fail");
                                Console.ResetColor();
                            }
                        }
                    }
                }
                catch
                {
                    // Any exception from opening the key or reading the value lands here,
                    // including access errors, so yellow means "not removed", not only "absent".
                    Console.ForegroundColor = ConsoleColor.Yellow;
                    Console.WriteLine("AutoUpdate Startup Registry Not Exist");
                    Console.ResetColor();
                }

               
                // Same pattern as the block above, for the second value name in the current-user
                // Run key; each block opens its own key, so a failure in one does not affect the
                // other.
                try
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true))
                    {
                        string check = key.GetValue("AutoSendMail").ToString();
                        if (check != null)
                        {
                            try
                            {
                                key.DeleteValue("AutoSendMail");
                                Console.ForegroundColor = ConsoleColor.Green;
                                Console.WriteLine("Delete AutoSendMail Startup Registry Sucess");
                                Console.ResetColor();
                            }
                            catch
                            {
                                Console.ForegroundColor = ConsoleColor.Red;
                                Console.WriteLine("Delete AutoSendMail Startup Registry Fail");
                                Console.ResetColor();
                            }
                        }
                    }
                }
                catch
                {
                    Console.ForegroundColor = ConsoleColor.Yellow;
                    Console.WriteLine("AutoSendMail Startup Registry Not Exist");
                    Console.ResetColor();
                }
               
                // The same two value names are removed again from the machine-wide Run key, which
                // only an elevated process can open for writing.
                Console.WriteLine("\nDelete Startup From HKEY_LOCAL_MACHINE Registry Start:");
                try
                {
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true))
                    {
                        string check = key.GetValue("AutoUpdate").ToString();
                        if (check != null)
                        {
                            try
                            {
                                key.DeleteValue("AutoUpdate");
                                Console.ForegroundColor = ConsoleColor.Green;
                                Console.WriteLine("Delete AutoUpdate Startup Registry Sucess");
                                Console.ResetColor();
                            }
                            catch
                            {
                                Console.ForegroundColor = ConsoleColor.Red;
                                Console.WriteLine("Delete AutoUpdate Startup Registry Fail");
                                Console.ResetColor();
                            }
                        }
                    }
                }
                catch
                {
                    Console.ForegroundColor = ConsoleColor.Yellow;
                    Console.WriteLine("AutoUpdate Startup Registry Not Exist");
                    Console.ResetColor();
                }

               
                // Second value name in the machine-wide Run key; it is handled the same way as the
                // current-user blocks.
                try
                {
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true))
                    {
                        string check = key.GetValue("AutoSendMail").ToString();
                        if (check != null)
                        {
                            try
                            {
                                key.DeleteValue("AutoSendMail");
                                Console.ForegroundColor = ConsoleColor.Green;
                                Console.WriteLine("Delete AutoSendMail Startup Registry Sucess");
                                Console.ResetColor();
                            }
                            catch
                            {
                                Console.ForegroundColor = ConsoleColor.Red;
                                Console.WriteLine("Delete AutoSendMail Startup Registry Fail");
                                Console.ResetColor();
                            }
                        }
                    }
                }
                catch
                {
                    Console.ForegroundColor = ConsoleColor.Yellow;
                    Console.WriteLine("AutoSendMail Startup Registry Not Exist");
                    Console.ResetColor();
                }
                Console.WriteLine("\nDelete DB Clean Shortcur");
                // SpecialFolder.Startup is the current user's Startup folder, so shortcuts placed
                // in the all-users Startup folder are not searched here.
                string startupFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Startup);
                string appLink2 = "";

                // If the folder cannot be listed, the empty catch below swallows the error, and no
                // line at all is printed for this step.
                try
                {
                    DirectoryInfo dir = new DirectoryInfo(startupFolder);
                    bool check = false;
                    // GetFiles lists only the top level of the folder; subfolders are not
                    // searched.
                    foreach (var file in dir.GetFiles())
                    {
                        // Contains is a case-sensitive substring test, so every file whose name
                        // holds this text is deleted, for example both a .lnk file and a copy of
                        // it with a longer name.
                        if (file.Name.Contains("GALDEVIO_DB_Clean"))
                        {
                            appLink2 = file.Name;
                            try
                            {
                                file.Delete();
                                // The flag is set only after a successful delete, so when every
                                // matching file fails to delete, both the red line and the yellow
                                // not-exist line are printed.
                                check = true;
                                Console.ForegroundColor = ConsoleColor.Green;
                                Console.WriteLine("Delete DB Clean Shorcut Sucess");
                                Console.ResetColor();
                            }
                            catch
                            {
                                Console.ForegroundColor = ConsoleColor.Red;
                                Console.WriteLine("Delete DB Clean Shorcut Fail");
                                Console.ResetColor();
                            }
                        }
                    }
                    if (!check)
                    {
                        Console.ForegroundColor = ConsoleColor.Yellow;
                        Console.WriteLine("Delete DB Clean Shortcut Not Exist");
                        Console.ResetColor();
                    }
                }
                catch
                {

                }

                Console.WriteLine("\nStart Close Application:");
                string process = "GALDEVIO_DB_Clean";
                try
                {
                    bool check = false;
                    // The process list is taken once per name, so a process that starts after this
                    // snapshot is not ended in this pass.
                    Process[] processes = Process.GetProcesses();
                    foreach (var proc in processes)
                    {
                        // Each Process object from GetProcesses is disposed after it is checked,
                        // whether it matched or not.
                        using (proc)
                        {
                            // This is a case-sensitive substring test on the name without ".exe",
                            // so any process whose name merely contains the text is ended too.
                            if (proc.ProcessName.Contains(process))
                            {
                                // The flag is set before Kill, so a process that is found but
                                // cannot be ended prints red only, not the not-exist line.
                                check = true;
                                try
                                {
                                    proc.Kill();
                                    // This waits up to 5000 ms per process so that each one has exited
                                    // before the next is handled. An exception from Kill or the wait
                                    // prints the fail message for this process, and the loop goes on.
                                    proc.WaitForExit(5000);
                                    Console.ForegroundColor = ConsoleColor.Green;
                                    Console.WriteLine(process + " Process Kill Sucess");
                                    Console.ResetColor();
                                }
                                catch
                                {
                                    Console.ForegroundColor = ConsoleColor.Red;
                                    Console.WriteLine(process + " Process Kill Fail");
                                    Console.ResetColor();
                                }
                            }
                        }
                    }
                    // The yellow line appears only when no process name matched at all in this
                    // snapshot.
                    if (!check)
                    {
                        Console.ForegroundColor = ConsoleColor.Yellow;
                        Console.WriteLine(process + " Process Not Exist");
                        Console.ResetColor();
                    }
                }
                catch (Exception err)
                {
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine(process + " Process Kill Fail");
                    Console.ResetColor();
                }

                // The same loop runs again with a second name; each pass takes a fresh process
                // list and keeps its own found flag.
                process = "AutoSendMail";
                try
                {
                    bool check = false;
                    Process[] processes = Process.GetProcesses();
                    foreach (var proc in processes)
                    {
                        using (proc)
                        {
                            if (proc.ProcessName.Contains(process))
                            {
                                check = true;
                                try
                                {
                                    proc.Kill();
                                    proc.WaitForExit(5000);
                                    Console.ForegroundColor = ConsoleColor.Green;
                                    Console.WriteLine(process + " Process Kill Sucess");
                                    Console.ResetColor();
                                }
                                catch
                                {
                                    Console.ForegroundColor = ConsoleColor.Red;
                                    Console.WriteLine(process + " Process Kill Fail");
                                    Console.ResetColor();
                                }
                            }
                        }
                    }

                    if (!check)
                    {
                        Console.ForegroundColor = ConsoleColor.Yellow;
                        Console.WriteLine(process + " Process Not Exist");
                        Console.ResetColor();
                    }
                }
                catch
                {
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine(process + " Process Kill Fail");
                    Console.ResetColor();
                }
                
                // Third and last name; the same variable is reused so that the messages in the
                // shared code print the current name.
                process = "GaldevioUpdated";
                try
                {
                    bool check = false;
                    Process[] processes = Process.GetProcesses();
                    foreach (var proc in processes)
                    {
                        using (proc)
                        {
                            if (proc.ProcessName.Contains(process))
                            {
                                check = true;
                                try
                                {
                                    proc.Kill();
                                    proc.WaitForExit(5000);
                                    Console.ForegroundColor = ConsoleColor.Green;
                                    Console.WriteLine(process + " Process Kill Sucess");
                                    Console.ResetColor();
                                }
                                catch
                                {
                                    Console.ForegroundColor = ConsoleColor.Red;
                                    Console.WriteLine(process + " Process Kill Fail");
                                    Console.ResetColor();
                                }
                            }
                        }
                    }

                    if (!check)
                    {
                        Console.ForegroundColor = ConsoleColor.Yellow;
                        Console.WriteLine(process + " Process Not Exist");
                        Console.ResetColor();
                    }
                }
                catch
                {
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine(process + " Process Kill Fail");
                    Console.ResetColor();
                }
                // From here on, the program ends either on a key press or when the timer fires
                // after ten seconds, whichever happens first.
                Console.WriteLine("Nhan phim bat ky de thoat hoa chuong trinh tu dong tat sau 10s");
                // StartAutoClose must be called before ReadKey, because ReadKey blocks Main and any
                // code after it would never start the timer.
                program.StartAutoClose();
                // Waits for a key press; if one comes before the timer fires, Main returns and the
                // process exits.
                System.Console.ReadKey();
            }
            else 
            {
                // This branch starts no timer, so the program waits for a key press with no time
                // limit.
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("Yeu cau khoi đong voi quyen Admintrator!!!");
                Console.ResetColor();
                Console.WriteLine("An phim bat ky đe thoat");
                System.Console.ReadKey();
            }
        }
    }

}
