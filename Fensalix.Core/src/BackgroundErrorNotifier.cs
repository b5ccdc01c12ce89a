namespace Fensalix.Core
{
    using System;
    using System.IO;
    using System.IO.IsolatedStorage;
    using System.Threading;

    /// <summary>
    /// Hands the agent's last error to the app. They run as separate processes, so the message
    /// waits in a file in isolated storage until the app reads it once.
    /// </summary>
    public static class BackgroundErrorNotifier
    {
        private const string ErrorFile = "BackgroundError.txt";

        public static void AddError(Exception exception)
        {
            using (Mutex m = new Mutex(false, "BackgroundErrorMutex"))
            {
                m.WaitOne();

                using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication())
                using (StreamWriter writer = new StreamWriter(isf.CreateFile(ErrorFile)))
                {
                    writer.Write(exception.Message);
                }

                m.ReleaseMutex();
            }
        }

        /// <summary>
        /// Returns the message and deletes it, or null when there is none.
        /// </summary>
        public static string GetError()
        {
            string error = null;

            using (Mutex m = new Mutex(false, "BackgroundErrorMutex"))
            {
                m.WaitOne();

                using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (isf.FileExists(ErrorFile))
                    {
                        using (StreamReader reader = new StreamReader(isf.OpenFile(ErrorFile, FileMode.Open, FileAccess.Read)))
                        {
                            error = reader.ReadToEnd();
                        }
                        isf.DeleteFile(ErrorFile);
                    }
                }

                m.ReleaseMutex();
            }

            return error;
        }
    }
}
