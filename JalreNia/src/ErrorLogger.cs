/*
 * Appends text log lines to a single AppLog.txt in a Log folder under the application's startup
 * directory. Three write methods share that one file and format their own lines with a timestamp.
 * WriteEventlog and WriteToErrorLog create the folder when it is absent and skip a call that
 * repeats their own last written line. WriteToEventLog only writes when the folder already exists
 * and never skips repeats. Each instance keeps its own last-written keys, so separate instances do
 * not suppress each other's repeats.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.ComponentModel;
using System.IO;

namespace JalreNia
{
    public class ErrorLogger
    {
        /// <summary>
        /// With a startup directory of C:\App, this yields C:\App\Log, and the constructor then
        /// sets the file to C:\App\Log\AppLog.txt.
        /// </summary>
        private string moduleDir = Application.StartupPath + @"\Log";

        private string fileName;
        private string filePath;

        /// <summary>
        /// These two fields start as null, and a concatenated key is never null, so the first call
        /// to each method always writes. The event and error keys are tracked apart, so an event
        /// line between two identical error calls does not let the second error through.
        /// </summary>
        private string previouslog;
        private string previouserrorlog;


        public ErrorLogger()
        {
            try
            {
                fileName = moduleDir + "\\AppLog.txt";
                filePath = moduleDir;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Writes nothing unless the Log folder already exists. Every exception is caught and
        /// dropped without notice.
        /// </summary>
        public void WriteToEventLog(string Description, string NumberError)
        {
            try
            {
                if (System.IO.Directory.Exists(filePath))
                {
                    using (FileStream fs = new FileStream(fileName, System.IO.FileMode.Append, FileAccess.Write))
                    {
                        StreamWriter streamWriter = new StreamWriter(fs);
                        // With NumberError "7" and Description "disk" the line reads as the
                        // timestamp followed by ";Log:7 disk;", with a space between date and
                        // time.
                        streamWriter.WriteLine(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + ";Log:" + NumberError + " " + Description + ";");
                        streamWriter.Close();
                        fs.Close();
                    }
                }
            }
            catch
            {
            }


        }

        /// <summary>
        /// A call whose Description and Comment equal the previous written call's is skipped, so
        /// only consecutive repeats are suppressed.
        /// </summary>
        public void WriteEventlog(string Description, string Comment)
        {
            try
            {
                // CreateDirectory also creates any missing parent folders; if it throws, the catch
                // below shows the message.
                if (!System.IO.Directory.Exists(filePath))
                {
                    System.IO.Directory.CreateDirectory(filePath);
                }
                if (System.IO.Directory.Exists(filePath))
                {
                    // The parts are joined as in the line, and recorded only once it is written.
                    if (previouslog != (Description + "\",\"" + Comment))
                    {
                        using (FileStream fileStream = new FileStream(fileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                        {
                            StreamWriter streamWriter = new StreamWriter(fileStream);
                            // For Description "Start" and Comment "ok" this writes the date and
                            // time joined by a comma, then EventLog: "Start","ok"; to the file.
                            streamWriter.WriteLine(DateTime.Now.ToString("dd/MM/yyyy,HH:mm:ss") + " EventLog: \"" + Description + "\",\"" + Comment + "\";");
                            streamWriter.Close();
                            fileStream.Close();
                        }
                        // If opening or writing throws, this line is not reached, so an identical
                        // later call tries to write again.
                        previouslog = Description + "\",\"" + Comment;
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public void WriteToErrorLog(string Subroutine, string Description, string Source, string Comment)
        {
            try
            {
                if (!System.IO.Directory.Exists(filePath))
                {
                    System.IO.Directory.CreateDirectory(filePath);
                }
                if (System.IO.Directory.Exists(filePath))
                {
                    // The key joins all four parts, so a change in any one of them makes the line
                    // be written.
                    if (previouserrorlog != (Subroutine + "\",\"" + Description + "\",\"" + Source + "\",\"" + Comment))
                    {
                        using (FileStream fileStream = new FileStream(fileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                        {
                            StreamWriter streamWriter = new StreamWriter(fileStream);
                            streamWriter.WriteLine(DateTime.Now.ToString("dd/MM/yyyy,HH:mm:ss") + " ErrorLog: \"" + Subroutine + "\",\"" + Description + "\",\"" + Source + "\",\"" + Comment + "\";");
                            streamWriter.Close();
                            fileStream.Close();
                        }
                        previouserrorlog = Subroutine + "\",\"" + Description + "\",\"" + Source + "\",\"" + Comment;

                    }


                }

            }
            catch (Exception ex)
            {
                // Unlike WriteToEventLog, a failure here is shown to the user in a message box.
                MessageBox.Show(ex.Message);
            }

        }
    }
}
