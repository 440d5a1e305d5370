/*
 * Maps one database table row onto column objects kept in two sorted lists, one keyed by column
 * name and one by integer id, and builds SQL for select, insert, update and delete from them.
 * Derived classes register their columns in set_columns through add_column, and they may supply a
 * WHERE clause through create_filter and typed row objects through create_row. select fills the
 * column values from the first result row and can also build a list of row objects or keep the raw
 * DataTable. The other methods render that list or table as DataTables, CSV, padded text or RTF,
 * sort it, or work with a time-stamp column.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Globalization;

namespace bravevex
{
	/// <summary>  класс описывает строку таблицы базы данных </summary> 

	public class database_row
	{

		#region fields

		/// <summary>  имя таблицы со строками  </summary> 
		private string table_name;
	
		/// <summary>  массив строк таблицы  </summary> 
		private ArrayList rows_array = null;

		/// <summary>  выбранные из базы данных для удобства данной библиотеки  </summary> 
		private DataTable data_table;

		/// <summary>  база данных содержащая таблицу  </summary> 
		private database_provider database;

		/// <summary>  флаг - если в полях класса есть данные согласно полям таблицы - устанавливается в true - используется в функции update_or_insert() </summary> 
		private bool filled;

		/// <summary>  условие из какого подмножетсва строк брать данные - например,  where start_time > getdate()   </summary> 
		private string filter = "";

		/// <summary> sql запрос для выборки из базы данных - например Select * from table </summary> 
		private string select_statement = "";

		/// <summary>  условие упорядочивания данных базы которые считываются при выпонении select, например order by start_time  </summary> 
		private string order_by_statement = "";
		
		/// <summary> инструкция о возврате в запросе топ N записей </summary>
		private string top_statement = "";

        /// <summary> Перечень колонок таблицы нужный для запроса </summary>
        private string columns_statement = "*";

        /// <summary>
        /// Name of the first column in the table built by get_rows_table_transposed(ids, names,
        /// header).
        /// </summary>
        private static readonly string parameter_name_column = "Parameter";
        /// <summary>
        /// Name of the optional 1-based row-number column in get_rows_table.
        /// </summary>
        private static readonly string number_column = "N";

		/// <summary>  список полей таблицы - id записей типа database_column  </summary> 
		private SortedList columns = new SortedList();

		/// <summary>  список полей таблицы - внутренние id записей типа database_column  </summary> 
		private SortedList columns_index = new SortedList();

		/// <summary>  внутренний id поля таблицы - для определения значения identity, соответствущего последней добавленной в базу данных записи  </summary> 
		private int identity_column = -1;

		/// <summary>  внутренний id поля таблицы - для получения последних записей в базе данных обабывающим классом </summary> 
		private int time_stamp_column_id = -1;

		/// <summary>  внутренний id поля таблицы - для получения последних записей в базе данных обабывающим классом </summary> 
		private int order_by_column_id = -1;

		/// <summary>  количество строк, считываемых из базы данных </summary> 
		private int top_rows_number = -1;

		/// <summary>  максимальное количество строчек, с которым может иметь дело экземпляр класса  </summary> 
		private int max_rows_number = -1;

		/// <summary> формат для парсига/вывода времени в строку </summary>
        private string time_stamp_format = "yyyy/MM/dd HH:mm:ss";

	    #endregion

		#region инициализация/освобождение памяти

		/// <summary>  создание объекта - класса строки таблицы БД </summary> 
		public database_row( string str_new_table_name )
		{ 
			table_name = str_new_table_name;
			// Only this constructor calls set_columns; objects built with the other two need init
			// before their columns exist.
			set_columns();
		}

		/// <summary>  создание объекта - класса строки таблицы БД с заданием провайдера БД</summary> 
		public database_row( database_provider database_provider_new_obj,
			string str_new_table_name )
		{
			table_name = str_new_table_name;
			database = database_provider_new_obj;
		}

		/// <summary>  создание объекта - класса строки таблицы БД с заданием провайдера БД и фильтра</summary> 
		public database_row( database_provider database_provider_new_obj,
			string str_new_table_name,
			string str_new_filter )
		{
			table_name = str_new_table_name;
			filter = str_new_filter;
			database = database_provider_new_obj;
		}

		#endregion

        #region Простые свойства
        
		/// <summary>  установка заданного при создании объекта адрес провайдера БД </summary>
		public database_provider db
		{
			get 
			{ 
				return database;
			}
			set 
			{ 
				database = value;
			}

		}

        #endregion

        #region операции с базой данных
		
		/// <summary>  удаляем запись в таблице по заполненным полям класса </summary> 
		public void delete()
		{
			// The filter text is appended as it is, so it must carry its own WHERE keyword, as the
			// filter built by get_latest does.
			string d = "DELETE " + table_name;
			string s = "";
			s = filter;
			if(s.Length == 0)
			{
				s = create_filter();
			}
			// Nothing is deleted when both the stored filter and create_filter are empty, so this
			// method never clears the table without a condition.
			if(s.Length != 0)
			{
				d += " " + s;
				database.execute( d );
				database.notify(this);
			}
		}

		/// <summary>  удаляем все записи таблицы из базы данных  </summary> 
		public void delete_all()
		{
			// Runs without any filter and, unlike delete, does not call notify.
			string d = "DELETE " + table_name;
			database.execute( d );
		}

		/// <summary>  принудительное обновление строки согласно данных в полях класса по условию в filter или в ф-ции create_filter </summary>
		public void update()
		{
			int i, n;
			object obj = null;

			string str = "UPDATE " + table_name + " SET ";
			string filter_str = "";

			database_column dc = null;
			n = 0;

			// Columns are visited in column-name order, the order of the sorted list, and the
			// identity column is never assigned.
			for( i = 0 ; i < columns.Count ; ++ i ) 
			{
				dc = (database_column)columns.GetByIndex(i);
				if(dc.id != identity_column)
				{
					// A column without data falls back to its default, and a column where both are
					// null is left out of SET. Example: A holds 5, B has no data and default 0, C
					// has neither; SET gets A and B, separated by a comma, and no C.
					if(dc.data != null)
					{
						obj = dc.data;
					}
					else
					{
						obj = dc.default_data;
					}
					if(obj != null)
					{
						if(n > 0 )
						{
							str += " , ";
						}
						str += dc.name + " = " + convert.ToSQLValueString(obj);
						n ++;
					}
				}
			}
			// When no column has a value, no statement is sent. Unlike delete, an empty filter
			// here leaves the UPDATE without a WHERE clause, so it applies to every row of the
			// table.
			if(n > 0 )
			{
				filter_str = filter;
				if(filter_str.Length == 0)
				{
					filter_str = create_filter();
				}
				str += " " + filter_str;
				database.execute( str );
				database.notify(this);
			}
		}
		#endregion

		#region функции внутреннего использования данного класса
		/// <summary>  заполнение полей класса на основе полученной пустой строки таблицы</summary> 
		private void fill_columns(DataRow data_row_new_data )
		{
			database_column dc;
			// Only result columns whose names match a registered column are copied; others are
			// ignored, because the name lookup returns null for unknown keys.
			for( int i = 0 ; i < data_row_new_data.Table.Columns.Count ; i ++ )
			{
				string str = data_row_new_data.Table.Columns[i].ColumnName;
				dc = (database_column)columns[str];
				if( dc != null )
				{
					dc.data = data_row_new_data[str];
				}	
			}
		}
        
		/// <summary> создаем запись с данными о полях таблице и добавляем колонку в класс </summary>
		protected void add_column( string str_new_column_name,
			int i_new_id,	 
			object object_new_default_data )
		{
			database_column dc = new database_column();
			dc.name = str_new_column_name;
			dc.id = i_new_id;
			dc.default_data = object_new_default_data;
			// Both lists must stay in step, and each Add throws on a duplicate key, so a name or
			// id can be registered only once.
			columns.Add( str_new_column_name, dc );
			columns_index.Add(dc.id,dc );
		}

		/// <summary>  пустая функция - описывает устройство экземпляра - класса table_row  </summary> 
		protected virtual void set_columns()
		{
		}
        
        /// <summary>  создаем новый экземпляр класса соответствющего данной таблице </summary> 
		protected virtual database_row create_row(database_provider database_provider_new_obj)
		{
			// The base version makes a row with no table name and no columns; an override lets the
			// list built by select hold a derived type with its own layout.
			return new database_row(database_provider_new_obj,"");
		}

        #endregion
        #region операторы доступа к полям таблицы

		/// <summary> предоставляем пользователю доступ к полям через индексы </summary>
		public virtual object this[int i_id]
		{
			get
			{
				object obj = null;
				database_column dc = null;
				// An unknown id gives null from the lookup, and reading its data below then throws
				// NullReferenceException.
				dc = (database_column) columns_index[i_id];

				// Null, empty text and DBNull all count as no value and return the default, so a
				// column read from the database as NULL shows its default.
				if(dc.data == null || dc.data.ToString() == ""
					|| Convert.IsDBNull(dc.data))
				{
					obj = dc.default_data;
				}
				else
				{
					obj = dc.data;
				}
				return obj;
			}
			set
			{
				database_column dc = null;
				dc = (database_column) columns_index[i_id];
				dc.data = value;
			}
		}        
		#endregion
		#region операции с базой данных

		/// <summary>  добавляем запись в таблицу согласно заполненным полям класса </summary> 
		public void insert()
		{
			// A null statement means no column had a usable value, and nothing is executed.
			string str = create_insert_statement();
			if(str != null)
			{
				database.execute( str );
				database.notify(this);
			}
		}

		/// <summary>  усли пустые поля текущего класса не заполнены, заполняем их согласно аргументу функции database_new_row  </summary> 
		public void read_row(database_row database_row_new_obj )
		{
			// Copies every column whose name exists in both objects, overwriting current values
			// even when the source value is null.
			for(int i = 0; i < database_row_new_obj.columns.Count; i ++ )
			{
				object obj = database_row_new_obj.columns.GetKey(i);
				if(columns.ContainsKey(obj) )
				{
					((database_column)columns[obj]).data = ((database_column)database_row_new_obj.columns[obj]).data;
				}				
			}
		}
        #endregion
        #region свойства доступа к строкам БД и прочее
		
		/// <summary>  наличие данных о строке таблицы в полях  </summary> 
		public bool filling_flag
		{
			get { return filled;}
			set{ filled = value;}
		}

		/// <summary>  массив, в каждом элементе которого хранится объект вида данной комнаты, соответствующий соответствующей записи БД  </summary> 
		public ArrayList rows
		{
			get{ return rows_array;} 
		}

		/// <summary>   забираем данные из таблицы согласно заданного фильтра, получаем одну запись, заполняем поля класса  </summary>
		public void select()
		{
			select(false, false);
		}

		/// <summary>  наполняем множество строк таблицы в классе из базы данных, в поля класса - из первой строки  </summary> 
		public void select_all()
		{
			select(true, false);
		}

		/// <summary>
		/// Fills the fields from the first row and keeps the whole result as a DataTable in
		/// data_table, without building row objects.
		/// </summary>
		public void select_dataset()
		{
			select(false, true);
		}

		/// <summary>
		/// Builds the query from top, column list, table name, filter and order, or uses
		/// select_statement when no table name is set. Example with top 5, columns *, table t,
		/// filter " where a = 1" and order by id: Select  top 5 * from t  where a = 1 order by id.
		/// </summary>
		public void select(bool bool_all, bool bool_keep_data)
		{
			int rows_number;
            string str;
            string str_count = "";
			if(table_name != null && table_name != "")
			{
				str = "Select " + top_statement + " " + columns_statement + " from " 
					+ table_name + " " 
					+ filter + order_by_statement;
                // получаем количество записей, для дальнейшей проверки
                str_count = "Select count(*) from " + table_name + " " + filter;
			}
			else
			{
				str = this.select_statement;                
			}

            // The size check runs only for a table-based query with a positive max; a failed count
            // becomes 0 and lets the query through.
            if(str_count != "" && max_rows_number > 0) 
            {
                rows_number = 0;
                try
                {
                    rows_number = Convert.ToInt32( database.execute_scalar(str_count) );                
                }
                catch
                {
                    rows_number = 0;
                }
                if (rows_number > max_rows_number) 
                {
                    // Throws before the main query runs, so no field, row list or table is
                    // changed.
                    throw new too_big_results_set_exception(max_rows_number, rows_number, str);
                }
            }
            
            select(str, bool_all, bool_keep_data);            
        }

		private void select(string str_new_select_statement, bool bool_all, bool bool_keep_data)
		{
			// filled is cleared first and set again only if a row arrives; update_or_insert relies
			// on this to choose between UPDATE and INSERT.
			this.filled = false;
			// результат прежней выборки не остается, даже если новая пуста
			if(bool_all)
			{
				rows_array = new ArrayList();
			}
			// data_table is cleared only when a new one is requested; otherwise the previous
			// DataTable stays.
			if(bool_keep_data)
			{
				data_table = null;
			}

			DataSet ds = new DataSet();
			ds = database.fill_dataset(ds, str_new_select_statement );
		
			if(ds.Tables != null)
			{
				if(ds.Tables.Count > 0 )
				{
					DataTable dt = ds.Tables[0];
					if(dt != null )
					{
						if(dt.Rows != null)
						{
							if(dt.Rows.Count > 0 )
							{
								DataRow  dr = dt.Rows[0];

								// если таблица не пустая
								if(dr != null)
								{
									// Fields are filled from the first row only; on an empty
									// result they keep their earlier values, and only filled shows
									// the difference.
									filled = true;
									fill_columns( dr );
								}	

								if( bool_keep_data )
								{
									data_table = dt;
								}

								// если приказано добавить в список объекты классов соответствующих строкам таблицы
								if(bool_all)
								{
									ArrayList aL = new ArrayList();
									database_row row = null;
									foreach (DataRow drx in dt.Rows) 
									{
										// Each object comes from the virtual create_row and gets
										// its columns before filling, so it has the same layout as
										// this object.
										row = create_row( database );
										row.set_columns();
										row.filled = true;
										row.fill_columns(drx);
										aL.Add( row );
									}
									rows_array = aL;
								}
							}	
						}
					}
				}
			}
		}              

		/// <summary>  выделяем значения колонки с заданным id и вносим их в массив  </summary> 
		public ArrayList select_distinct(int i_column_id)
		{
			string select_statement, column_name;
			ArrayList aL_result = null;
			
			// делаем запрос в базу данных
			DataSet ds = new DataSet();
			column_name = null;
			DataTable dt;
			database_column dc = (database_column)columns_index[i_column_id];
			column_name = dc.name;
			// Uses the stored filter, so the distinct values come from the same subset that select
			// reads; the method returns null, not an empty list, when there are no rows.
			select_statement = "SELECT distinct " + column_name +
				" FROM " + table_name + " " + filter;
			ds = database.fill_dataset(ds, select_statement);
		
			if(ds.Tables != null)
			{
				if(ds.Tables.Count > 0 )
				{
					dt = ds.Tables[0];
					if(dt != null)
					{
						if(dt.Rows != null)
						{
							if(dt.Rows.Count > 0 )
							{
								// если таблица не пустая
								aL_result = new ArrayList();
								foreach(DataRow  dr in dt.Rows) 
								{
									aL_result.Add( dr[0] );
								}
							}	
						}
					}
				}
			}

			return aL_result;
		}


		/// <summary>  инициализируем класс - создается row, вернее set_columns </summary>
		public void init()
		{
			rows_array = new ArrayList();
			// Starts an empty row list, then lets the derived set_columns register the columns.
			set_columns();
		}

		/// <summary>  фильтр для отбора строк таблицы, формируемый пользователем </summary>
		public string filter_string
		{
			get { return filter; }
			set { filter = value; }
		}

		/// <summary>  получаем текстовый вариант строки таблицы  </summary> 
		public DataTable get_table()
		{
			// Lists each registered column as a Name/Value pair in column-name order, with Name as
			// the primary key. Value is the raw data, so a missing value shows as an empty string
			// instead of the default.
			DataTable dataTable = new DataTable("Values");
			DataColumn dc = new DataColumn();
			dc.DataType = System.Type.GetType("System.String");
			dc.ColumnName = "Name";
			dc.ReadOnly = true;
			dc.Unique = true;
			dataTable.Columns.Add( dc );
            
			dc = new DataColumn();
			dc.DataType = System.Type.GetType("System.String");
			dc.ColumnName = "Value";
			dc.AutoIncrement = false;
			dc.ReadOnly = true;
			dc.Unique = false;
			dataTable.Columns.Add( dc );

			DataRow dr;
			dataTable.PrimaryKey = new DataColumn[]{dataTable.Columns["Name"]};

			for(int i = 0 ; i < columns.Count ; i ++ )
			{
				dr = dataTable.NewRow();
				dr["Name"] = ((database_column)columns.GetByIndex(i)).name;
				dr["Value"] = Convert.ToString(((database_column)columns.GetByIndex(i)).data);
				dataTable.Rows.Add( dr );
			}

			return dataTable;
		}

		public DataTable get_table(int[] al_new_ids, string[] al_new_names)
		{
			return get_table(al_new_ids, al_new_names, false);
		}

		/// <summary>
		/// ids and names are parallel arrays, and names must be at least as long as ids and
		/// distinct, since Name is the primary key. Values go through the indexer, so defaults
		/// replace missing data; with bool_empty every value is blank.
		/// </summary>
		public DataTable get_table(int[] al_new_ids, string[] al_new_names, bool bool_empty)
		{
			DataTable dataTable = new DataTable("Values");
			DataColumn dc = new DataColumn();
			dc.DataType = System.Type.GetType("System.String");
			dc.ColumnName = "Name";
			dc.ReadOnly = true;
			dc.Unique = true;
			dataTable.Columns.Add( dc );
            
			dc = new DataColumn();
			dc.DataType = System.Type.GetType("System.String");
			dc.ColumnName = "Value";
			dc.AutoIncrement = false;
			dc.ReadOnly = true;
			dc.Unique = false;
			dataTable.Columns.Add( dc );

			DataRow dr;
			dataTable.PrimaryKey = new DataColumn[]{dataTable.Columns["Name"]};

			for(int i = 0 ; i < al_new_ids.Length ; i ++ )
			{
				dr = dataTable.NewRow();
				dr["Name"] = al_new_names[i];
				dr["Value"] = Convert.ToString(this[al_new_ids[i]]);

				if(!bool_empty)
				{
					dr["Value"] = Convert.ToString(this[al_new_ids[i]]);
				}
				else
				{
					dr["Value"] = "";
				}
				dataTable.Rows.Add( dr );
			}

			return dataTable;
		}

		public DataTable get_rows_table(int[] al_new_ids, string[] al_new_names)
		{
			return get_rows_table(al_new_ids, al_new_names, true);
		}

		/// <summary>  предоставление для просмотра результатов данного запроса - для многострочного результата </summary> 
		public DataTable get_rows_table(int[] al_new_ids, string[] al_new_names, bool bool_number_column)
		{
			int i,j;
			string str;
			// Makes one table row per object in the row list and one column per id, titled by the
			// matching name, so the names must be distinct. With bool_number_column the first
			// column, N, holds the 1-based position, e.g. 1, 2, 3 for three rows.
			DataTable dataTable = new DataTable("Values");
			DataColumn dc;
			DataRow dr;
			if(bool_number_column)
			{
				dc = new DataColumn();
				dc.DataType = System.Type.GetType("System.String");
				dc.ColumnName = number_column;
				dc.Unique = true;
				dataTable.Columns.Add( dc );
			}
			for(i = 0; i < al_new_ids.Length; i ++ )
			{
				dc = new DataColumn();
				dc.DataType = System.Type.GetType("System.String");
				dc.ColumnName = al_new_names[i];
				dc.Unique = false;
				dataTable.Columns.Add( dc );
			}
			// If no multi-row select has run, the table gets its columns but no rows.
			if(rows_array != null)
			{
				for(i = 0; i < rows_array.Count; i ++ )
				{
					dr = dataTable.NewRow();
					if(bool_number_column)
					{
						dr[number_column] = Convert.ToString(i + 1);
					}
					for( j = 0 ; j < al_new_ids.Length ; j ++ )
					{
						database_row row = (database_row)rows_array[i];
						str = Convert.ToString(row[al_new_ids[j]]);
						dr[al_new_names[j]] = str;
					}
					dataTable.Rows.Add( dr );
				}
			}
			return dataTable;
		}

		/// <summary>  предоставление для просмотра результатов данного запроса - транспонированный вариант, используюется для случая, когда 
		/// строка таблицы является бесконечной границей св-ва </summary> 
		public DataTable get_rows_table_transposed(int[] al_new_ids, string[] al_new_names, int i_new_header_id)
		{
			// Turns rows into columns: the Parameter column holds the names, then there is one
			// column per row object. Example: two rows with header values x and y and ids {h, a,
			// b} give columns Parameter, x, y and rows a and b. Header values must be distinct
			// column names.
			int i,j;
			DataTable dataTable = new DataTable("Values");
			DataColumn dc = new DataColumn();
			dc.DataType = System.Type.GetType("System.String");
			dc.ColumnName = parameter_name_column;
			dc.ReadOnly = true;
			dc.Unique = true;
			dataTable.Columns.Add( dc );
			if(rows_array != null)
			{
				for(i = 0 ; i < rows_array.Count ; i ++ )
				{
					dc = new DataColumn();
					dc.DataType = System.Type.GetType("System.String");
					// A header id of 0 or less numbers the columns 1, 2, 3 instead.
					if(i_new_header_id > 0 )
					{
						dc.ColumnName = Convert.ToString(((database_row)rows_array[i])[i_new_header_id]);
					}
					else
					{
						dc.ColumnName = Convert.ToString( i + 1 );
					}
					dc.ReadOnly = true;
					dc.Unique = false;
					dataTable.Columns.Add( dc );
				}
				DataRow dr;
				dataTable.PrimaryKey = new DataColumn[]{dataTable.Columns[parameter_name_column]};
				for(i = 0 ; i < al_new_ids.Length ; i ++ )
				{
					// The id equal to the header is skipped whenever the header id is not
					// negative, including 0.
					if(i_new_header_id < 0 || al_new_ids[i] != i_new_header_id )
					{
						dr = dataTable.NewRow();
						dr[0] = al_new_names[i];
						for(j = 0 ; j < rows_array.Count ; j ++ )
						{
							dr[j + 1] = Convert.ToString(((database_row)rows_array[j])[al_new_ids[i]]);
						}
						dataTable.Rows.Add( dr );
					}
				}
			}
			return dataTable;
		}


		/// <summary>  вставка данных в базу данных согласно полям класса над переопр-ой ф-цией create_filter </summary>
		protected virtual string create_filter()
		{
			// The base version returns no filter, which makes delete do nothing and update apply
			// to all rows.
			return "";
		}

		/// <summary>  применив переопределенную сойставку sql запроса для действий с данными получения фильтра для select  </summary> 
		public void make_filter()
		{
			// Stores the derived filter so that later select, select_distinct and delete use it.
			filter = create_filter();
		}

		/// <summary>  если в полях класса есть данные, соответствующие полям таблицы - делаем update таблицы, иначе вставляем  </summary>
		public void update_or_insert()
		{
			// filled is true only after a select found a row, or when it is set through
			// filling_flag.
			if(filling_flag)
			{
				update();
			}
			else
			{
				insert();
			}
		}

		#endregion

		#region свойства класса

		/// <summary>  внутренний id поля таблицы - для определения значения identity, соответствущего последней добавленной в базу данных записи  </summary> 
		protected int identity
		{
			get{ return identity_column; }
			set{ identity_column = value; }
		}

		/// <summary>  внутренний id поля таблицы - для получения последних записей в базе данных обабывающим классом </summary> 
		protected int time_stamp_id
		{
			get{ return time_stamp_column_id; }
			set{ time_stamp_column_id = value; }
		}

		/// <summary>  формирование sql строки  identity для только что добавленной записи БД - для следующей вставки в таблицу </summary> 
		public object get_identity_value()
		{
			// @@IDENTITY is the SQL Server value of the last identity inserted in the session that
			// runs the query.
			return database.execute_scalar("SELECT @@IDENTITY");
		}

		/// <summary>  составляется sql-ная строка для создания записи в БД как некая обработка полей класса - не выполняется </summary> 
		public string create_insert_statement()
		{
			int i, n;
			object obj = null;

			// Unlike update, the identity column is not excluded, and values whose text is empty
			// are skipped as well as nulls. Example: A holds 1, B holds an empty string, C has no
			// data but default 0; the result is INSERT INTO t ( A , C ) VALUES ( literal of 1 ,
			// literal of 0 ).
			string str = "INSERT INTO " + table_name + " ";
			string str_col = "";
			string str_val = "";
			string str_dt;

			database_column dc = null;
			n = 0;

			for( i = 0 ; i < columns.Count ; ++ i ) 
			{
				dc = (database_column)columns.GetByIndex(i);
				if(dc.data != null)
				{
					obj = dc.data;
				}
				else
				{
					obj = dc.default_data;
				}
				if(obj != null)
				{
					str_dt = obj.ToString();
					if(str_dt.Length > 0)
					{
						if(n > 0 )
						{
							str_col += " , ";
							str_val += " , ";
						}
						str_col += dc.name;
						
						str_val += convert.ToSQLValueString(obj);
						n ++;
					}
				}
			}

			if(n > 0 )
			{
				str += "( " + str_col + " ) VALUES ( " + str_val + " )";
			}
			else
			{
				// Null tells callers there is nothing to insert.
				str = null;
			}

			return str;
		}

		/// <summary>  добавляем запись в таблицу согласно заполненным полям класса и взятия identity новой записи </summary> 
		public void insert(out object obj_identity)
		{
			obj_identity = null;
			string str = create_insert_statement();
			if(str != null)
			{
				// Appends a second query to the same batch, so execute_scalar returns the new
				// row's identity.
				str += " SELECT @@IDENTITY";
				obj_identity = database.execute_scalar( str );
				database.notify(this);
			}
		}

		/// <summary>  предоставление для просмотра транспонированных результатов данного запроса на основе обработанных значений  </summary> 
		public DataTable get_rows_table_transposed(int[] al_new_ids)
		{
			// The values of the first id become the column titles and must be distinct and not
			// null; each further id gives one row. ids must have at least one element, and no name
			// column is added.
			int i,j;
			DataTable dataTable = new DataTable("Values");
			if(rows_array != null)
			{
				for(i= 0; i < rows_array.Count; i ++ )
				{
					DataColumn dc = new DataColumn();
					dc.DataType = System.Type.GetType("System.String");
					dc.ColumnName = ((database_row)rows_array[i])[al_new_ids[0]].ToString();
					dc.ReadOnly = true;
					dc.Unique = false;
					dataTable.Columns.Add( dc );
				}
				for(i = 1 ; i < al_new_ids.Length; i ++ )
				{
					DataRow dr = dataTable.NewRow();
					for(j = 0 ; j < rows_array.Count; j ++ )
					{
						dr[((database_row)rows_array[j])[al_new_ids[0]].ToString()] = Convert.ToString(((database_row)rows_array[j])[al_new_ids[i]]);
					}
					dataTable.Rows.Add( dr );
				}
			}
			return dataTable;
		}

		/// <summary>  упорядочивает по возрастанию список строк базы данных, определенных в запросе выборки строк </summary> 
		public void sort(int i_new_column_id, bool bool_integer)
		{
			sort(i_new_column_id, bool_integer, true);
		}

		/// <summary>  упорядочивает список строк базы данных, определенных в запросе выборки строк </summary> 
		public void sort(int i_new_column_id, bool bool_integer, bool bool_ascend)
		{
			int i;

			// Rows are grouped in a SortedList by the key column; bool_integer converts keys to
			// Int32, so 10 sorts after 9 and not before it as text would. All keys must be
			// comparable with one another, and none may be null.
			SortedList sortedList = new SortedList();
			object key;
			foreach(database_row dr in this.rows)
			{	
				if(bool_integer)
				{
					key = System.Convert.ToInt32(dr[i_new_column_id]);
				}
				else
				{
					key = dr[i_new_column_id];
				}
				// строки с одинаковым ключом хранятся списком, чтобы ни одна не потерялась
				if(!sortedList.ContainsKey(key))
				{
					sortedList[key] = new ArrayList();
				}
				((ArrayList)sortedList[key]).Add(dr);
			}

			// The list is emptied in place, so every reference to rows sees the new order.
			this.rows.Clear();
			// Ascending order adds groups from the smallest key. Descending order walks the groups
			// backwards but keeps the order inside each group. Example: keys 3, 1, 3 for rows r1,
			// r2, r3 give r2, r1, r3 ascending and r1, r3, r2 descending.
			if(bool_ascend)
                {
				foreach(ArrayList al in sortedList.Values)
				{
					this.rows.AddRange(al);
				}
			}
			else
			{
				for(i = 0 ; i < sortedList.Count ; i ++ )
				{
					this.rows.AddRange((ArrayList)sortedList.GetByIndex(sortedList.Count - i - 1));
				}
			}
		}

		public void set_time()
		{
			// Does nothing while no time-stamp column is set (-1); the invariant culture keeps the
			// separators in the format as written, whatever the current culture is.
			if(time_stamp_column_id >= 0)
			{
				this[time_stamp_column_id] = 
					DateTime.Now.ToString( time_stamp_format, DateTimeFormatInfo.InvariantInfo );
			}
		}

		public void set_time(DateTime dt)
		{
			if(time_stamp_column_id >= 0)
			{
				this[time_stamp_column_id] = 
					dt.ToString( time_stamp_format, DateTimeFormatInfo.InvariantInfo );
			}
		}

		/// <summary>
		/// Returns the largest time-stamp value over the whole table as text, ignoring the filter.
		/// Returns null when there is no time-stamp column or the table is empty; a failed count
		/// counts as empty.
		/// </summary>
		public string get_latest_time()
		{
			int rows_number;
			string str = null;
			database_column dc = null;
			if(time_stamp_column_id >= 0)
			{
				string str_cnt;
				dc = (database_column) columns_index[time_stamp_column_id];
				
				// получаем количество записей
				str_cnt = "SELECT COUNT(*) FROM " + table_name;
				try
				{
					rows_number = Convert.ToInt32( database.execute_scalar(str_cnt) );
				}
				catch
				{
					rows_number = 0;
				}
				// если больше 0, получем последнее время
				if(rows_number > 0)
				{
					str = "Select MAX(" + dc.name + ") from " + table_name;
					str = database.execute_scalar(str).ToString();
				}
			}
			return str;
		}

		public void get_latest()
		{
			filled = false;
			string str = null;
			database_column dc = null;
			if(time_stamp_column_id >= 0)
			{
				dc = (database_column) columns_index[time_stamp_column_id];
				str = this.get_latest_time();
				if(str != null)
				{
					// Single quotes are doubled so the value stays inside the SQL string literal;
					// the result replaces the stored filter, which later selects and deletes keep
					// using.
					filter = " where " + dc.name + " = '" + str.Replace("'", "''") + "'";
					// Registers the columns here if the object was built without them, since
					// select needs them to fill the fields.
					if(columns.Count == 0)
					{
						init();
					}
					select();
				}
			}
		}

		protected string table_title
		{
			get{ return table_name; }
		}
		protected string select_string
		{
			get{ return select_statement; }
			set{ select_statement = value; }
		}


		public string time_stamp_template
		{
			get{ return time_stamp_format; }
			set{ time_stamp_format = value; }
		}

		public string get_rows_csv(int[] i_new_ids)
		{
			int j, k;
			char[] tc, tc2;
			int tc_pos, tc_sz;
			string str;
			string txt_tmp = null; 
			// Joins each row object's values with commas and the rows with CRLF; values are
			// written as they are, without quoting.
			if(rows_array != null)
			{
				txt_tmp = "";
				for(j = 0; j < rows_array.Count; j ++ )
				{
					if(j > 0)
					{
						txt_tmp += "\r\n";
					}
					for(k = 0; k < i_new_ids.Length; k ++ )
					{
						txt_tmp += Convert.ToString(((database_row)rows_array[j])[i_new_ids[k]]);
						if(k < i_new_ids.Length-1)
						{
							txt_tmp += ",";
						}
					}
				}
			}
			// Falls back to all columns of the kept DataTable when the row list is missing or
			// produced no text.
			if(txt_tmp == null || txt_tmp == "")
			{
				if(data_table != null)
				{
					txt_tmp = "";
					str = "";
					tc_pos = 0;
					// Text is copied into a character buffer of 10 x 1024 x 1024 = 10,485,760
					// chars, which doubles when the next line would not fit; only the used part is
					// returned.
					tc_sz = 1024*1024*10;
					tc = new Char[tc_sz];
					for(j = 0; j < data_table.Rows.Count; j ++ )
					{
						if(j > 0)
						{
							// The break goes before every row but the first, so there is no
							// trailing line break.
							str += "\r\n";
						}
						for(k = 0; k < data_table.Columns.Count; k ++ )
						{
							str += data_table.Rows[j][k].ToString();
							if(k < data_table.Columns.Count-1)
							{
								str += ",";
							}
						}
						if(str != "")
						{
							if(tc_pos + str.Length > tc_sz)
							{
								tc_sz *= 2;
								tc2 = new Char[tc_sz];
								tc.CopyTo(tc2, 0);
								tc = tc2;
							}
							foreach(char t in str )
							{
								tc[tc_pos] = t;
								++ tc_pos;
							}
							str = "";
						}
					}
					txt_tmp = new String(tc, 0, tc_pos);

				}
			}
			return txt_tmp;
		}

		/// <summary>
		/// Pads every value on the left to the longest trimmed value in its column plus one, which
		/// aligns the columns. Example: values 7 and 123 give width 3, written as three spaces and
		/// 7, then one space and 123. Returns null when no row list exists.
		/// </summary>
		public string get_rows_txt(int[] i_new_ids)
		{
			string txt_tmp = null; 
			// если данные были сохранены в массиве строк, то забираем их из массива
			if(rows_array != null)
			{
				txt_tmp = "";
				int j, k;
				int[] ml;
				ml = new int[i_new_ids.Length];
				string str;
				for(j = 0; j < rows_array.Count; j ++ )
				{
					// заполняем массив максимальных размеров стобцов
					for(k = 0; k < i_new_ids.Length; k ++ )
					{
						str = Convert.ToString(((database_row)rows_array[j])[i_new_ids[k]]);
						str = str.Trim();
						
						if(j == 0 || ml[k] < str.Length)
						{
							ml[k] = str.Length;
						}
					}
				}

				for(j = 0; j < rows_array.Count; j ++ )
				{
					if(j > 0)
					{
						txt_tmp += "\r\n";
					}
					for(k = 0; k < i_new_ids.Length; k ++ )
					{
						str = Convert.ToString(((database_row)rows_array[j])[i_new_ids[k]]);
						str = str.Trim();
						str = str.PadLeft(ml[k] + 1);
						txt_tmp += str;
						if(k < i_new_ids.Length-1)
						{
							txt_tmp += ",";
						}
					}
				}
			}
			return txt_tmp;
		}

		public string get_rows_rtf(int[] i_new_ids)
		{
			string txt_tmp = null; 
			// The header sets a single monospaced font at \fs18, which is 18 half-points or 9
			// points, so the padded columns line up.
			string rtf_head = "{\\rtf1\\ansi\\ansicpg1251\\deff0\\deflang1049{\\fonttbl{\\f0\\fmodern\\fprq1\\fcharset0 Courier New;}}{\\*\\generator Msftedit 5.41.15.1507;}\\viewkind4\\uc1\\pard\\lang1033\\f0\\fs18 ";
			// если данные были сохранены в массиве строк, то забираем их из массива
			int[] ml;
			if(rows_array != null)
			{
				txt_tmp = rtf_head;

				txt_tmp += "\n\r";
				int j, k;				
				ml = new int[i_new_ids.Length];
				string str;
				for(j = 0; j < rows_array.Count; j ++ )
				{
					// заполняем массив максимальных размеров стобцов
					for(k = 0; k < i_new_ids.Length; k ++ )
					{
						str = Convert.ToString(((database_row)rows_array[j])[i_new_ids[k]]);
						str = str.Trim();
						
						if(j == 0 || ml[k] < str.Length)
						{
							ml[k] = str.Length;
						}
					}
				}

				for(j = 0; j < rows_array.Count; j ++ )
				{
					if(j > 0)
					{
						// RTF ends each line with \par, and the document's closing brace follows
						// the last row.
						txt_tmp += "\\par\r\n";
					}
					for(k = 0; k < i_new_ids.Length; k ++ )
					{
						str = Convert.ToString(((database_row)rows_array[j])[i_new_ids[k]]);
						str = str.Trim();
						str = str.PadLeft(ml[k] + 1);
						txt_tmp += str;
						if(k < i_new_ids.Length-1)
						{
							txt_tmp += ",";
						}
					}
				}
				txt_tmp += "}";
			}
			
            // если данных нет, то забираем их из таблицы
			if(rows_array == null || rows_array.Count == 0 )
			{
				if(data_table != null)
				{
					txt_tmp = rtf_head;
					txt_tmp += "\n\r";
					string str = "";
					int tc_pos = 0;
					int tc_sz = 0;
					ml = new int[data_table.Columns.Count];
					for(int j = 0; j < data_table.Rows.Count; j ++ )
					{
						for(int k = 0; k < data_table.Columns.Count; k ++ )                
						{
							string s = data_table.Rows[j][k].ToString();
							s = s.Trim();
							tc_sz += s.Length;
							if(j == 0 || ml[k] < s.Length)
							{
								ml[k] = s.Length;
							}
						}    
					}
					// The buffer starts at twice the total trimmed text length and doubles when a
					// line would not fit.
					tc_sz *= 2;
					char[] tc = new Char[tc_sz];
				
					for(int j = 0; j < data_table.Rows.Count; j ++ )
					{
						if(j > 0)
						{
							str += "\\par\r\n";
						}
                
						int k;
						for(k = 0; k < data_table.Columns.Count; k ++ )
						{
							string s    = data_table.Rows[j][k].ToString();
							s = s.Trim();
							s = s.PadLeft(ml[k]+1);
							if(k < data_table.Columns.Count-1)
							{
								s += ",";
							}
							str += s;
						}
						// The closing brace is added to the last row's text, so it goes through
						// the same buffer.
						if(j == data_table.Rows.Count - 1)
						{
							str += "}";
						}
						if(str != "")
						{
							if(tc_pos + str.Length > tc_sz)
							{
								tc_sz *= 2;
								char[] tc2 = new Char[tc_sz];
								tc.CopyTo(tc2, 0);
								tc = tc2;
							}
							foreach(char t in str )
							{
								tc[tc_pos] = t;
								++ tc_pos;
							}
							str = "";
						}
					}
					txt_tmp += new String(tc, 0, tc_pos);
				}
			}
			return txt_tmp;
		}
        
		/// <summary> colimn id for order by as something like order by ... asc</summary>
		public int order_by_id
		{
			// Searches the registered columns for the id and sets an ascending ORDER BY on its
			// name; -1 clears the ordering, and an id with no column leaves the previous clause in
			// place. This property and order_by_id_desc share one field, so the last one set wins.
			set 
			{
				order_by_column_id = value;
				if(order_by_column_id != -1 )
				{
					foreach(DictionaryEntry  de in columns )
					{						
						database_column dc = (database_column)de.Value;
						if(dc.id == order_by_column_id)
						{
							order_by_statement = " order by " + dc.name;
							break;
						}
					}
				}
				else
				{
					order_by_statement = "";
				}
			}
			get { return order_by_column_id;}
		}
		/// <summary> colimn id for order by as something like order by ... desc </summary>
		public int order_by_id_desc
		{
			set 
			{
				order_by_column_id = value;
				if(order_by_column_id != -1 )
				{
					foreach(DictionaryEntry  de in columns )
					{						
						database_column dc = (database_column)de.Value;
						if(dc.id == order_by_column_id)
						{
							// Same as order_by_id, but with desc appended.
							order_by_statement = " order by " + dc.name + " desc ";
							break;
						}
					}
				}
				else
				{
					order_by_statement = "";
				}
			}
			get{ return order_by_column_id;}
		}

		public bool is_DBNull(int i_id)
		{
			// True unless a column with this id exists and holds a value other than null or
			// DBNull; an unknown id also gives true.
			bool bool_result = true;   
			database_column dc = null;
			foreach(DictionaryEntry  de in columns )
			{						
				dc = (database_column)de.Value;
				if(dc.id == i_id)
				{					
					if(dc.data != null )
					{
						if(!Convert.IsDBNull(dc.data))
						{
							bool_result = false;	
							break;
						}
						else
						{
							bool_result = true;	
							break;
						}
					}
					else
					{
						bool_result = true;
						break;
					}					
				}
			}            
			return bool_result;
		}

		/// <summary> count of rows returned from database </summary>
		public int top
		{
			set 
			{
				top_rows_number = value;
				// Only a positive count adds " top N" to the query; 0 or less removes it.
				if(top_rows_number > 0)
				{
					top_statement = " top " + top_rows_number.ToString();
				}
				else
				{
					top_statement = "";
				}
			}
			get{return top_rows_number;}
		}

		public int max
		{
			set 
			{
				// select checks this only for table-based queries and only when it is above 0.
				max_rows_number = value;
			}
			get{return max_rows_number;}
		}

		public DataTable dataset_table
		{
			get{ return data_table; }
		}

		/// <summary> columns names for select as something like select *, col1, col2... </summary>
		protected string columns_names
		{
			// Replaces the default * in the select list; the text is inserted as it is.
			set { columns_statement = value; }
		}

		/// <summary>
		/// Keeps only the DataTable columns that map by name to a registered column whose id is
		/// listed, and sets each kept column's caption to the matching name; all other columns are
		/// removed.
		/// </summary>
		public void alter_dataset_table(int[] al_new_ids, string[] al_new_names)
		{
			int i;
			bool bool_flag;
			database_column dc;
			ArrayList aL = new ArrayList();
			
			if(data_table != null)
			{
				foreach(DataColumn dtc in data_table.Columns )
				{
					dc = (database_column)columns[dtc.ColumnName];
					if(dc != null)
					{
						bool_flag = false;
						for( i = 0 ; i < al_new_ids.Length ; i ++ )
						{
							if(al_new_ids[i] == dc.id)
							{
								bool_flag = true;
								dtc.Caption = al_new_names[i];
								break;
							}
						}
						if(!bool_flag)
						{
							aL.Add( dtc );
						}
					}
					else
					{
						aL.Add( dtc );
					}
				}
				// Columns are removed after the loop, because changing the collection while
				// enumerating it throws.
				foreach(DataColumn dtc in aL)
				{
					data_table.Columns.Remove(dtc);
				}
			}
		}

		#endregion
	}
}
