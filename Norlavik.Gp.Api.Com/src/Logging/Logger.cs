/*
 * Writes timestamped error entries to a log file through one lazily created shared instance. Error
 * formats an exception's type, message and stack trace, and Write adds a header, appends the entry
 * and swallows any failure, so logging never throws to its caller. Before each append the file is
 * deleted once it has reached the size limit, so the log restarts instead of growing without end.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Norlavik.Gp.Api.Com.Logging
{
    internal class Logger
    {
        private static Logger instance;

        private Logger()
        { }

        internal static Logger Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Logger();
                }
                return instance;
            }
        }
        /// <summary>
        /// 1024 * 1000 = 1,024,000 bytes. A file of exactly that size is deleted before the next
        /// append, but one a byte smaller is kept and appended to, so the file can end up a little
        /// larger than this.
        /// </summary>
        internal static readonly int LOG_MAX_LENGTH = 1024 * 1000;
        /// <summary>
        /// A relative path, so it is resolved against the process's current working directory.
        /// </summary>
        internal static readonly string LOG_FILE_PATH = "norlavik_api.log";

        public void Error(Exception ex)
        {
            var errorMessage = new StringBuilder()
                .AppendFormat("{0} - {1}", ex.GetType().Name, ex.Message).AppendLine()
                .AppendLine(ex.StackTrace);

            
            this.Write("Error", errorMessage.ToString());
        }

        private void Write(string category, string log)
        {
            try
            {
                var logBuilder = new StringBuilder();

                logBuilder.AppendFormat(CultureInfo.InvariantCulture, "[{0}] {1}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), category)
                    .AppendLine()
                    .Append(log)
                    .AppendLine()
                    .AppendLine();

                DeleteLogFileIfReachMaxLength();
                File.AppendAllText(LOG_FILE_PATH, logBuilder.ToString());
            }
            catch 
            {
                //ignore log exception
            }
        }

        private void DeleteLogFileIfReachMaxLength()
        {
            if (!File.Exists(LOG_FILE_PATH))
            {
                return;
            }
            
            var currentFile = new FileInfo(LOG_FILE_PATH);

            if(currentFile.Length < LOG_MAX_LENGTH)
            {
                return;
            }

            //Delete file and start with a new one
            currentFile.Delete();
        }
    }
}
