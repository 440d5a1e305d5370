/*
 * Static conversion helpers that share no state: each turns a value into text or a table, or text
 * back into an object, for serialising, building SQL text, display and byte dumps.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Data;
using System.Collections;

namespace bravevex
{
	public class convert
	{
		//------Методы------
		public static string ToBase64String( object obj )
		{
			string return_value = null;
			
			BinaryFormatter bf = new BinaryFormatter();
			MemoryStream ms = new MemoryStream();

			bf.Serialize( ms, obj );
			// The whole stream is encoded, so FromBase64String must receive exactly this text to
			// rebuild the object graph with BinaryFormatter.
			return_value = System.Convert.ToBase64String( ms.ToArray() );
			ms.Close();
			
			
			return return_value;
		}
		public static object FromBase64String( string str_obj )
		{
			object return_value;
			
			byte[] b = System.Convert.FromBase64String( str_obj );
			
			var ms = new MemoryStream( b );
			var bf = new BinaryFormatter();
			return_value = bf.Deserialize( ms );
			
			ms.Close();
			
			return return_value;
		}
	
		//
		// Преобразует значение в строку для вставки в SQL-запрос.
		//
		public static string ToSQLValueString( object obj )
		{
			string return_value = null;

			// Single quotes are doubled inside the quotes, so it's becomes 'it''s'; the checks
			// below then replace this result for DBNull and bool.
			return_value = "'" + obj.ToString().Replace("'", "''") + "'";

			// DBNull becomes the bare keyword NULL, overriding the quoted text.
			if(System.Convert.IsDBNull(obj))
				return_value = "NULL";
			
			// Type names are compared, so only bool matches; true becomes '1' and false '0'.
			if( typeof(bool).ToString() == obj.GetType().ToString() )
				return_value = "'" + System.Convert.ToInt32(obj).ToString() + "'";
			
			return return_value;
		}
		
		//
		// Преобразует имя элемента перечисления в читаемое сообщение.
		//
		public static string EnumStringToMessage( string str_enum )
		{
			string return_value = "";
			
			// The name needs at least one underscore: everything before the first one is dropped,
			// so MT_DATA_FLOW becomes data flow; with no underscore the split has one part and
			// indexing the second throws.
			return_value = str_enum.Split( "_".ToCharArray(), 2)[1];
			return_value = return_value.Replace('_', ' ');
			return_value = return_value.ToLower();
			return return_value;
		}
		
		//
		// Преобразует SortedList в таблицу .NET .
		//
		public static DataTable ToDataTable( SortedList sl_new_data )
		{
			DataTable return_value = new DataTable("Values");
			
			DataColumn new_column = new System.Data.DataColumn();
			new_column.DataType = System.Type.GetType("System.String");
			new_column.ColumnName = "Name";
			new_column.ReadOnly = true;
			new_column.Unique = true; // Primary key; not null.
			return_value.Columns.Add(new_column);
			
			
			new_column = new System.Data.DataColumn();
			new_column.DataType = System.Type.GetType("System.String");
			new_column.ColumnName = "Value";
			new_column.AutoIncrement = false;
			new_column.ReadOnly = true;
			new_column.Unique = false;
			return_value.Columns.Add(new_column);
			
			// Создать первичный ключ.
			DataColumn [] PrimaryKeyColumns = new DataColumn[1];
			PrimaryKeyColumns[0] = return_value.Columns["Name"];
			// Name is the primary key, so two keys whose ToString texts match would make Rows.Add
			// throw; SortedList itself only keeps the key objects distinct.
			return_value.PrimaryKey = PrimaryKeyColumns;
			
			// Заполнить таблицу данными.
			for(int a = 0; a < sl_new_data.Count; a++)
			{
				DataRow NewRow;
				NewRow = return_value.NewRow();
				NewRow["Name"] = sl_new_data.GetKey(a).ToString();
				NewRow["Value"] = sl_new_data.GetByIndex(a).ToString();
				return_value.Rows.Add(NewRow);
			}
			
			return return_value;
		}
	
		
		public static string ToString(Byte[] bytes_new_obj, int i_new_start_index, int i_new_length )
		{
			string return_value = "";
			
			for(int i = i_new_start_index; i < i_new_start_index + i_new_length; i++)
			{
				// Each byte becomes the char with the same code, so 0x41 gives A and bytes above
				// 0x7F give Latin-1 characters; the range must lie inside the array.
				return_value += (char)bytes_new_obj[i];
			}
			
			return return_value;
		}

		public static string ToHexString(Byte[] bytes_new_obj, int i_new_start_index, int i_new_length )
		{
			string return_value = "";

			for(int i = i_new_start_index; i < i_new_start_index + i_new_length; i++)
			{
				// Two uppercase hex digits per byte with no separator, so bytes 0x0A and 0xFF give
				// 0AFF.
				return_value += bytes_new_obj[i].ToString("X2");
			}

			return return_value;
		}

		//------Методы------
	}
}
