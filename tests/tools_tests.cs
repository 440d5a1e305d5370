/*
 * Checks the static tools helpers against real files and objects in a temporary folder. The
 * helpers cover subscriber reporting with and without waiting, object creation in a new
 * application domain, unique folders and file paths, and byte-wise file comparison. Further checks
 * cover loading a bitmap without keeping its file, rounded regions, XML serialization and network
 * share scanning.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Threading;
using Xunit;

namespace bravevex.tests
{
    public class tools_tests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test gets its own temporary
        /// folder.
        /// </summary>
        string folder = tools.create_temporary_directory();

        [Fact]
        public void report_reaches_every_subscriber_though_one_throws()
        {
            int calls = 0;
            tools.method_invoker subscribers = () => Interlocked.Increment(ref calls);
            subscribers += () => { throw new InvalidOperationException(); };
            subscribers += () => Interlocked.Increment(ref calls);
            // With true, every subscriber has run by the time report returns, and the throwing one
            // does not stop the third. With false the calls finish later, so the count is polled.
            tools.report(subscribers, true);
            Assert.Equal(2, calls);
            tools.report(subscribers, false);
            for (int i = 0; i < 100 && calls < 4; i++)
                Thread.Sleep(50);
            Assert.Equal(4, calls);
        }

        [Fact]
        public void create_in_domain_makes_an_object_from_an_assembly_folder()
        {
            string assembly_folder = Path.GetDirectoryName(typeof(abstract_data).Assembly.Location);
            // Loads assembly bravevex from the test's own folder into a domain named
            // bravevex_domain and creates abstract_data there by its full type name.
            object created = tools.create_in_domain("bravevex_domain", "bravevex", assembly_folder, "bravevex.abstract_data");
            Assert.IsType<abstract_data>(created);
            Assert.Equal(Path.GetDirectoryName(tools.process_path), tools.process_folder);
            Assert.True(File.Exists(tools.process_path));
        }

        [Fact]
        public void new_folders_and_file_paths_and_file_comparison()
        {
            Assert.True(Directory.Exists(folder));
            Assert.NotEqual(folder, tools.create_temporary_directory());
            string unique = tools.create_unique_folder(folder);
            Assert.True(Directory.Exists(unique));
            Assert.Equal(folder, Path.GetDirectoryName(unique));
            Assert.True(Directory.Exists(tools.create_unique_tmp_folder()));
            string guid;
            // The out value is the GUID part, giving folder/pre_<guid>.txt, and no file is
            // created.
            string file = tools.get_unique_file_path(folder, "pre_", ".txt", out guid);
            Assert.Equal(Path.Combine(folder, "pre_" + guid + ".txt"), file);
            Assert.False(File.Exists(file));
            Assert.NotEqual(file, tools.get_unique_file_path(folder, "pre_", ".txt"));

            string first = Path.Combine(folder, "1"), same = Path.Combine(folder, "2"), other = Path.Combine(folder, "3");
            File.WriteAllText(first, "abc");
            File.WriteAllText(same, "abc");
            File.WriteAllText(other, "abd");
            Assert.True(tools.compare_files(first, same));
            Assert.False(tools.compare_files(first, other));
            // Same leading bytes but a longer file must also differ, so length matters, not just
            // the shared bytes.
            File.WriteAllText(other, "abcd");
            Assert.False(tools.compare_files(first, other));
        }

        [Fact]
        public void bitmap_region_and_serialize()
        {
            string path = Path.Combine(folder, "dot.png");
            using (Bitmap source = new Bitmap(4, 3))
            {
                source.SetPixel(1, 1, Color.Red);
                source.Save(path);
            }
            Bitmap copy = tools.get_bitmap(path);
            // The file is free: it opens with no sharing and can be deleted.
            new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
            File.Delete(path);
            Assert.Equal(4, copy.Width);
            Assert.Equal(Color.Red.ToArgb(), copy.GetPixel(1, 1).ToArgb());

            // For a 100 by 60 region with 20 for the corners, the points (1,1) and (98,58) fall
            // outside, while the centre and the top edge midpoint fall inside; 0 gives a plain
            // rectangle.
            Region rounded = tools.create_region(100, 60, 20);
            Assert.False(rounded.IsVisible(1, 1));
            Assert.False(rounded.IsVisible(98, 58));
            Assert.True(rounded.IsVisible(50, 30));
            Assert.True(rounded.IsVisible(50, 1));
            Assert.True(tools.create_region(100, 60, 0).IsVisible(1, 1));

            user_info user = new user_info();
            user.name = "ann";
            // The expected string has no XML declaration and no namespace attributes, and the
            // unset e_mail field does not appear.
            Assert.Equal("<user_info name=\"ann\" />", tools.serialize(user));
            Assert.Null(tools.serialize<user_info>(null));
        }

        [Fact]
        public void network_folders_scanner_scans_each_share_once()
        {
            network_folders_scanner scanner = new network_folders_scanner();
            string missing = @"\\no_such_host_" + Guid.NewGuid().ToString("N") + @"\share";
            // An unreachable host gives one error, keyed by the \\host\share part of the path and
            // holding a message.
            SortedList errors = scanner.Scan(missing + @"\dir");
            Assert.Single(errors);
            Assert.Equal(missing, errors.GetKey(0));
            Assert.NotEmpty((string)errors.GetByIndex(0));

            // Under MONO_IOMAP=all, \\tmp\<folder> is the local folder /tmp/<folder>.
            Directory.CreateDirectory(Path.Combine(folder, "a", "b"));
            // A folder such as /tmp/x becomes \\tmp\x.
            string share = @"\\" + folder.TrimStart('/').Replace('/', '\\');
            Assert.Empty(scanner.Scan(share + @"\a\b"));
            // Scanning under a share that was already scanned returns null instead of a list.
            Assert.Null(scanner.Scan(share + @"\a"));
        }
    }
}
