using System;
using System.IO;

namespace PurgeDataHealing
{
    /// <summary>
    /// Writes one timestamped line per Log call, to a file created or overwritten by Open.
    /// </summary>
    class LogWriter
    {
        #region private Fields
        private StreamWriter m_writer;

        #endregion Fields

        #region Methods

        /// <summary>
        /// Open an instance of LogWriter.
        /// </summary>
        /// <param name="fullFileName">The full file path of log file.</param>
        public void Open(string fullFileName)
        {
            try
            {
                m_writer = File.CreateText(fullFileName);
            }
            catch (Exception e)
            {
                m_writer = null;
                throw e;
            }
        }

        /// <summary>
        /// Close LogWriter.
        /// </summary>
        public void Close()
        {
            // Close does nothing when Open was never called or failed.
            if (m_writer != null)
            {
                m_writer.Close();
            }
        }

        /// <summary>
        /// Write log.
        /// </summary>
        /// <param name="text">log content</param>
        public void Log(string text)
        {
            string format = "HH:mm:ss"; 
            try
            {
                // Produces lines like "14:03:27  text" with two spaces and CRLF. Every failure is
                // swallowed, including a call before Open succeeded, so logging never stops the
                // caller.
                m_writer.Write("{0}  {1}\r\n", DateTime.Now.ToString(format), text);
            }
            catch (Exception)
            {
            }
        }
        #endregion Methods;
    }
}
