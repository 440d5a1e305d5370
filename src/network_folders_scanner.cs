/*
 * Collects the folders under a network share that cannot be listed, remembering which shares were
 * already scanned so that each one is walked only once per instance. Scan cuts the share root out
 * of a UNC path and starts the recursive scan, which records each failing folder with its error
 * message.
 */
using System;
using System.Collections;
using System.IO;

namespace bravevex
{
	public class network_folders_scanner
	{
		
		
		ArrayList shares;
		
		public network_folders_scanner()
		{
			shares = new ArrayList();
		}
		
		
		public SortedList Scan(string str_new_path)
		{
			int slash_count;
			int position;
			string network_share_path;
			SortedList return_value = null;
			
			slash_count = 0;
			position = 0;
			// Finds the third backslash after the first character; in \\server\share\dir it stops
			// before \dir, so the root is \\server\share, and the path must reach below the share
			// or the search fails.
			for(; slash_count < 3; slash_count++)
			{
				position = str_new_path.IndexOf('\\', position + 1);
			}
			
			if(position == -1)
			{
				throw new SystemException("Wrong path.");
			}
			
			network_share_path = str_new_path.Substring(0, position);
			
			// A share seen before returns null instead of a list, so callers must handle null.
			if(!shares.Contains(network_share_path))
			{
				return_value = new SortedList();
				this.scan(network_share_path, return_value);
				shares.Add(network_share_path);
			}
			
			return return_value;
		}
		
		void scan(string str_new_path, SortedList sl_paths)
		{
			try
			{
				foreach(string new_path in Directory.GetDirectories(str_new_path))
				{
					this.scan(new_path, sl_paths);
				}
				
				
			}
			catch(SystemException e)
			{
				// Only folders whose listing throws are recorded, keyed by path with the message
				// and any inner message; readable folders add nothing, and the parent's loop
				// carries on with the siblings.
				if(e.InnerException != null)
				{
					sl_paths[str_new_path] = e.Message + " \r\n" + e.InnerException.Message;
				}
				else
				{
					sl_paths[str_new_path] = e.Message;
				}
			}
		}
		
	}
}
