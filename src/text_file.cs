/*
 * Loads a text file into a linked list of lines and exposes its first and last nodes, its line
 * count, and ranges of lines chosen by 1-based, inclusive numbers. Setting path rereads the file
 * and clears the list that earlier nodes belonged to.
 */
using System.IO;
using System.Linq;
using System.Collections.Generic; 

namespace bravevex
{
    public class text_file
    {
        private string file_path;
        LinkedList<string> lines;
        public text_file()
        {
            init();
        }
        public text_file(string str_new_path)
        {
            file_path = str_new_path;
            init();
            read();
        }
        private void init()
        {
            lines = new LinkedList<string>();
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
            lines.Clear();

            using (StreamReader streamReader = new StreamReader(file_path))
            {
                // A negative Peek marks the end of the stream, so a final line without a newline
                // is still read and an empty file yields no lines.
                while (streamReader.Peek() >= 0)
                {
                    lines.AddLast(streamReader.ReadLine());
                }
            }
        }
        public LinkedListNode<string> first
        {
            get
            {
                return lines.First;
            }
        }
        public LinkedListNode<string> last
        {
            get
            {
                return lines.Last;
            }
        }
        public int lines_number
        {
            get
            {
                return lines.Count;
            }
        }
        public string get_range(int i_first, int i_last)
        {
            string temp;
            int i;

            string[] array = lines.ToArray();
            temp = "";
            for (i = i_first - 1; i < i_last; i++)
            {
                temp += array[i] + "\r\n";
            }
            return temp;
        }
        public string[] get_range_array(int i_first, int i_last)
        {
            return   lines.ToList().GetRange(i_first-1, i_last - i_first+ 1).ToArray();
        }
    }
}
