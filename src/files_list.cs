/*
 * Holds exclusive read-write FileStreams keyed by path. open acquires the whole set in order and
 * retries until a deadline, so on return either every path is held or all streams are released.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Collections;
namespace bravevex
{
    public class files_list
    {
        /// <summary>
        /// Values can be null after close(string).
        /// </summary>
        private SortedList files_streams;
        protected log log;
        // Конструкторы и деструкторы
        public files_list()
        {
            log = new log();
            files_streams = new SortedList();
            log.set_time_id(this.GetType().FullName);
            log.message("Created", log.message_types.MT_INFO);
        }
        // Методы
        public string open(int i_milliseconds, string[] str_paths)
        {
            string ret = null;
            DateTime timeout = DateTime.Now.AddMilliseconds(i_milliseconds);
            FileStream fs;
            int retry_interval, i;
            string path;
            retry_interval = i_milliseconds / 5;
            i = 0;
            while (true)
            {
                while (i < str_paths.Length)
                {
                    try
                    {
                        path = str_paths[i];
                        // FileShare.None makes the open fail while another handle holds the file.
                        fs = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                        files_streams[path] = fs;
                        i++;
                    }
                    catch (Exception e)
                    {
                        log.message(e);
                        break;
                    }
                }
                // The deadline is checked only after a failed pass, so one pass always runs.
                if ((i < str_paths.Length) && (DateTime.Now < timeout))
                {
                    Thread.Sleep(retry_interval);
                }
                else
                    break;
            }
            if (i < str_paths.Length)
            {
                ret = str_paths[i];
                close();
            }
            return ret;
        }
        public void close()
        {
            foreach (DictionaryEntry entry in files_streams)
            {
                if (entry.Value != null)
                    ((FileStream)entry.Value).Close();
            }
            files_streams.Clear();
        }
        public void close(string str_path)
        {
            if (files_streams[str_path] != null)
            {
                ((FileStream)files_streams[str_path]).Close();
                // Keeps the key with a null value, which close() later skips.
                files_streams[str_path] = null;
            }
        }
        public FileStream this[string str_new_index]
        {
            get
            {
                // Returns null for a missing key.
                return (FileStream)files_streams[str_new_index];
            }
            set
            {
                files_streams[str_new_index] = value;
            }
        }
    }
}
