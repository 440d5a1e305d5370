/*
 * Writes diagnostic messages to any mix of a message box, a Windows event log and an
 * HTML-formatted text file. The mix is chosen per call by message_modes flags, and a process-wide
 * minimum level filters what gets through. Each constructor sets its fields and then calls init,
 * which derives the log path, creates two named mutexes from it and registers a per-path
 * log_file_info in a static list, so every instance writing the same file shares its size limits
 * and error flag. All message overloads end in the four-argument message, which builds a separate
 * text for each sink. The file sink first rotates an oversized file, keeping backups when an error
 * was logged, and then appends through write.
 */
using System;
using Diagnostic = System.Diagnostics;
using System.Threading;
using System.Collections;
using System.Windows.Forms;

namespace bravevex
{
	public class AppLog
	{
		
		//------Члены------
		
		//
		// Объект журнала консоли. По-умолчанию.
		//
		Diagnostic.EventLog event_log;
		
		//
		// Режим вывода сообщения и дополнительные флаги. По-умолчанию.
		// Можно использовать побитовые операторы: OR (|), AND(&), XOR (^), NOT (~)
		//
		message_modes default_mode;
		
		//
		// Режим вывода сообщения и дополнительные флаги для ошибок. По-умолчанию.
		// Можно использовать побитовые операторы: OR (|), AND(&), XOR (^), NOT (~)
		//
		message_modes default_errors_mode;
		
		//
		// Идентификатор объекта генерирущего сообщения. В сообщении будет указано время этого идентификатора
		//
		string object_id;
		
		//
		// Полный путь к файлу. Использывается в режиме MM_TEXT_FILE
		//
		string file_path;
		//
		// Имя файла (свойство).
		//
		string file_name;
		
		//
		// Папка, в которой создается файл если ему не был задан путь. Использывается в режиме MM_TEXT_FILE
		//
		string file_folder;
		
		//
		// Если установить в true то в качестве папки файлов будет
		//	использываться не "Code\Local Settings\Application Data\Folder_name\[File_name]", а
		//	"Code\Local Settings\Application Data\[File_name]" (т.е. без версии в имени папки).
		//
		bool ignore_version;
		
		// Мьютекс, защищающий файл от разнопоточной записи.
		Mutex file_mutex;
		
		// Мьютекс, защищающий файлы от записи в момент перемещения.
		Mutex files_maintenance_mutex;
		
		// Список информации о файлах.
		static SortedList file_infos;
		
		
		// Ключевое слово, вставляемое в имя бекапных файлов.
		string	backup_keyword;
		
		// Максимальный уровень отображения информации
		static message_types verbatim_level;
		
		// Стандартный путь к файлу.
		public string FilePath { 
			// Built by init with forward slashes only and with the file name's extension replaced
			// by .htm; it is not recomputed afterwards.
			get { return this.file_path; }
		}
		//------Члены------
		
		
		
		// Статические методы
		static AppLog()
		{
			// MT_INFO is the lowest message_types value, so by default every message passes the
			// level filter in message.
			verbatim_level = message_types.MT_INFO;
			// One list for the whole process, keyed by file_path; init locks it while adding an
			// entry.
			file_infos = new SortedList();
		}
		
		//------Конструкторы------
		//
		// Создает объект журнала и подключает к нему
		//	переданный объект EventLog. AppLog не будет владеть EventLog.
		//
		public AppLog( Diagnostic.EventLog new_event_log )
		{
			// A null log is allowed: the event-log branch of message creates an assembly_event_log
			// from the main module name the first time it is needed.
			event_log = new_event_log;
			init();
		}
		//
		// Создает объект журнала и
		//	подключает к нему новый объект EventLog.
		//
		public AppLog( string string_assembly_name)
		{
			event_log = new assembly_event_log(string_assembly_name);
			init();
		}
		
		//
		// Создает объект журнала с заданным именем файла и максимальным размером файла.
		//	Если папка не задана то файл лога помещается в папку данных приложения пользователя.
		//
		public AppLog( string str_new_file_name, int i_new_maximum_size )
		{
			file_name = str_new_file_name;
			init();
			// Set after init because the shared log_file_info entry for this path exists only once
			// init has registered it; since the entry is shared, the new limit applies to every
			// instance on the same file.
			file_info.maximum_size = i_new_maximum_size;
		}
		//
		// Определяет лог, передавая ему имя файла и папку.
		// Папка может быть относительной.
		//
		public AppLog( string str_new_file_name, string str_new_folder_name )
		{
			// Both values must be set before init, which fills in the user data folder and the
			// executable's name only when they are still empty; a relative folder is resolved
			// against the current directory when the file is opened.
			folder = str_new_folder_name;
			file_name = str_new_file_name;
			init();
		}
		//
		// Создает объект журнала. Всем переменным устанавливаются значения по-умолчанию.
		//
		public AppLog()
		{
			init();
		}
		
		public AppLog( bool bool_ignore_version )
		{	
			// Set before init, which reads it to choose between Application.UserAppDataPath and
			// its parent folder.
			ignore_version = bool_ignore_version;
			init();
		}
		//------Конструкторы------
		
		
		
		//
		// Инициализирует данные.
		//
		void init()
		{
			//
			// По-умолчанию логирование данных будет происходить в текстовый файл.
			//
			default_mode = message_modes.MM_TEXT_FILE;
			
			//
			// По-умолчанию ошибки будут записываться в текстовый файл вместе с отладочной информацией.
			//
			default_errors_mode = message_modes.MM_SHOW_DIAGNOSTICS | message_modes.MM_TEXT_FILE;
			
			//
			// Так же, идентификатор объекта пока неизвестен и по-умолчанию отсутствует.
			//
			object_id = "";
			
			
			//
			// Ключевое слово, вставляемое в имя бекапных файлов.
			//
			backup_keyword = "backup";
			
			
			//
			// Получим информацию о текущем процессе.
			//
			Diagnostic.Process current_process = Diagnostic.Process.GetCurrentProcess();
			Diagnostic.ProcessModule main_module = current_process.MainModule;
			string str_current_process_path;
			str_current_process_path = main_module.FileName;
			
			//
			// Если текущий путь не установлен в что-либо что-то установить "путь файла".
			//
			if(this.file_folder == null || this.file_folder == "")
			{
				//
				// Если путь нужно задать сдвинутым в на уровень вверх.
				//
				if(!ignore_version)
					this.file_folder = Application.UserAppDataPath;
				else
					this.file_folder = System.IO.Path.GetDirectoryName( Application.UserAppDataPath );
			}
			//
			// Если имя файла пустое то вычислить его из исполняемого файла.
			//
			if(this.file_name == null || this.file_name == "")
			{
				// For example an executable named tool.exe gives file_name tool.exe; its extension
				// is dropped when the path is built.
				this.file_name = System.IO.Path.GetFileName( str_current_process_path );
			}
			//
			// Если имя файла все-таки не задано установить какое-либо мало ли что.
			// Имя приложения не определилось.
			//
			if(this.file_name == null || this.file_name == "")
			{
				// Fallback when no name could be found: the log goes next to the executable, as
				// its full path with .htm appended.
				this.file_path = str_current_process_path;
				this.file_path += ".htm";
			}
			else
			{
				// For example folder D:\logs and file name tool.exe give D:\logs/tool.htm, which
				// the next replacement turns into D:/logs/tool.htm.
				this.file_path = this.file_folder + "/" + System.IO.Path.GetFileNameWithoutExtension(this.file_name);
				this.file_path += ".htm";
			}
            

			// One separator style makes the same file always yield the same mutex names and
			// file_infos key, and it keeps backslashes, which mutex names reserve for a Global or
			// Local namespace prefix, out of those names.
			this.file_path = this.file_path.Replace('\\', '/' );
			
			//
			// Создадим мьютекс.
			//
			file_mutex = new Mutex( false, this.file_path );
			
			//
			// Создадим мьютекс, защищающий файлы от записи при их перемещении.
			//
			files_maintenance_mutex = new Mutex( false, this.file_path + ".maintenance");
			
			//
			// Добавим информацию для файла, если ее нет.
			//
			lock( file_infos )
			{
				// An existing entry is left in place, so limits another instance already set for
				// this path are kept rather than reset to the defaults.
				if( file_infos[this.file_path] == null)
					file_infos[this.file_path] = new log_file_info();
			}
		}
		
		
		//------Методы------
		
		//
		// Основной метод вывода. Все остальные методы вызывают его.
		// Сообщение, режим и тип сообщения
		//
		public void message( string string_user_message, string string_diagnostics, message_modes message_mode, message_types message_type)
		{
			//
			// Если это сообщение слишком маловажно для заданного уровня вывода - не выводить его.
			//
			if(message_type < verbatim_level)
				return;
			
			
			//
			// Сообщение.
			//
			string st_output_message;
			
			// Заголовок окна сообщений.
			string string_message_box_title = "";
			
			// Иконка окна сообщений.
			MessageBoxIcon message_box_icon = MessageBoxIcon.None;
			
			// Входной тип сообщений.
			Diagnostic.EventLogEntryType event_log_entry_type = Diagnostic.EventLogEntryType.Information;
			
			// Есть ошибка.
			bool bool_is_error;
			// Пробрасывать ли исключения дальше.
			bool bool_break_out;
			
			// bool_break_out is never set to true in this method, so every catch below swallows
			// its exception: a failing sink does not stop the later sinks, and no exception leaves
			// this method.
			bool_break_out = false;
			bool_is_error = false;
			
			
			
			
			
			//
			// Так как может возникнуть ошибка такая что метод
			//	вызовет жуткое исключение, результаты выполнения
			//	которого и будут записаны в EventLog и на него можно был бы
			//	вызвать метод message и переполнить память до отказа.
			//	Таким образом если ошибка и будет - выводиться на экран будет только одна
			//	строка - "в лог записалась ошибка".
			//
			try
			{
				//
				// Если надо, вывести сообщение в MessageBox.
				// 
				if((message_mode & message_modes.MM_MESSAGE_BOX) != 0)
				{
					// The box shows only the user message, with an Error prefix for MT_ERROR; the
					// object id and the diagnostics are not added here.
					try
					{
						st_output_message = "";

						//
						// Если это ошибка - добавим запись "Ошибка: " к заголовку, иначе - нечего добавлять.
						//
						if(message_type == message_types.MT_ERROR)
							st_output_message += "Error ";

						// For example MT_ERROR with Disk full gives Error, a line break, then Disk
						// full; other types start with an empty line before the text.
						st_output_message = st_output_message + "\n" + string_user_message;
						
						//
						// Установим заголовок окна и иконку окна, в зависимости от уровня опасности.
						//
						switch(message_type)
						{
							// MT_EVENT has no case, so it keeps the initial empty title and
							// MessageBoxIcon.None.
							case message_types.MT_INFO:
							case message_types.MT_DATA_FLOW:
								message_box_icon = MessageBoxIcon.Asterisk;
								string_message_box_title = "Information";
								break;
								
							case message_types.MT_WARNING:
								message_box_icon = MessageBoxIcon.Warning;
								string_message_box_title = "Warning";
								break;
								
							case message_types.MT_ERROR:
								message_box_icon = MessageBoxIcon.Error;
								string_message_box_title = "Error";
								break;
								
						}

						// MessageBox.Show is modal, so the event-log and file sinks for this
						// message run only after the user closes the box.
						MessageBox.Show( st_output_message, string_message_box_title, MessageBoxButtons.OK, message_box_icon );
							
					}
					catch(Exception e_exception) // любые ошибки (то есть любые объекты исключений).
					{
						// На FATAL ERROR (для тех кто шарит в syslog) нужно сообщать,
						//	а остальное лучше просто игнорировать - так
						//	так как если нет доступа к EventLog и нет возможности
						//	записать сообщение об ошибке doc доступа к EventLog
						//	или прочем то что-то делать просто не требуется.
						//	Простые сообщения (WARNING и NOTICE) просто игнорируются.
						e_exception.GetHashCode();
						
						if(bool_break_out)
							throw e_exception;
					}
				}
				
				//
				// Если нужно, вывести сообщение в EventLog.
				//
				if((message_mode & message_modes.MM_EVENT_LOG) != 0)
				{
					try
					{
						st_output_message = "";

						// Ошибка: 
						if(message_type == message_types.MT_ERROR)
							st_output_message += "Error ";

						// Lines end up ordered as the object id, the optional Error prefix, the
						// user message and then, with MM_SHOW_DIAGNOSTICS, the diagnostics; for
						// example id r and text bad as an error give Object id: r, then Error,
						// then bad.
						st_output_message = st_output_message + "\n" + string_user_message;
						
						//
						// Если установлен идентификатор ресурса, то указать его.
						//
						if(object_id.Length != 0)
							st_output_message = "Object id: " + object_id + " \n" + st_output_message;
						
						
						//
						// Если требуется - добавим к сообщению отладочную информацию.
						//
						if((message_mode & message_modes.MM_SHOW_DIAGNOSTICS) != 0)
							st_output_message = st_output_message + " \n" + string_diagnostics;
						
						
						//
						// Установим тип записи журнала, в зависимости от уровня опасности.
						//
						switch(message_type)
						{
							// MT_EVENT is not listed and keeps the initial Information entry type.
							case message_types.MT_INFO:
							case message_types.MT_DATA_FLOW:
								event_log_entry_type = Diagnostic.EventLogEntryType.Information;
								break;
								
							case message_types.MT_WARNING:
								event_log_entry_type = Diagnostic.EventLogEntryType.Warning;
								break;
								
							case message_types.MT_ERROR:
								event_log_entry_type = Diagnostic.EventLogEntryType.Error;
								break;
						}

						//
						// Если журнал больше не существует создать его.
						//
						if(event_log == null)
						{
							
							Diagnostic.Process current_process = Diagnostic.Process.GetCurrentProcess();
							Diagnostic.ProcessModule main_module = current_process.MainModule;
							// The new log is stored in event_log, so it is created only once per
							// instance.
							event_log = new assembly_event_log( main_module.ModuleName );
						}

						event_log.WriteEntry( st_output_message, event_log_entry_type );
						
					}
					catch(Exception e_exception) // любые ошибки (то есть любые объекты исключений).
					{
						// На FATAL ERROR (для тех кто шарит в syslog) нужно сообщать,
						//	а остальное лучше просто игнорировать - так
						//	так как если нет доступа к EventLog и нет возможности
						//	записать сообщение об ошибке doc доступа к EventLog
						//	или прочем то что-то делать просто не требуется.
						//	Простые сообщения (WARNING и NOTICE) просто игнорируются.
						e_exception.GetHashCode();
						
						if(bool_break_out)
							throw e_exception;
					}
				}
				
				//
				// Если нужно, вывести сообщение в TextFile.
				//
				if((message_mode & message_modes.MM_TEXT_FILE) != 0)
				{
					try
					{
						st_output_message = "";

						// Ошибка:
						if(message_type == message_types.MT_ERROR)
						{
							st_output_message += "-- Error: -- ";
							// bool_is_error is set only in this branch, so only errors actually
							// written to the file mark the file's errors_flag further down.
							bool_is_error = true;
						}
						
						st_output_message += string_user_message;
						
						//
						// Если установлен идентификатор ресурса, то указать его.
						//
						if(object_id.Length != 0)
							st_output_message = "Object: " + object_id + " \r\n" + st_output_message;

						//
						// Добавим идентификатор текущего потока.
						//
						st_output_message = "Thread: "+Thread.CurrentThread.ManagedThreadId.ToString() + " " + st_output_message;
						
						//
						// Добавим время сообщения.
						//
						st_output_message = "\r\n \r\n" + DateTime.Now.ToString(" dd/MM/yy HH:mm:ss fff" ) + " " + st_output_message;

						//
						// Если требуется, добавим к сообщению отладочную информацию.
						//
						if((message_mode & message_modes.MM_SHOW_DIAGNOSTICS) != 0)
							st_output_message = st_output_message + " \n" + string_diagnostics;

						//
						// Сделаем HTML-вую версию из входного сообщения log-я.
						//
						st_output_message = System.Net.WebUtility.HtmlEncode(st_output_message);

						//
						// Specify delimiters.
						//
						st_output_message = st_output_message.Replace("\r\n", "\n");

						//
						// Replace delimiters.
						//
						st_output_message = st_output_message.Replace( "\n", "<br/>\r\n");

						//
						// Получим информацию о файле.
						//
						System.IO.FileInfo file_info = new System.IO.FileInfo( file_path );
						//
						// Если файл существует и его размер достаточно велик то:
						// -1: заархивировать
						// -2: записать в новый файл.
						//
						if( file_info.Exists && file_info.Length > this.file_info.maximum_size )
						{
							//
							// Для безопасности убедимся в том, что файл используется только
							//	одним объектом.
							//
							bool lock_taken = files_maintenance_mutex.WaitOne(100, false);
							// The maintenance mutex was waited on for at most 100 ms. When another
							// instance or process holds it, rotation is skipped and the message is
							// simply appended; rotation is tried again on the next message while
							// the file stays too big. With the default limit of 5,242,880 bytes,
							// rotation starts on the first message after the file passes that
							// size.
							try
							{

								if(lock_taken)
								{

									//
									// Путь к копии файла на случай критической ошибки.
									//
									string file_saved_without_modifications = file_info.Directory.FullName + @"\copy_of_" + file_info.Name;
									
									// Backups are kept only when an error was written since the
									// last rotation; copy_of_ always receives the rotated file
									// afterwards, so without an error the previous copy_of_
									// contents are overwritten.
									if(this.file_info.errors_flag != 0)
									{
										DateTime creation_time = DateTime.Now;
										
										// Zero-padded fields keep names in time order within a
										// year; for example 09:05:03.007 contributes _09_05_03_007
										// after the year, month and day.
										string file_id = string.Format("{0}_{1}_{2}_{3}_{4}_{5}_{6}",
										                               creation_time.Year, creation_time.Month.ToString( "00" ), creation_time.Day.ToString("00"),
										                               creation_time.Hour.ToString("00"), creation_time.Minute.ToString("00") , 
										                               creation_time.Second.ToString("00"), creation_time.Millisecond.ToString("000") );

										string string_file_copy_1 = file_info.Directory + @"\" + file_id + "_1_"+ this.backup_keyword + "_" + file_info.Name;
										// The _1_ copy keeps the previous generation taken from
										// copy_of_, and the _2_ copy keeps the file being rotated,
										// for example <id>_2_backup_tool.htm.
										string string_file_copy_2 = file_info.Directory + @"\" + file_id + "_2_"+ this.backup_keyword + "_" + file_info.Name;
										// Matches the backups from every rotation of this log, but
										// neither the live file nor its copy_of_ file.
										string string_filter = "*_"+ this.backup_keyword + "_" + file_info.Name;
										
										
										System.IO.FileInfo file_saved_without_modifications_file_info = new System.IO.FileInfo( file_saved_without_modifications );
										
										if(file_saved_without_modifications_file_info.Exists)
											file_saved_without_modifications_file_info.CopyTo( string_file_copy_1, true );
										

										//
										// Копируем файл... (для безопасности с помощью мьютекса).
										//
										file_mutex.WaitOne();
										try
										{
											// file_mutex is held so that no write from this or
											// another process appends while the copy is taken.
											file_info.CopyTo( string_file_copy_2, true );
										}
										finally
										{
											file_mutex.ReleaseMutex();
										}
										//
										// Создадим список из отсортированных резервных файлов.
										// Отсортируем их по дате создания.
										//
										System.IO.FileInfo[] list_of_files = file_info.Directory.GetFiles( string_filter );
										SortedList sorted_by_date_files = new SortedList();
										long long_all_files_length = 0;
										foreach(System.IO.FileInfo anyFileInfo in list_of_files)
										{
											// Keys start with the last-write ticks, so for tick
											// strings of equal length the list runs oldest first;
											// the appended name keeps keys unique when two files
											// share a time.
											sorted_by_date_files.Add(anyFileInfo.LastWriteTime.Ticks.ToString()+anyFileInfo.Name, anyFileInfo);
											long_all_files_length += anyFileInfo.Length;
										}
										
										//
										// Если размер всех файлов достаточно велик удалить половину первых файлов.
										//
										if(long_all_files_length > this.file_info.maximum_copies_size)
										{
											// Deletes the oldest backups until the running total
											// of visited files reaches half of the whole, keeping
											// the file that reaches it. For example three files of
											// 100 MiB each, oldest first, against the 200 MiB
											// limit: half is 150, the first file is deleted at
											// 100, the second brings the total to 200 and stops
											// the loop, leaving 200 MiB.
											long half_length = long_all_files_length / 2;
											long_all_files_length = 0;
											
											foreach(DictionaryEntry sorted_file_entry in sorted_by_date_files)
											{
												System.IO.FileInfo sef = (System.IO.FileInfo)sorted_file_entry.Value;
												long_all_files_length += sef.Length;
												
												if( long_all_files_length >= half_length )
													break;
												
												sef.Delete();
											}
										}
										
										// Cleared so the next rotation keeps no backups unless
										// another error reaches the file first.
										this.file_info.errors_flag = 0;
									}
									
									//
									// Пишем "новое" имя файла для текущего лога.
									//
									file_mutex.WaitOne();
									try
									{
										file_info.CopyTo( file_saved_without_modifications, true );
										// Copy then delete, both under file_mutex, leaves no live
										// file, so the next write starts a new one in append mode.
										file_info.Delete();
									}
									finally
									{
										file_mutex.ReleaseMutex();
									}
								}
							}
							finally
							{
								//Если мы владеем мьютексом освободим его.
								if(lock_taken)
								{
									try
									{
										// An exception from releasing is swallowed so it cannot
										// replace one thrown during rotation.
										files_maintenance_mutex.ReleaseMutex();
									}
									catch
									{
									}
								}
							}
						}
						
						
						//
						// Записываем в файл.
						//
						this.write( st_output_message );
						
						if(bool_is_error)
						{
							// Set only after the write succeeded, marking this path's file as
							// holding an error for the next rotation.
							this.file_info.errors_flag = 1;
						}
						
					}
					catch(Exception e_exception) // любые ошибки (то есть любые объекты исключений).
					{
						// На FATAL ERROR (для тех кто шарит в syslog) нужно сообщать,
						//	а остальное лучше просто игнорировать - так
						//	так как если нет доступа к EventLog и нет возможности
						//	записать сообщение об ошибке doc доступа к EventLog
						//	или прочем то что-то делать просто не требуется.
						//	Простые сообщения (WARNING и NOTICE) просто игнорируются.
						e_exception.GetHashCode();
						
						if(bool_break_out)
							throw e_exception;
					}
				}
			}
			catch(Exception e_exception) // любые ошибки (то есть любые объекты исключений).
			{
				// На FATAL ERROR (для тех кто шарит в syslog) нужно сообщать,
				//	а остальное лучше просто игнорировать - так
				//	так как если нет доступа к EventLog и нет возможности
				//	записать сообщение об ошибке doc доступа к EventLog
				//	или прочем то что-то делать просто не требуется.
				//	Простые сообщения (WARNING и NOTICE) просто игнорируются.
				e_exception.GetHashCode();
				
				if(bool_break_out)
					throw e_exception;
			}
		}
		
		
		//
		// Запись данных в файл.
		//
		public void write( string str_new_message )
		{
			//
			// В любом случае - ожидаем мьютекса... и освобождаем.
			//
			file_mutex.WaitOne(Timeout.Infinite, false);
			try
			{
				// The file is opened and closed on every call, appending UTF-16 text, so no handle
				// stays open between messages and rotation can copy and delete the file; the named
				// mutex orders writers across processes as well as threads.
				using(System.IO.StreamWriter file_writer = new System.IO.StreamWriter( file_path, true, System.Text.Encoding.Unicode ))
				{
					file_writer.Write( str_new_message );
					file_writer.Flush();
				}
			}
			finally
			{
				try
				{
					// Release failures are swallowed so they cannot replace an exception from the
					// write, which still reaches the caller.
					file_mutex.ReleaseMutex();
				}
				catch
				{
				}
			}
		}
		
		//
		// Вывести сообщение, ошибка, режим вывода и уровень важности.
		//
		public void message( string string_user_message, string string_diagnostics, long l_message_mode, long l_message_type )
		{
			// Casts without range checks, so bits outside the enums pass through; for example mode
			// 0x0A means MM_MESSAGE_BOX together with MM_TEXT_FILE.
			this.message( string_user_message, string_diagnostics, (message_modes)l_message_mode, (message_types)l_message_type );
		}
		//
		// Вывести сообщение, ошибка, режим вывода и уровень важности через StackTrace exception-а.
		//
		public void message( Exception se, long l_message_mode, long l_message_type )
		{
			// Будущая строка вывода.
			string complete_message    = "";
			// Будущая строка стека (вывода).
			string complete_stacktrace = "";
			
			Exception temp_exception = se;
			
			while( temp_exception != null )
			{
				// Walks the InnerException chain outermost first, one line per exception; for
				// example an outer A wrapping B gives the lines A and B as the message and the two
				// stack traces in the same order as diagnostics.
				complete_message = complete_message + temp_exception.Message + " \n";
				complete_stacktrace = complete_stacktrace + temp_exception.StackTrace + " \n";
				
				temp_exception = temp_exception.InnerException;
			}
			
			this.message( complete_message, complete_stacktrace, (message_modes)l_message_mode, (message_types)l_message_type );
			
		}
		//
		// Вывести сообщение через StackTrace exception-а. Режим вывода и уровень важности принимаются по умолчанию.
		//
		public void message( Exception se )
		{
			// Logged as MT_ERROR through default_errors_mode, which init sets to the text file
			// with diagnostics, so the stack traces go into the file.
			this.message( se, (long)this.default_errors_mode, (long)message_types.MT_ERROR );
		}
		
		//
		// Сообщение, режим сообщения.
		//
		public void message( string str_message )
		{
			// A bare string is treated as an error, so with default settings it lands in the file
			// together with the caller's stack trace.
			this.message( str_message, message_types.MT_ERROR );
		}
		
		//
		// Сообщение, режим сообщения.
		//
		public void message( string str_message, long l_message_type )
		{
			this.message( str_message, (message_types)l_message_type );
		}
		//
		// Вывести сообщение, ошибка, режим вывода и уровень важности используя значения по-умолчанию.
		// Сообщение, ошибка, режим вывода и уровень важности сообщения.
		//	Ошибки (MT_ERROR) сообщения выводятся в режиме по-умолчанию для ошибок, остальные -
		//	для сообщений.
		//
		public void message( string str_message, message_types message_type_obj )
		{
			//
			// Если это сообщение слишком маловажно для заданного уровня вывода - не выводить его.
			//
			if(message_type_obj < verbatim_level)
				return;
			
			
			// The level check above runs first, so the stack capture is skipped for dropped
			// messages; for example with verbatim at MT_WARNING (3), MT_INFO (0) returns early
			// while MT_ERROR (4) passes. The captured trace, with source file information where
			// available, becomes the diagnostics.
			Diagnostic.StackTrace stack_trace = new Diagnostic.StackTrace(true);

			if(message_type_obj == message_types.MT_ERROR)
			{
				this.message( str_message, stack_trace.ToString(), this.default_errors_mode, message_type_obj );
			}
			else
			{
				this.message( str_message, stack_trace.ToString(), this.default_mode, message_type_obj );
			}
		}
		
		
		//
		// Установить время, для генерируемых объектом сообщений.
		//
		public void set_time_id()
		{
			this.set_time_id("");
		}
		
		
		//
		// Установить время, для генерируемых объектом сообщений.
		//
		public void set_time_id( string str_object_type)
		{
			// Replaces any earlier id; the time has a leading space and milliseconds, and an empty
			// type, as from the parameterless overload, gives an id starting with a space and a
			// parenthesis.
			object_id = str_object_type + " (" + DateTime.Now.ToString(" dd/MM/yy HH:mm:ss fff" ) + " )";
		}
		
		//------Методы------
		
		
		
		//------Свойства------
		
		//
		// Установить id объекта.
		//
		public string Id
		{
			get { return object_id; }
			set { object_id = value; }
		}
		
		//
		// Установить режим вывода по-умолчанию.
		//
		public message_modes Mode
		{
			get { return default_mode; }
			// Used by the two-argument message overloads for every type except MT_ERROR.
			set { default_mode = value; }
		}
		
		//
		// Установить режим вывода для ошибок.
		//
		public message_modes errors_mode
		{
			get { return default_errors_mode; }
			set { default_errors_mode = value; }
		}
		
		//
		// Уровень сообщений, при котором не будут происходить выводы
		//	сообщений (т.е. все сообщения с ниже указанным важностью будут игнорироваться).
		//
		public static message_types verbatim
		{
			get { return verbatim_level; }
			// Static, so changing it changes the filter for every AppLog in the process.
			set { verbatim_level = value; }
		}
		
		//
		// Максимальный размер файла.
		//
		public int maximum
		{
			get { return file_info.maximum_size; }
			// Reads and writes the shared per-path entry, so the limit in bytes applies to all
			// instances on the same file.
			set { file_info.maximum_size = value; }
		}
		
		//
		// Максимальный размер резервных копий файла.
		//
		public int copies_maximum
		{
			get { return file_info.maximum_copies_size; }
			set { file_info.maximum_copies_size = value; }
		}
		
		//
		// Папка файла журнала.
		//
		public string folder
		{
			get { return file_folder; }
			// Setting it after construction changes only what the getter returns; file_path, the
			// mutex names and the file_infos key stay as init built them.
			set { file_folder = value; }
		}
		//
		// Информация о текущем файле журнала.
		//
		log_file_info file_info
		{
			// Present for this instance's path because init adds it before any other member runs.
			get { return (log_file_info)file_infos[file_path]; }
		}
		
		//------Свойства------
		
		
		public T RunWithErrorContext< T >(
			Func<T> code,
			string str_format,
			params object [] args
		)
		{
			try {
				return code();
			} catch( Exception e1 ) {
				// Runs the delegate and, on any exception, throws a new Exception whose message is
				// str_format filled with args and whose InnerException is the original; for
				// example Loading {0} with a.xml gives Loading a.xml. Nothing is logged, and the
				// format is applied only on failure.
				throw new Exception( string.Format( str_format, args ), e1 );
			}
		}
		
		
		class log_file_info
		{
			/// <summary>
			/// 5 * 1024 * 1024, that is 5,242,880 bytes; the log is rotated once it is larger.
			/// </summary>
			public int maximum_size = 5 * 0x400 * 0x400;
			/// <summary>
			/// 200 * 1024 * 1024, that is 209,715,200 bytes of backups before the oldest half is
			/// pruned.
			/// </summary>
			public int maximum_copies_size = 200 * 0x400 * 0x400;
			
			/// <summary>
			/// Starts at 1, so the first rotation of a path in this process keeps backups even if
			/// no error was written.
			/// </summary>
			public int errors_flag = 1;
			
		}
		
		//
		// Список возможных режимов вывода сообщения.
		//
		public enum message_modes : long
		{
			//
			// Журнал событий.
			//
			MM_EVENT_LOG = 0x01,
			
			//
			// Окно сообщений.
			//
			MM_MESSAGE_BOX = 0x02,
			
			//
			// Добавить к сообщению отладочную информацию.
			//
			MM_SHOW_DIAGNOSTICS = 0x04,
			
			//
			// Текстовый файл.
			//
			MM_TEXT_FILE = 0x08,
		};
		
		
		//
		// Список возможных типов событий.
		//
		public enum message_types : long
		{
			/// <summary>
			/// Values rise with importance, which the &lt; comparisons against verbatim_level rely
			/// on.
			/// </summary>
			MT_INFO = 0,
			MT_DATA_FLOW = 1,
			MT_EVENT = 2,
			MT_WARNING = 3,
			MT_ERROR = 4
		}
		
	}
}
