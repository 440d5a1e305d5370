/*
 * Exercises the logging classes with files in a fresh temporary folder for each fact: AppLog's
 * HTML text file and its rotation, AppLog and assembly_event_log entries in the Windows
 * Application event log, the daily csv_log, and the size-limited data_log. The logs are read back
 * as UTF-16 text and matched on fragments, which fixes the message layout and escaping. Several
 * facts depend on the clock: data_log waits over a second between files and polls for a deletion,
 * and the csv fact builds today's file name.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Xunit;

namespace bravevex.tests
{
    public class log_tests
    {
        string folder = tools.create_temporary_directory();

        string read(string str_name)
        {
            // The log files read through this helper are UTF-16 text.
            return File.ReadAllText(Path.Combine(folder, str_name), Encoding.Unicode);
        }

        [Fact]
        public void text_log_writes_thread_id_errors_and_inner_exceptions()
        {
            AppLog log = new AppLog("app", folder);
            // The log file is the given name plus ".htm", in the given folder.
            Assert.Equal(Path.Combine(folder, "app.htm"), log.FilePath);
            // set_time_id puts this id after "Object:" in every later message.
            log.set_time_id("worker");
            log.message("plain info", AppLog.message_types.MT_INFO);
            // Message text is HTML-escaped, so <, > and & become entities.
            log.message("a <b>tag</b> & more", AppLog.message_types.MT_INFO);
            // The diagnostic text follows the message after a <br/> and a line break, under the
            // error mark.
            log.message("broken", "diagnostic text", AppLog.message_modes.MM_TEXT_FILE | AppLog.message_modes.MM_SHOW_DIAGNOSTICS, AppLog.message_types.MT_ERROR);
            // verbatim is static and shared by every AppLog. At MT_WARNING an info message is
            // dropped, and finally restores MT_INFO so the setting does not leak into other facts.
            AppLog.verbatim = AppLog.message_types.MT_WARNING;
            try
            {
                log.message("dropped", AppLog.message_types.MT_INFO);
            }
            finally
            {
                AppLog.verbatim = AppLog.message_types.MT_INFO;
            }
            // For an exception, the outer message becomes the text and the inner exception's
            // message becomes the diagnostics.
            log.message(new InvalidOperationException("outer", new Exception("inner cause")));

            string text = read("app.htm");
            Assert.Contains("Thread: " + Thread.CurrentThread.ManagedThreadId + " Object: worker (", text);
            Assert.Contains("plain info", text);
            Assert.Contains("a &lt;b&gt;tag&lt;/b&gt; &amp; more", text);
            Assert.Contains("-- Error: -- broken <br/>\r\ndiagnostic text", text);
            Assert.DoesNotContain("dropped", text);
            Assert.Contains("-- Error: -- outer <br/>\r\ninner cause", text);
        }

        [Fact]
        public void text_log_rotates_into_copies_and_prunes_backups()
        {
            AppLog log = new AppLog("rot", folder);
            // maximum is small enough that the second message rotates the file, and copies_maximum
            // 1 caps the backups.
            log.maximum = 100;
            log.copies_maximum = 1;
            log.message("first", AppLog.message_types.MT_INFO);
            // A new log starts with its error flag set: the first rotation is backed up too.
            log.message("second", AppLog.message_types.MT_INFO);
            // Rotation moves the old text to copy_of_rot.htm and starts rot.htm afresh.
            Assert.Contains("first", read("copy_of_rot.htm"));
            Assert.DoesNotContain("first", read("rot.htm"));
            string[] backups = Directory.GetFiles(folder, "*_backup_rot.htm");
            Assert.Single(backups);
            Assert.Contains("first", File.ReadAllText(backups[0], Encoding.Unicode));

            log.message("third", AppLog.message_types.MT_INFO);
            // Each rotation replaces the copy with the file before it; no error has been logged
            // since the last backup, so no new backup is made.
            Assert.Contains("second", read("copy_of_rot.htm"));
            Assert.Single(Directory.GetFiles(folder, "*_backup_rot.htm"));

            log.message("failure", AppLog.message_types.MT_ERROR);
            // The error sets the flag again, so the rotation on the next message backs up the file
            // that holds "failure".
            log.message("fourth", AppLog.message_types.MT_INFO);
            // Past copies_maximum the oldest backups go; the newest one (the error) stays.
            backups = Directory.GetFiles(folder, "*_backup_rot.htm");
            Assert.DoesNotContain(backups, b => File.ReadAllText(b, Encoding.Unicode).Contains("first"));
            Assert.Contains(backups, b => File.ReadAllText(b, Encoding.Unicode).Contains("failure"));
        }

        [Fact]
        public void event_log_mode_and_assembly_event_log_write_entries()
        {
            string text = Guid.NewGuid().ToString("N");
            AppLog log = new AppLog("bravevex_tests");
            log.message("warned " + text, "", AppLog.message_modes.MM_EVENT_LOG, AppLog.message_types.MT_WARNING);
            assembly_event_log event_log = new assembly_event_log("bravevex_tests");
            // The event source is the given name with a trailing dot.
            Assert.Equal("bravevex_tests.", event_log.get_source_name());
            event_log.WriteEntry("direct " + text, EventLogEntryType.Error);

            // Entries are found by the unique text, so entries from earlier runs do not count;
            // writing needs rights to the Application log and to its event source.
            EventLogEntry[] entries = new EventLog("Application").Entries.Cast<EventLogEntry>().Where(e => e.Message.Contains(text)).ToArray();
            Assert.Equal(2, entries.Length);
            Assert.All(entries, e => Assert.Equal("bravevex_tests.", e.Source));
            Assert.Equal(EventLogEntryType.Warning, entries.Single(e => e.Message.Contains("warned")).EntryType);
            Assert.Equal(EventLogEntryType.Error, entries.Single(e => e.Message.Contains("direct")).EntryType);
        }

        [Fact]
        public void csv_log_writes_daily_rows_and_keeps_the_newest_files()
        {
            // 33 daily files already exist, named so that name order is date order.
            for (int i = 1; i <= 33; i++)
                File.WriteAllText(Path.Combine(folder, "rows_2020_01_" + i.ToString("00") + ".csv"), "");
            csv_log csv = new csv_log("rows", folder);
            // Creating the log prunes the oldest files: of the 33, the two oldest go and 31
            // remain.
            Assert.False(File.Exists(Path.Combine(folder, "rows_2020_01_01.csv")));
            Assert.False(File.Exists(Path.Combine(folder, "rows_2020_01_02.csv")));
            Assert.True(File.Exists(Path.Combine(folder, "rows_2020_01_03.csv")));

            csv.write("a", "b");
            string row = read("rows" + DateTime.Now.ToString("_yyyy_MM_dd") + ".csv");
            // A row is a space, the date and the time with milliseconds, then the values joined by
            // commas, then a CRLF.
            Assert.Matches(@"^ \d\d/\d\d/\d\d \d\d:\d\d:\d\d \d{3},a,b\r\n$", row);
        }

        [Fact]
        public void data_log_starts_new_files_and_deletes_the_older_half()
        {
            // A new file starts once the current one holds 10 bytes, and older files are deleted
            // once all files together pass 15.
            data_log data = new data_log("data", folder, 10, 15);
            data.write("0123456789");
            string first = Directory.GetFiles(folder, "data_*.log").Single();
            // The wait puts the next file in a later second than the first.
            Thread.Sleep(1100);
            // The first file already holds 10 characters, so this write goes to a new file.
            data.write(new string('x', 30));
            Assert.Equal(2, Directory.GetFiles(folder, "data_*.log").Length);
            Assert.Equal("0123456789", File.ReadAllText(first));
            Thread.Sleep(1100);
            // The files now pass 15 bytes: the older half, the first file, goes.
            data.write("y");
            // The deletion may happen in the background, so the check polls for up to five
            // seconds.
            for (int i = 0; i < 50 && File.Exists(first); i++)
                Thread.Sleep(100);
            Assert.False(File.Exists(first));
            // Two files remain: the 30-character one and the file started for "y".
            Assert.Equal(2, Directory.GetFiles(folder, "data_*.log").Length);
        }

        [Fact]
        public void data_log_finalizer_survives_a_closed_stream()
        {
            data_log data = new data_log("final", folder, 100, 1000);
            data.write("text");
            // At exit the stream may be finalized first.
            ((FileStream)typeof(data_log).GetField("file_stream", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(data)).Close();
            data = null;
            // Forcing a collection runs data_log's finalizer over the closed stream. An exception
            // escaping a finalizer ends the process, so the fact passes only if none escapes.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
    }
}
