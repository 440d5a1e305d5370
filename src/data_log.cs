/*
 * Appends UTF-8 text to a series of size-limited log files named by their opening time, starting a
 * new file whenever the current one reaches max_file_size. Closing a full file also starts a
 * background pass that deletes the oldest files of the series when their total exceeds
 * max_all_files_size. write drives everything: it prepares the file, then writes and flushes.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;

namespace bravevex
{
	public class data_log
	{
		string name;
		string folder;
		string extension;
		
		int max_file_size;
		int max_all_files_size;
		
		FileStream file_stream;
		public data_log(string str_new_name, string str_new_folder, int i_max_file_size, int i_max_all_files_size)
		{	
			name = str_new_name;
			folder = str_new_folder;
			// A trailing separator is added so the file name can be appended directly, for example
			// logs becomes logs/.
			if(!folder.EndsWith(@"\") && !folder.EndsWith("/"))
				folder +="/";
			
			max_file_size = i_max_file_size;
			max_all_files_size = i_max_all_files_size;
			
			extension = ".log";
		}
		
		~data_log()
		{
			// The class has no other close method, so the last file stays open until the object is
			// finalized.
			if(file_stream != null)
			{
				file_stream.Close();
			}
		}
		
		void prepare_file()
		{
			string file_id;
			string file_name;
			
			DateTime file_creation_time = DateTime.Now;
			
			this.check_file();
			
			if(file_stream == null)
			{
				// The stamp is yyyy_MM_dd_HH_mm_ss, giving names like app_<stamp>.log; two files
				// opened within the same second share a name, and FileMode.Append continues the
				// existing one.
				file_id = string.Format("_{0}_{1}_{2}_{3}_{4}_{5}",
				                        			file_creation_time.Year, file_creation_time.Month.ToString("00"), file_creation_time.Day.ToString("00"),
				                        			file_creation_time.Hour.ToString("00"), file_creation_time.Minute.ToString("00"), file_creation_time.Second.ToString("00"));
				
				file_name = folder + name + file_id + extension;
				
				// FileShare.Read lets other readers open the file while it is being written.
				file_stream = File.Open(file_name, FileMode.Append, FileAccess.Write, FileShare.Read);
			}
		} 
		
		void check_file()
		{
			// Checked before each write, so a file can pass the limit by up to one message;
			// setting the stream to null makes prepare_file open a new file.
			if(file_stream != null && file_stream.Length >= max_file_size)
			{
				file_stream.Flush();
				file_stream.Close();
				file_stream = null;
				
				tools.method_invoker method = new tools.method_invoker(this.check_files);
				// BeginInvoke runs check_files asynchronously, so pruning does not delay the write
				// that triggered it.
				method.BeginInvoke(null, null);
			}
			
		}
		
		void check_files()
		{
			
			long all_files_length;
			
			DirectoryInfo directory_info = new DirectoryInfo(folder);
			
			System.IO.FileInfo[] list_of_files = directory_info.GetFiles(name+"_*"+extension);
			SortedList sorted_by_date_files = new SortedList();
			
			all_files_length = 0;
			
			foreach(FileInfo anyFileInfo in list_of_files)
			{
				// Keys start with the last-write ticks, so equal-length tick strings sort oldest
				// first; the name keeps keys unique.
				sorted_by_date_files.Add(anyFileInfo.LastWriteTime.Ticks.ToString()+anyFileInfo.Name, anyFileInfo);
				all_files_length += anyFileInfo.Length;
			}
			
			if(all_files_length > max_all_files_size)
			{
				// Deletes the oldest files until the running total reaches half, keeping the file
				// that reaches it; for example three 30 MB files with a 60 MB limit: half is 45,
				// the first file goes, the second brings the total to 60 and stops the loop.
				long half_length = all_files_length / 2;
				all_files_length = 0;
				
				foreach(DictionaryEntry sorted_file_entry in sorted_by_date_files)
				{
					FileInfo sef = (FileInfo)sorted_file_entry.Value;
					all_files_length += sef.Length;
					
					if( all_files_length >= half_length )
						break;
					
					sef.Delete();
				}
			}
		}
		
		
		public void write(string str_new_message)
		{
			prepare_file();
			
			Encoding enc = new System.Text.UTF8Encoding( true );

			byte [] bytes = enc.GetBytes( str_new_message );

			file_stream.Write(bytes, 0, bytes.Length);
			file_stream.Flush();
		}
	}
}
