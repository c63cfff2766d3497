/*
 * Appends log messages as UTF-8 text lines to a file and moves to another file once the current
 * one reaches a size limit. The base class dispatcher calls log for each queued message. log
 * formats the line, reads the file's size on disk, and calls CreateNewStream before writing when
 * the limit has been reached. Rotation first creates numbered files beside the original, and once
 * the count limit is reached it deletes and reuses the file written longest ago.
 */
using System;
using System.IO;
using System.Text;

namespace WelreRel.DotNetAgent.Logging.Log.LogEventHandler
{
    public class BasicFileLogEventHandler : LoggerEventHandler
    {
        const long ONE_MB = 1048576L;
        const long TEN_MB = 10485760L;

        StreamWriter stream = null;
        String filename = String.Empty;
        String actualFileName = String.Empty;
        /// <summary>
        /// Suffix for the next numbered file. It keeps rising even after rotation starts reusing
        /// old files.
        /// </summary>
        int filenameIncrementer = 1;
        String dirPath = String.Empty;
        int maxFileCount = LogConstants.MAX_FILE_COUNT;
        long maxFileSize = TEN_MB;

        public BasicFileLogEventHandler(String filename, long maxFileSize, int maxFileCount)
        {
            try
            {
                // A null filename leaves the stream null, and log then drops every message.
                if (filename != null)
                {
                    this.filename = filename;
                    actualFileName = Path.GetFileName(filename);
                    dirPath = Path.GetDirectoryName(filename);
                    // The file is opened for append with read sharing, so others can read the log
                    // while it is being written.
                    FileStream stream = new FileStream(filename, FileMode.Append, FileAccess.Write, FileShare.Read);
                    this.stream = new StreamWriter(stream, Encoding.UTF8);
                    this.maxFileSize = maxFileSize;
                    this.maxFileCount = maxFileCount;

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        protected override void log(LoggerMessage message)
        {
            try
            {
                if (stream == null) return;

                StringBuilder b = new StringBuilder();

                // message.time is a local file time taken when the message was queued, so the line
                // shows the time it was queued.
                String timeText = System.DateTime.FromFileTime(message.time).ToString() ;           
                // Produces lines shaped like "<time> - [3:V_INFO(INFO)<t:12>] - text" followed by
                // CRLF.
                b.AppendFormat("{0} - [{1}:{2}({3})<t:{4}>] - {5} \r\n", timeText, 
                                                                         message.level ,message.level_desc, message.tag, message.threadId, message.message);


                FileInfo fileInfo = new FileInfo(filename);
                // The size is read from disk on each call, and the flush after every write keeps
                // it current. With the 10485760-byte limit, the first write that finds the file at
                // or above that size goes to the next file.
                if (fileInfo.Length >= maxFileSize)
                {
                    CreateNewStream();
                }

                stream.Write(b.ToString());
                stream.Flush();
            }
            catch (Exception)
            {
                //Made it empty due to Console pollution
            }
        }

        private void CreateNewStream()
        {
            try
            {
                // If any step of the rotation fails, the exception is dropped and the stream stays
                // null, so later log calls return without writing.
                this.stream.Flush();
                this.stream.Dispose();
                this.stream = null;

                String indexableName = Path.GetFileNameWithoutExtension(actualFileName);

                // The pattern matches the original and every numbered file; for example, base name
                // app matches app.log and app_1.log.
                String[] dFiles = Directory.GetFiles(dirPath, "*" + indexableName + "*", SearchOption.TopDirectoryOnly);
                // Once at least maxFileCount files containing the base name exist, the one written
                // longest ago is deleted and reused as the new target.
                if (dFiles != null && dFiles.Length >= maxFileCount && maxFileCount > 0)
                {
                    Array.Sort(dFiles, (a, b) => File.GetLastWriteTimeUtc(a).CompareTo(File.GetLastWriteTimeUtc(b)));
                    filename = dFiles[0];
                    File.Delete(filename);
                }
                else
                {
                    // For dir/app.log, the first rotation opens dir/app_1.log and the next one
                    // opens dir/app_2.log.
                    var filenameWithoutExt = indexableName + "_" + filenameIncrementer++;

                    var name = filenameWithoutExt + Path.GetExtension(actualFileName);

                    filename = dirPath + Path.DirectorySeparatorChar + name;
                }

                FileStream stream = new FileStream(filename, FileMode.Append, FileAccess.Write, FileShare.Read);

                this.stream = new StreamWriter(stream, Encoding.UTF8);
            }
            catch (Exception)
            {
            }
        }

        protected override void OnShutdown()
        {
            try
            {
                if (stream != null)
                {
                    stream.Flush();
                    stream.Dispose();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Disposing flushes and releases the writer and nulls it, so log stops writing; the base
        /// disposal then shuts down the dispatcher.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                //free managed resources
                if (stream != null)
                {
                    stream.Flush();
                    stream.Dispose();
                    stream = null;
                }
            }
            base.Dispose(disposing);
        }
    }
}
