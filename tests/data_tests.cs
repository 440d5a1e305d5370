/*
 * Checks the data helpers against files in a fresh temporary folder: a diff file turned into an
 * HTML page and walked hunk by hunk, XML save and load of public fields, colours and fonts kept as
 * text, value conversions to SQL, Base64, hex and tables, and the in-memory trees abstract_data,
 * multilist and array_tree. Each fact writes its input, reads it back through the class under test
 * and compares exact strings, so a change to any output format shows up here. The diff constant
 * serves both the patch page and the text_file checks, which count its lines from one.
 */
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace bravevex.tests
{
    /// <summary>
    /// A caller's settings, saved as XML through its public fields.
    /// </summary>
    public class sample_settings : serializable
    {
        /// <summary>
        /// The save writes these public fields as elements named after them, so a fresh object
        /// gives &lt;title&gt;none&lt;/title&gt;.
        /// </summary>
        public string title = "none";
        public int count;
    }

    public class data_tests
    {
        /// <summary>
        /// xUnit builds a new instance for every fact, so every fact gets its own temporary folder.
        /// </summary>
        string folder = tools.create_temporary_directory();

        /// <summary>
        /// Two file blocks with three hunks between them, two in the first file and one in the
        /// second; the sixth line of this text is " Hello,", which the text_file check relies on.
        /// </summary>
        const string diff =
            "Index: greeting.txt\n" +
            "===================================================================\n" +
            "--- greeting.txt\t(revision 1)\n" +
            "+++ greeting.txt\t(working copy)\n" +
            "@@ -1,3 +1,3 @@\n" +
            " Hello,\n" +
            "-world\n" +
            "+reader\n" +
            " and goodbye.\n" +
            "@@ -8,2 +8,3 @@\n" +
            " One more line.\n" +
            "+An added line.\n" +
            " The end.\n" +
            "Index: notes/list.txt\n" +
            "===================================================================\n" +
            "--- notes/list.txt\t(revision 1)\n" +
            "+++ notes/list.txt\t(working copy)\n" +
            "@@ -2,3 +2,2 @@\n" +
            " first\n" +
            "-second\n" +
            " third\n";

        [Fact]
        public void patch_renders_files_and_hunks_and_iterates_them()
        {
            string path = Path.Combine(folder, "change.diff");
            File.WriteAllText(path, diff);
            patch page = new patch();
            page.path = path;

            // Item names come from the Index: lines, in file order.
            Assert.Equal(new string[] { "greeting.txt", "notes/list.txt" }, page.items_names.ToArray());
            Assert.StartsWith("<html><body>", page.html);
            // Five anchors: one per file and one per hunk, 2 + 3.
            Assert.Equal(5, page.html.Split(new string[] { "<a name=" }, StringSplitOptions.None).Length - 1);
            Assert.Contains("<a name=\"notes/list.txt\" id=\"notes/list.txt\">Index: notes/list.txt</a>", page.html);
            // A hunk's anchor is its header between the @@ marks with spaces turned into
            // underscores, so "-8,2 +8,3 " gives "-8,2_+8,3_".
            Assert.Contains("<a name=\"-8,2_+8,3_\" id=\"-8,2_+8,3_\">@@ -8,2 +8,3 @@</a>", page.html);
            // Added lines get the green background and removed lines the red one.
            Assert.Contains("<span style=\"background-color: #99FF99\">+reader</span>", page.html);
            Assert.Contains("<span style=\"background-color: #FF9595\">-second</span>", page.html);

            // The iterator starts on the first hunk, and first and last come from the + side of
            // its header: "+1,3" gives 1 to 3, and "+8,3" gives 8 to 8+3-1 = 10.
            patch.iterator hunks = new patch.iterator(page);
            string walked = hunks.item_name + " " + hunks.first + "-" + hunks.last;
            while (hunks.next())
                walked += ", " + hunks.item_name + " " + hunks.first + "-" + hunks.last;
            Assert.Equal("greeting.txt 1-3, greeting.txt 8-10, notes/list.txt 2-3", walked);
            // Once past the last hunk, next keeps returning false.
            Assert.False(hunks.next());

            // Markup in the diff is shown as text, and a hunk header may leave out a length of 1.
            File.WriteAllText(path, "Index: a&b.txt\n=====\n--- a&b.txt\n+++ a&b.txt\n@@ -20 +20,2 @@\n-<b>old</b>\n+<b>new</b>\n+two\n@@ -30 +31 @@\n-x\n+y\nIndex: z");
            page = new patch();
            page.path = path;
            // The file name is HTML-escaped in the anchor's name and id as well as in its text.
            Assert.Contains("<a name=\"a&amp;b.txt\" id=\"a&amp;b.txt\">Index: a&amp;b.txt</a>", page.html);
            Assert.Contains("#FF9595\">-&lt;b&gt;old&lt;/b&gt;</span>", page.html);
            hunks = new patch.iterator(page);
            walked = hunks.first + "-" + hunks.last;
            hunks.next();
            Assert.Equal("20-21, 31-31", walked + ", " + hunks.first + "-" + hunks.last);

            // A diff without "Index:" blocks, empty or not, gives a page with no files.
            foreach (string text_only in new string[] { "", "--- a\n+++ a\n@@ -1 +1 @@\n-a\n+b\n" })
            {
                File.WriteAllText(path, text_only);
                page = new patch();
                page.path = path;
                Assert.Equal(0, page.count);
                // Even a page with no files keeps the html, body, pre and font wrapper.
                Assert.Equal("<html><body><pre><font size=\"1\"></font></pre></body></html>", page.html);
            }

            File.WriteAllText(path, diff);
            text_file text = new text_file(path);
            // Lines are counted from one, both ends are included, and in the string form each line
            // ends in CRLF.
            Assert.Equal(" Hello,\r\n-world\r\n", text.get_range(6, 7));
            Assert.Equal(new string[] { "-world", "+reader" }, text.get_range_array(7, 8));
        }

        [Fact]
        public void serializable_saves_loads_and_reads_strings()
        {
            sample_settings saved = new sample_settings();
            saved.path = Path.Combine(folder, "sample.xml");
            saved.title = "kept";
            saved.count = 3;
            saved.Save();

            sample_settings reader = new sample_settings();
            reader.path = saved.path;
            // Load returns a new object read from the file, not the caller, and that copy carries
            // the same path.
            sample_settings loaded = (sample_settings)reader.Load();
            Assert.NotSame(reader, loaded);
            Assert.Equal("kept", loaded.title);
            Assert.Equal(3, loaded.count);
            Assert.Equal(saved.path, loaded.path);

            // A missing file is saved, and the object itself comes back.
            sample_settings missing = new sample_settings();
            missing.path = Path.Combine(folder, "missing.xml");
            Assert.Same(missing, missing.Load());
            Assert.Contains("<title>none</title>", File.ReadAllText(missing.path));

            // ToString gives the XML text, which read_string and read_bytes parse into new
            // objects.
            string xml = saved.ToString();
            Assert.Equal("kept", ((sample_settings)new sample_settings().read_string(xml)).title);
            Assert.Equal(3, ((sample_settings)new sample_settings().read_bytes(Encoding.UTF8.GetBytes(xml))).count);
            // Truncated XML gives null rather than an exception.
            Assert.Null(new sample_settings().read_string("<sample_settings><title>"));

            settings application = new settings();
            // The default settings file is in the user's application data folder and is named
            // after the running program's file plus ".xml".
            Assert.Equal(Application.UserAppDataPath, Path.GetDirectoryName(application.path));
            Assert.Equal(Path.GetFileName(tools.process_path) + ".xml", Path.GetFileName(application.path));
        }

        [Fact]
        public void colours_and_fonts_as_text()
        {
            XML_color named = Color.Red;
            // A known colour is stored by its name; any other colour is stored by its alpha, red,
            // green and blue values, as "ARGBColor:128:255:0:0" below.
            Assert.Equal("NamedColor:Red", named.values);
            Assert.Equal(Color.Red, (Color)named);
            XML_color argb = Color.FromArgb(128, 255, 0, 0);
            Assert.Equal("ARGBColor:128:255:0:0", argb.values);
            // This compares ARGB values only, so the name and known-colour state after the round
            // trip are not checked.
            Assert.Equal(Color.FromArgb(128, 255, 0, 0).ToArgb(), ((Color)argb).ToArgb());

            // XML_font converts to Font implicitly, and family, size, style and unit all survive.
            Font font = new XML_font(new Font(FontFamily.GenericSansSerif, 12, FontStyle.Bold, GraphicsUnit.Point));
            Assert.Equal(FontFamily.GenericSansSerif.Name, font.FontFamily.Name);
            Assert.Equal(12, font.Size);
            Assert.Equal(FontStyle.Bold, font.Style);
            Assert.Equal(GraphicsUnit.Point, font.Unit);

            serializable_color colour = Color.Blue;
            Assert.Equal(Color.Blue, (Color)colour);
            // binary_string both reads and sets the colour, so copying it from a green value makes
            // this one green.
            colour.binary_string = ((serializable_color)Color.Green).binary_string;
            Assert.Equal(Color.Green, (Color)colour);
        }

        [Fact]
        public void convert_turns_values_into_text_and_back()
        {
            Pair<string, int> pair = new Pair<string, int>("a", 1);
            // A Base64 round trip of a Pair gives back an equal pair.
            Assert.Equal(pair, convert.FromBase64String(convert.ToBase64String(pair)));
            // Text literals are quoted with their apostrophes doubled, DBNull becomes the bare
            // keyword NULL, and true becomes '1'.
            Assert.Equal("'O''Brien'", convert.ToSQLValueString("O'Brien"));
            Assert.Equal("NULL", convert.ToSQLValueString(DBNull.Value));
            Assert.Equal("'1'", convert.ToSQLValueString(true));
            // The MT_ prefix is dropped, underscores become spaces and the rest is lowercased.
            Assert.Equal("data flow", convert.EnumStringToMessage("MT_DATA_FLOW"));

            SortedList list = new SortedList();
            list["b"] = 2;
            list["a"] = 1;
            // SortedList keeps its keys in order, so "a" comes first although it was added second;
            // values become text ("1"), and Rows.Find works because Name is the table's primary
            // key.
            DataTable table = convert.ToDataTable(list);
            Assert.Equal(new object[] { "a", "1" }, table.Rows[0].ItemArray);
            Assert.Equal("b", table.Rows.Find("b")["Name"]);

            byte[] bytes = { 0x78, 0x68, 0x69, 0xFF };
            // Offset and count pick the bytes: offset 1 and count 2 take the second and third of
            // the four. Hex output uses two uppercase digits per byte.
            Assert.Equal("hi", convert.ToString(bytes, 1, 2));
            Assert.Equal("69FF", convert.ToHexString(bytes, 2, 2));
        }

        static abstract_data tree()
        {
            abstract_data root = new abstract_data();
            root.name = "root";
            root.parameter = "v";
            root.add("a", 1);
            root.add("b", 2);
            abstract_data nested = new abstract_data();
            nested.name = "a";
            // A value of a single space counts as no value, so to_line prints this node as "a("
            // with no value part.
            nested.parameter = " ";
            nested.add("deep_leaf", 3);
            root.add(nested);
            return root;
        }

        [Fact]
        public void abstract_data_finds_prints_and_removes_children()
        {
            abstract_data root = tree();
            Assert.Equal(3, root.count);
            Assert.Equal("b", root[1].name);
            // Lookup by name returns the first child with that name, the leaf holding 1, not the
            // nested node.
            Assert.Equal(1, root["a"].int_value);
            // find_first_like matches part of a name and also searches below the direct children.
            Assert.Equal("deep_leaf", root.find_first_like("leaf").name);
            Assert.Null(root.find_first_like("none"));
            Assert.Equal(" root: v(  a: 1, b: 2, a(  deep_leaf: 3 ) )", root.to_line());
            // A node with no value, such as a plain container, has no value part.
            abstract_data container = new abstract_data();
            container.name = "box";
            container.add(tree());
            Assert.Equal(" box(  root: v(  a: 1, b: 2, a(  deep_leaf: 3 ) ) )", container.to_line());
            Assert.StartsWith("\r\n name: root\r\n value: v type: String\r\n    name: a\r\n    value: 1 type: Int32", root.ToString());

            // remove takes every child with that name, both "a" nodes, so only b is left.
            root.remove("a");
            Assert.Equal(1, root.count);
            Assert.Equal("b", root[0].name);

            // Names come by position; a source without children flags the structure.
            abstract_data renamed = tree();
            abstract_data source = new abstract_data();
            source.name = "other";
            source.add("x", 0);
            source.add("y", 0);
            // renamed[2], the nested node, has no counterpart among the source's two children; it
            // ends up named y and flagged, while the root's own status stays no_errors.
            renamed.read_names(source);
            Assert.Equal("other", renamed.name);
            Assert.Equal(new string[] { "x", "y", "y" }, new string[] { renamed[0].name, renamed[1].name, renamed[2].name });
            Assert.Equal(abstract_data.flags.structure_warning, renamed[2].status);
            Assert.Equal(abstract_data.flags.no_errors, renamed.status);

            multilist list = new multilist();
            object value = new object();
            // A key may be added more than once; get_by_key gives all of its values, or null for
            // an unknown key.
            list.Add("k", value);
            list.Add("j", 2);
            list.Add("k", value);
            Assert.Equal(2, list.get_by_key("k").Count);
            Assert.Null(list.get_by_key("none"));
            // remove_by_value returns the key of each entry it removed, so only "j" remains.
            Assert.Equal(new object[] { "k", "k" }, list.remove_by_value(value).ToArray());
            Assert.Equal(1, list.Count);
        }

        [Fact]
        public void array_tree_gives_ids_and_full_names()
        {
            array_tree tree = new array_tree();
            // Add returns the new item's index, and a parent of -1 makes a root.
            Assert.Equal(0, tree.Add(-1, "root"));
            Assert.Equal(1, tree.Add(0, "child"));
            Assert.Equal(2, tree.Add(1, "leaf"));
            // There is no item 9, so the orphan's full name is only its own name.
            Assert.Equal(3, tree.Add(9, "orphan"));
            // The private items list and each element's full_name are read by reflection; a full
            // name joins the names of the ancestors with "/".
            ArrayList items = (ArrayList)typeof(array_tree).GetField("items", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(tree);
            Func<int, object> full_name = i => items[i].GetType().GetField("full_name").GetValue(items[i]);
            Assert.Equal("root/child/leaf", full_name(2));
            Assert.Equal("orphan", full_name(3));
        }
    }
}
