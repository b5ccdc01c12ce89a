/*
 * Appends timestamped lines to logs/log.txt in the application's isolated storage, and can also
 * clear the file or read it back. Clear, Log and GetLog each open the named mutex "LogFileMutex"
 * and hold it for the whole file operation. As a result, code using that name, in this process or
 * another, never touches the file at the same time.
 */
using System;
using System.Linq;
using System.IO.IsolatedStorage;
using System.IO;
using System.Threading;

namespace Fensalix.Core
{
    public class Logger
    {
        private const string LogDirectory = "logs";

        private const string LogFile = "log.txt";

        public static void Clear()
        {
            using (Mutex m = new Mutex(false, "LogFileMutex"))
            {
                m.WaitOne();

                using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    string fileName = Path.Combine(LogDirectory, LogFile);

                    if (!isf.DirectoryExists(LogDirectory))
                    {
                        isf.CreateDirectory(LogDirectory);
                    }

                    if (isf.FileExists(fileName))
                    {
                        isf.DeleteFile(fileName);
                    }
                }

                m.ReleaseMutex();
            }
        }

        public static void Log(string @class, string method, string message)
        {
            string logEntry = string.Format("{0}::{1} - {2}", @class, method, message);
            Log(logEntry);
        }

        public static void Log(string @class, string method, Exception exception)
        {
            // Only the exception's Message is logged; its type and stack trace are dropped.
            string logEntry = string.Format("{0}::{1} - {2}", @class, method, exception.Message);
            Log(logEntry);
        }

        public static void Log(string logEntry)
        {
            using (Mutex m = new Mutex(false, "LogFileMutex"))
            {
                m.WaitOne();

                using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    string fileName = Path.Combine(LogDirectory, LogFile);

                    if (!isf.DirectoryExists(LogDirectory))
                    {
                        isf.CreateDirectory(LogDirectory);
                    }

                    // Append mode creates the file on first use, and FileShare.ReadWrite lets
                    // other handles read or write while this one is open. The writer disposes this
                    // stream when it is itself disposed.
                    var file = new IsolatedStorageFileStream(fileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite, isf);

                    using (StreamWriter writer = new StreamWriter(file))
                    {
                        // {0:T} is the current culture's long time pattern, so each line carries
                        // the time of day but no date, e.g. "[14:03:27] Player::Play - started".
                        string line = string.Format("[{0:T}] {1}", DateTime.Now, logEntry);
                        writer.WriteLine(line);
                        writer.Close();
                    }
                }

                m.ReleaseMutex();
            }
        }

        /// <summary>
        /// logFile is a full isolated-storage path, so reading this logger's file takes the same
        /// combined directory and file path that Log uses. FileMode.Open throws when the file is
        /// missing.
        /// </summary>
        public static string GetLog(string logFile)
        {
            string log;

            using (Mutex m = new Mutex(false, "LogFileMutex"))
            {
                m.WaitOne();

                // Released in finally, so a missing log file does not leave the mutex held.
                try
                {
                    using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        IsolatedStorageFileStream file = isf.OpenFile(logFile, FileMode.Open, FileAccess.Read);

                        using (StreamReader reader = new StreamReader(file))
                        {
                            log = reader.ReadToEnd();
                            reader.Close();
                        }
                    }
                }
                finally
                {
                    m.ReleaseMutex();
                }
            }

            return log;
        }
    }
}
