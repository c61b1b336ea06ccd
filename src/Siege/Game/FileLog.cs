/*
 * Writes timestamped lines to one file, emptied when the log is created. Every line passes through
 * Write, which stamps it with the UTC time and appends it under a lock. LogStart records a start
 * time under a new Guid, and LogEnd takes it out again to add the elapsed milliseconds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// A plain text log in the persistent data folder, started afresh on each run. LogStart and
    /// LogEnd pair up by Guid so each entry shows how long its operation took.
    /// </summary>
    public class FileLog
    {
        private readonly string path;
        private readonly Dictionary<Guid, DateTime> openEntries = new Dictionary<Guid, DateTime>();
        /// <summary>
        /// One lock covers both the open-entry table and the file appends, so lines written from
        /// different threads do not interleave.
        /// </summary>
        private readonly object fileLock = new object();

        public FileLog(string fileName)
        {
            path = Path.Combine(Application.persistentDataPath, fileName);
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                // Writing empty text clears the lines of the previous run.
                File.WriteAllText(path, string.Empty);
            }
            catch (Exception e)
            {
                Debug.LogWarning("FileLog cannot write " + path + ": " + e.Message);
            }
        }

        public Guid LogStart(string message)
        {
            Guid id = Guid.NewGuid();
            lock (fileLock)
            {
                openEntries[id] = DateTime.UtcNow;
            }
            // Only the first 8 hex digits of the Guid appear; the "N" format has no hyphens.
            Write("START " + id.ToString("N").Substring(0, 8) + " " + message);
            return id;
        }

        public void LogEnd(Guid id, string message)
        {
            string elapsed = string.Empty;
            lock (fileLock)
            {
                DateTime started;
                // An unknown or already ended id gets no elapsed time, but its END line is still
                // written.
                if (openEntries.TryGetValue(id, out started))
                {
                    // The cast drops the fraction: 12.9ms shows as 12ms.
                    elapsed = " [" + (int)(DateTime.UtcNow - started).TotalMilliseconds + "ms]";
                    openEntries.Remove(id);
                }
            }
            Write("END   " + id.ToString("N").Substring(0, 8) + " " + message + elapsed);
        }

        public void Log(string message)
        {
            Write(message);
        }

        private void Write(string line)
        {
            lock (fileLock)
            {
                try
                {
                    // A failed append is logged as a warning and never reaches the caller.
                    File.AppendAllText(path, DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + line + Environment.NewLine);
                }
                catch (Exception e)
                {
                    Debug.LogWarning("FileLog cannot write " + path + ": " + e.Message);
                }
            }
        }
    }
}
