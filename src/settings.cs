/*
 * Settings object whose XML file lives in the user application data folder and is named after the
 * executable with .xml appended; loading and saving come from serializable.
 */
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace bravevex
{
	public class settings : serializable
	{
		/// <summary>
		/// Private, so XmlSerializer leaves it out of the saved file.
		/// </summary>
		bool ignore_version;
		
		public settings()
		{
			init();
		}
		
		private void init()
		{
			string path;
			
			Process current_process = Process.GetCurrentProcess();
			ProcessModule main_module = current_process.MainModule;
			string exe_file_name;

			exe_file_name = main_module.FileName;
			exe_file_name = System.IO.Path.GetFileName(exe_file_name);
			

			//
			// Если путь нужно задать сдвинутым в на уровень вверх.
			//
			if(!ignore_version)
				path = Application.UserAppDataPath;
			else
				path = System.IO.Path.GetDirectoryName( Application.UserAppDataPath );

			// For example tool.exe gives tool.exe.xml inside the versioned folder, or in its
			// parent when ignore_version is true.
			this.path = System.IO.Path.Combine( path, exe_file_name + ".xml" );
		}
		
		public settings(bool bool_ignore_version)
		{
			ignore_version = bool_ignore_version;
			init();
		}
		
	}
}
