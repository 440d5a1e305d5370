/*
 * Reads a diff file through text_file and builds nested text_html_item objects from it: one item
 * per file section, each holding one part per hunk, each rendering its own lines as HTML. A
 * section starts at a line beginning "Index:" whose next line begins "=====", and a hunk starts at
 * a line beginning "@@". Setting path does all the parsing at once. All objects share the nodes of
 * the file's linked list, and each keeps the first and last node of its range. The iterator walks
 * every hunk of every section in order and exposes its new-file line range and a slot for caller
 * data.
 */
using System.Collections.Generic;  

namespace bravevex
{
    public class patch : text_html_item
    {
        private string file_path;
        private text_file file;
        private LinkedListNode<string> first;
        private LinkedListNode<string> last;

        public patch()
        {
            file = new text_file();
        }
        public string path
        {
            set
            {
                file_path = value;
                read();
            }
        }

        private void read()
        {
            // The patch is named after its file path.
            name = file_path;

            file.path = file_path;
            first = file.first;
            last = file.last;

            string temp;
            LinkedListNode<string> current_node;
            LinkedListNode<string>  block_prev = null;

            current_node = first;
            // An empty file has no first node.
            while (current_node != null)
                {
                    
                    // A header needs a following line, so last is checked before Next is read.
                    if (current_node.Value.StartsWith("Index:")
                        && current_node != last &&
                        current_node.Next.Value.StartsWith("====="))
                    {
                        if (block_prev != null)
                        {
                            // The previous section ends on the line before this header; lines
                            // before the first header belong to no section.
                            add(new item(block_prev, current_node.Previous));

                        }
                        block_prev = current_node;

                    }

                    // Stops on the last node rather than on null, since each range ends at a node.
                    if (current_node == last) break;
                    current_node = current_node.Next;
                
            }
            // Closes the last block; without a header there is no block.
            if (block_prev != null) add(new item(block_prev,current_node));

            // Lines are read without newline characters, so line breaks inside the pre block come
            // only from the "<br>" each item adds.
            temp = "<html><body><pre><font size=\"1\">";
            temp += items_html;
            temp += "</font></pre></body></html>";
            html = temp;

        } // read

        /// <summary>
        /// Holds a position as a section index and a hunk index, starting at the first hunk of the
        /// first section; reading its properties on a patch with no sections throws from the list
        /// indexer.
        /// </summary>
        public class iterator
        {
            private patch data;
            private int current_item_index;
            private int current_part_index;
            public iterator(patch patch_new)
            {
                current_item_index = 0;
                current_part_index = 0;
                data = patch_new;
            }
            /// <summary>
            /// Moves to the next hunk, or to the first hunk of the next section; at the end it
            /// returns false and leaves the position unchanged. Example: sections with 2 hunks and
            /// 1 hunk give positions (0,0), (0,1), (1,0) and then false.
            /// </summary>
            public bool next()
            {
                bool moved = false;
                int last_part_index = data[current_item_index].count - 1;
                if (current_part_index < last_part_index)
                {
                    current_part_index++;
                    moved = true;
                }
                else
                {
                    moved = next_item();
                }
                return moved;
            }
            private bool next_item()
            {
                bool moved = false;
                int last_item_index = data.count - 1;
                if (current_item_index < last_item_index)
                {
                    current_item_index++;
                    current_part_index = 0;
                    moved = true;
                }
                return moved;
            }
            public string item_name
            {
                get
                {
                    return data[current_item_index].name;
                }
            }
            public int first
            {
                get
                {
                    // The base indexer returns text_html_item, so the child is cast to item.part
                    // to reach its line range.
                    return ((item.part)data[current_item_index][current_part_index]).first_line;
                }
            }
            public int last
            {
                get
                {
                    return ((item.part)data[current_item_index][current_part_index]).last_line;
                }
            }
            /// <summary>
            /// Kept on the part itself, so the value stays with the hunk after the iterator moves
            /// on.
            /// </summary>
            public object additional_data
            {
                get
                {
                    return ((item.part)data[current_item_index][current_part_index]).additional_data;
                }
                set
                {
                    ((item.part)data[current_item_index][current_part_index]).additional_data = value;
                }
            }
        } // iterator

        /// <summary>
        /// One file section, from its Index: line to the line before the next section header or to
        /// the end of the file.
        /// </summary>
        public class item : text_html_item
        {
            string file_name;
            private LinkedListNode<string> first;
            private LinkedListNode<string> last;
            public item(LinkedListNode<string> ll_node_first, LinkedListNode<string> ll_node_last)
            {
                first = ll_node_first;
                last = ll_node_last;
                read();
            }
            private void read()
            {
                // The file name is the text after the first colon. Example: "Index: src/a b.cs"
                // gives the name "src/a b.cs" and the bookmark "src/a_b.cs".
                file_name = first.Value.Substring(first.Value.IndexOf(':') + 1).Trim();
                bookmark = file_name.Replace(' ', '_');
                name = file_name;
                

                int i;
                string temp;
                LinkedListNode<string> current_node;
                LinkedListNode<string> block_prev = null;

                temp = "";
                i = 0;
                current_node = first;
                while (true)
                {
                    // The section's first four lines are rendered here: the first as an anchor
                    // named by the bookmark, the second to fourth on a yellow background. Hunk
                    // lines are rendered by the parts.
                    if (i < 4)
                    {
                        if (i == 0) temp += "<a name=\"" + System.Net.WebUtility.HtmlEncode(bookmark) + "\" id=\"" + System.Net.WebUtility.HtmlEncode(bookmark) + "\">";
                        if (i == 1) temp += "<span style=\"background-color: #FFFF99\">";
                        temp += System.Net.WebUtility.HtmlEncode(current_node.Value);
                        if (i == 0) temp += "</a>";
                        temp += "<br>";
                        if (i == 3) temp += "</span>";
                    } // i

                    // Each "@@" line closes the previous hunk and opens the next one, in the same
                    // way sections are split in patch.read.
                    if (current_node.Value.StartsWith("@@"))
                    {
                        if (block_prev != null)
                        {
                            add(new part(block_prev, current_node.Previous));

                        }
                        block_prev = current_node;

                    }

                    if (current_node == last) break;
                    current_node = current_node.Next;
                    i++;
                }
                // The last hunk runs to the section's last line.
                if (block_prev != null) add(new part(block_prev, current_node));

                // The HTML of the parts follows the header lines.
                temp += items_html;
                html = temp;
            } //read
            /// <summary>
            /// One hunk, from its @@ line to the line before the next @@ line or the end of the
            /// section.
            /// </summary>
            public class part : text_html_item
            {   string data;
                int original_start;
                int original_length;
                int new_start;
                int new_length;
                private LinkedListNode<string> first;
                private LinkedListNode<string> last;
                /// <summary>
                /// Caller data set through additional_data; parsing does not use it.
                /// </summary>
                private object custom_data;
                public part(LinkedListNode<string> ll_node_first, LinkedListNode<string> ll_node_last)
                {
                    first = ll_node_first;
                    last = ll_node_last;
                    read();
                }

                /// <summary>
                /// Line range in the new file. Example: "+10,3" gives first_line 10 and last_line
                /// 12; a length of 0 makes last_line one less than first_line.
                /// </summary>
                public int first_line { get { return new_start; } }
                public int last_line { get { return new_start + new_length - 1; } }
 
                public object additional_data
                {
                    get
                    {
                        return custom_data;
                    }
                    set
                    {
                        custom_data = value;
                    }
                } // additional_data

                private void read()
                {
                          data = first.Value.Substring(first.Value.IndexOf("@@") + 2).Trim();
                          // Example: "-5,2 +10,3 @@ ctx" splits into "-5,2","+10,3",... A range
                          // without a length ("-5") covers one line, so ",1" is appended to each
                          // range and the first two numbers are its start and length.
                          string[] data_array = data.Split(' ');
                          string[] original_range = (data_array[0] + ",1").Split(',');
                          string[] new_range = (data_array[1] + ",1").Split(',');
                          // The leading minus is parsed as a sign, so negating it gives a positive
                          // start: "-5" gives -(-5) = 5.
                          original_start = -System.Convert.ToInt32(original_range[0]);
                          original_length = System.Convert.ToInt32(original_range[1]);
                          new_start = System.Convert.ToInt32(new_range[0]);
                          new_length =  System.Convert.ToInt32(new_range[1]);
                          // The text after the ranges is cut at the closing "@@". Example: "-5,2
                          // +10,3 @@ ctx" leaves "-5,2 +10,3 " as the name and "-5,2_+10,3_" as
                          // the bookmark.
                          data = data.Substring(0, data.IndexOf("@@"));

                          bookmark = data.Replace(' ', '_');
                          name = data;

                          string temp;
                          int i;
                          temp = "";
                          LinkedListNode<string> current_node = first;
                          // The @@ line is shown in red as the anchor; lines starting with + get a
                          // green background and lines starting with - a red one.
                          for (i = 0;; i++)
                          {
                              if (i == 0)
                              {
                                  temp += "<font color=\"#FF0000\">";
                                  temp += "<a name=\"" + bookmark + "\" id=\"" + bookmark + "\">";
                              }
                              if(current_node.Value.StartsWith("+") ) temp += "<span style=\"background-color: #99FF99\">";
                              if(current_node.Value.StartsWith("-") ) temp += "<span style=\"background-color: #FF9595\">";
                              
                              temp += System.Net.WebUtility.HtmlEncode(current_node.Value);

                              if (i == 0)
                              {
                                  temp += "</a>";
                                  temp += "</font>";
                              }
                              if(current_node.Value.StartsWith("+")) temp += "</span>";
                              if(current_node.Value.StartsWith("-")) temp += "</span>";
                              temp += "<br>";
                              if (current_node == last) break;
                              current_node = current_node.Next;
                          } // for i
                          html = temp;
                }
            } // part
        } // item
    } // patch
} // ns
