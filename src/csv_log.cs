/*
 * Appends timestamped comma-separated lines to one file per day and deletes the oldest files with
 * the same base name. Each file is named base name + current date in file_name_template + ".csv".
 * check_files runs once in the constructor and then on a timer, every 24 hours by default.
 */
using System;
using System.IO;

namespace bravevex
{
    /// <summary>
    /// used to write to csv log files
    /// by default at most 31 files are kept
    /// </summary>
    public class csv_log
    {
        /// <summary>
        /// base name
        /// </summary>
        private string name;
        /// <summary>
        /// folder where logs are stored
        /// </summary>
        private string folder;

        /// <summary>
        /// date template to put into file name
        /// </summary>
        private string file_name_template;  

        /// <summary>
        /// How many name*.csv files check_files keeps: 31 unless files_maximum sets another value.
        /// </summary>
        private int files_number_maximum;

        private System.Timers.Timer timer;
        
        public csv_log(string str_new_name, string str_new_folder)
        {
            file_name_template = "_yyyy_MM_dd";
            
            System.Diagnostics.Process proc_ = System.Diagnostics.Process.GetCurrentProcess();            
            System.Diagnostics.ProcessModule process_module_ = proc_.MainModule;
            string proc_path = process_module_.FileName;            
            // Used as the folder when none is given: the folder of the running executable.
            string proc_folder = Path.GetDirectoryName(proc_path.Replace('\\', '/') );
           
            
            name = str_new_name;
            if(str_new_folder != null)
            {               
                folder = str_new_folder;
            }
            else
            {
                folder = proc_folder;
            }            
            files_number_maximum = 31;
           
            // The folder must already exist here, because listing a missing folder throws out of
            // the constructor.
            check_files();

            // 1000*60*60*24 = 86,400,000 ms, which is one day.
            timer = new System.Timers.Timer(1000*60*60*24);
            timer.Elapsed += new System.Timers.ElapsedEventHandler(timer_Elapsed);
            timer.Start();
        }

        private void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            check_files();
        }

        /// <summary>
        /// Each line is " dd/MM/yy HH:mm:ss fff", then ",value" for each argument, then a line
        /// break. Two values a and b give " &lt;timestamp&gt;,a,b". The / and : follow the current
        /// culture's separators. Any failure is swallowed and that line is lost.
        /// </summary>
        public void write(params string[] str_new_values)
        {   
            string message;
            string path;
            DateTime time = DateTime.Now;
            try
            {
                message = time.ToString(" dd/MM/yy HH:mm:ss fff");
                foreach (string str_ in str_new_values)
                {
                    message += "," + str_;
                }
                message += "\r\n";

                path = folder + '/' + name + time.ToString(file_name_template) + ".csv";

                write(path, message);
            }
            catch
            {
            }
        }
        
        private void write(string str_new_file_path, string str_new_message)
        {
            // Appends in UTF-16 and disposes the writer after every line, so the file is not held
            // open between writes.
            using (StreamWriter my_stream_writer = new StreamWriter(str_new_file_path, true, System.Text.Encoding.Unicode))
            {
                my_stream_writer.Write(str_new_message);
                my_stream_writer.Flush();
            }
        }
        
        /// <summary>
        /// Sorts the matching files by name and deletes the first ones beyond the limit. With the
        /// default date pattern, name order is date order, so 33 files with a limit of 31 lose the
        /// two oldest. The pattern also matches other logs whose base name starts with this one. A
        /// file that cannot be deleted is skipped.
        /// </summary>
        private void check_files()
        {         
            DirectoryInfo di = new DirectoryInfo(folder);
            FileInfo[] fi_list = di.GetFiles(this.name+"*.csv");
            if((fi_list != null) && (fi_list.Length > files_number_maximum))
            {
                System.Collections.SortedList sfi_list = new System.Collections.SortedList();
                foreach(FileInfo fi_ in fi_list)
                {
                    sfi_list.Add(fi_.Name, fi_);
                }
                for(int i = 0; i < (sfi_list.Count - files_number_maximum); i++)
                {
                    try
                    {
                        ((FileInfo)sfi_list.GetByIndex(i)).Delete();
                    }
                    catch
                    {
                    }
                }
            }                       
        }

        public int files_maximum
        {
            set
            {
                files_number_maximum = value;
            }
        }

        public string name_template
        {
            set
            {
                file_name_template = value;
            }
        }

        /// <summary>
        /// The time between checks, in milliseconds.
        /// </summary>
        public double check_files_interval
        {
            set
            {
                timer.Interval = value;
            }
        }
    }
}
