/*
 * Polls a folder on a thread-pool thread and raises OnFileChanged for each file ending in
 * Extension (case-insensitive) that is new to the current run or has a later write time. Setting
 * Run true signals any earlier worker to stop and starts a new one with its own stop event; Run
 * false signals the current one. Lock stops workers from scanning at the same time. Handlers are
 * called on the worker thread while the lock is held.
 */
namespace CONTEST.Utilities
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;

    public class FolderWatcher
    {
        private string folderPath;

        private bool _Run;

        public delegate void FileChangedDelegate(string name);

        public event FileChangedDelegate OnFileChanged;

        private object Lock = new object();

        private ManualResetEvent ev = new ManualResetEvent(false);

        /// <summary>
        /// Last write time seen per path. It is cleared when a worker starts, so the first pass
        /// reports every matching file once.
        /// </summary>
        private readonly Dictionary<string, DateTime> FileDates = new Dictionary<string, DateTime>();

        public TimeSpan Period = new TimeSpan(0, 0, 10);

        public string Extension;

        public bool Run
        {
            get
            {
                return _Run;
            }

            set
            {
                _Run = value;

                if (value)
                {
                    ev.Set();
                    ev = new ManualResetEvent(false);
                    ThreadPool.QueueUserWorkItem(Execute, ev);
                }
                else
                {
                    ev.Set();
                }
            }
        }

        public string FolderPath
        {
            get
            {
                return folderPath;
            }

            set
            {
                folderPath = value;
            }
        }

        private void Execute(object state)
        {
            var stop = (ManualResetEvent)state;
            lock (Lock)
            {
                FileDates.Clear();
            }

            // Each pass checks the stop event, scans, then waits up to 30 seconds, returning early
            // when stopped.
            while (!stop.WaitOne(1, false))
            {
                lock (Lock)
                {
                    CheckOnce(stop);
                }

                stop.WaitOne(30000, false);
            }
        }

        private void CheckOnce(ManualResetEvent stop)
        {
            // With no subscriber nothing is recorded, so files are reported once something
            // subscribes.
            if (this.OnFileChanged == null)
            {
                return;
            }

            try
            {
                var files = Directory.GetFiles(folderPath);

                foreach (var file in files)
                {
                    if (stop.WaitOne(1, false))
                    {
                        return;
                    }

                    if (file.ToLower().EndsWith(Extension.ToLower()))
                    {
                        try
                        {
                            var time = Directory.GetLastWriteTime(file);
                            if (FileDates.ContainsKey(file))
                            {
                                if (FileDates[file] < time)
                                {
                                    // The time is stored before the handler runs, and handler
                                    // exceptions are swallowed below, so a failing handler's file
                                    // is not retried until it is written again. A failed folder
                                    // listing skips the whole pass.
                                    FileDates[file] = time;
                                    this.OnFileChanged(file);
                                }
                            }
                            else
                            {
                                FileDates.Add(file, time);
                                this.OnFileChanged(file);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
