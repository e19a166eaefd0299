/*
 * Writes timestamped lines, tagged with process and thread ids, to a file in the directory of the
 * executing assembly. Each WriteLine takes a per-instance lock, closes any open stream and reopens
 * the file for append. If the file has reached MAX_LENGTH, it is first moved to a single backup.
 * One UTF-8 line is then written, flushed and closed, so no handle stays open between calls.
 * GetUniqueInstance creates a static instance that WriteLog writes through; other code can hold
 * its own instances.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace flashaccel
{
    /// <summary>
    /// Appends timestamped lines to a log file beside the assembly, rolling it over at a size limit.
    /// </summary>
    public class LogUtility
    {
        /// <summary>
        /// This is 20 * 1024 * 1024 bytes. The size is checked before each write, so the file can
        /// pass it by one line before it rolls over.
        /// </summary>
        private static Int64 MAX_LENGTH = 20971520; // 20 MB
        /// <summary>
        /// This flag only chooses the extension of the backup file made in BackpLogFile.
        /// </summary>
        public  static bool scambled =false;

        FileStream Writer = null;
        private string fileName = null;
        private string szFullFileName = null;
        private string sdir = null;

        private Object obj = new Object();

        /// <summary>
        /// The one log of a service process, made by GetUniqueInstance and written by WriteLog.
        /// </summary>
        private static LogUtility uniqueInstance = null;

        public LogUtility(string sFileName)
        {

            fileName = sFileName;
            Writer = null;

            string szFullPath = Assembly.GetExecutingAssembly().Location;
            sdir = System.IO.Path.GetDirectoryName(szFullPath);

            // The log sits beside the assembly file, so the process needs write access to that
            // directory.
            szFullFileName = sdir +  "\\" + fileName;
        }

        private string FormatMessage(string szLogMessage)
        {
            string szLog ="";
            DateTime dt = System.DateTime.Now;
            // format: MM/dd/yyyy HH:mm:ss:fff
            string strFmt = "MM/dd/yyyy HH:mm:ss";
            // Milliseconds are padded to three digits, so 7 ms shows as ":007" after the seconds.
            string strTm = dt.ToString(strFmt) + ":" + dt.Millisecond.ToString("000");
            szLog = strTm + " :  " + "ProcessID= " + Process.GetCurrentProcess().Id.ToString() +
                    " ThreadID= " +  Thread.CurrentThread.ManagedThreadId.ToString() + " "  + szLogMessage;
            return szLog;
        }

        private void Close()
        {
            if (Writer != null)
            {
                Writer.Flush();
                Writer.Close();
                Writer = null;
            }
        }

        private void CreateStreamWriter()
        {
            FileInfo file = new FileInfo(szFullFileName);
            if (file.Exists == false)
            {
                CreateNewfile(file);
                return;
            }

            long len = file.Length;
            if (len >= MAX_LENGTH)
            {
                BackpLogFile(file);
                CreateNewfile(file);
                return;
            }

            Writer = file.Open(FileMode.Append, FileAccess.Write);
        }

        private void BackpLogFile(FileInfo file)
        {
            Close();

            string ext = scambled ? ".dat" : ".log";
            // The original extension is dropped and "001" is appended, so FA-PSCmdletLog.txt
            // becomes FA-PSCmdletLog001.log, or FA-PSCmdletLog001.dat when scambled is set.
            string filename = Path.GetFileNameWithoutExtension(file.Name) + "001" + ext ;
            string szBackupFileName = sdir + "\\" + filename;

            FileInfo fileBack = new FileInfo(szBackupFileName);
            // Only one backup is kept, because any earlier one is deleted before the copy.
            if (fileBack.Exists)
            {
                fileBack.Delete();
            }
            // Copying and then deleting keeps the full file as the backup and frees the name for
            // CreateNewfile.
            file.CopyTo(szBackupFileName);
            file.Delete();
        }

        private void CreateNewfile(FileInfo file)
        {
            Writer = file.Create();
        }

        private void WriteText(string message)
        {
            // GetBytes does not add the byte order mark, so lines are written without one even
            // though the flag is true.
            UTF8Encoding encondingSource = new UTF8Encoding(true);
            // Encode the string.
            Byte[] msgToWrite = encondingSource.GetBytes(message + "\r\n");
           // Log message
            Writer.Write(msgToWrite, 0, msgToWrite.Length);
        }
 
        public static LogUtility GetUniqueInstance(string sFileName)
        {
            if (uniqueInstance == null)
            {
                uniqueInstance = new LogUtility(sFileName);
            }
            return uniqueInstance;
        }

        /// <summary>
        /// GetUniqueInstance must run first; until then uniqueInstance is null and this call
        /// throws.
        /// </summary>
        public static void WriteLog(string sMessage)
        {
            uniqueInstance.WriteLine(sMessage);
        }

        public string FileName
        {
            get { return fileName; }
            set { fileName= value; }
        }

        public void WriteLine(string sMessage)
        {
            string szLog;
            lock (obj)
            {
                try
                {
                    // Closing and reopening on every line lets rollover happen between lines, and
                    // no handle is held between calls.
                    Close();
                    CreateStreamWriter();
                    szLog = FormatMessage(sMessage);
                    WriteText(szLog);
                    Writer.Flush(); //Flush to disk.
                }
                catch (Exception e)
                { 
                    // Failures go only to Trace and are not rethrown, so a logging error does not
                    // stop the caller's command.
                    Trace.WriteLine(e.Message);
                    Close();
                }
                finally
                {
                    Close();
                }
            }
        }
    }
}
