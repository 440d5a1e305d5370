/*
 * Runs SQL text against a database through ODBC, retrying each operation up to ten times:
 * fill_dataset loads query results into a caller's DataSet, execute runs a statement that returns
 * no rows, and execute_scalar returns a single value. Each call builds its own connection and
 * command from connection_string through the three virtual factory methods, so a subclass can swap
 * in another ADO.NET provider and keep the same retry and logging loop. ODBC errors are retried
 * only when is_busy_error classes them as transient, while any other exception is retried until
 * the attempts run out. Every failure is logged with the query text, and notify separately fires
 * the writer_notification event to each subscriber asynchronously.
 */
using System;
using System.Data.Odbc;
using System.Data;
namespace bravevex
{
    public class database_provider  
    {
        /// <summary>
        /// Subscribers are called by notify, one asynchronous call per handler, and receive
        /// whatever object the caller of notify passes in.
        /// </summary>
        public event writer_notification_delegate writer_notification;
        public delegate void writer_notification_delegate(object obj_writer);
        private string database_connection_string;
        /// <summary>
        /// Protected so subclasses log through the same instance, which the constructor tags with
        /// the runtime type name.
        /// </summary>
        protected log log;
        /// <summary>
        /// Upper bound on tries per call; it is set to 10 in the constructor and not changed
        /// anywhere here, so each operation runs at most ten times.
        /// </summary>
        private int attempts_number;
        // Конструкторы и деструкторы
        public database_provider()
        {
            log = new log();
            log.set_time_id(this.GetType().FullName);
            log.message("Created", log.message_types.MT_INFO);
            attempts_number = 10;
        }
        // Свойства
        public string connection_string
        {
            get
            {
                return database_connection_string;
            }
            set
            {
                database_connection_string = value;
            }
        }
        // Методы
        virtual protected IDbConnection get_new_connection()
        {
            return new OdbcConnection();
        }
        virtual protected IDbDataAdapter get_new_adapter()
        {
            return new OdbcDataAdapter();
        }
        virtual protected IDbCommand get_new_command()
        {
            return new OdbcCommand();
        }
        /// <summary>
        /// Fills and returns the same DataSet the caller passed in. The connection is never opened
        /// here, because the adapter's Fill opens a closed connection itself and closes it again
        /// afterwards.
        /// </summary>
        public DataSet fill_dataset(DataSet dataset_new_obj, string str_new_query)
        {
            int i, j;
            string se_error;
            IDbConnection db_connection_obj = get_new_connection();
            db_connection_obj.ConnectionString = database_connection_string;
            IDbDataAdapter db_adapter_obj = get_new_adapter();
            db_adapter_obj.SelectCommand = get_new_command();
            db_adapter_obj.SelectCommand.CommandText = str_new_query;
            db_adapter_obj.SelectCommand.Connection = db_connection_obj;
            // With ten attempts, i runs from 0 to 9; a success leaves the loop at once, and a
            // success with i > 0 is logged as a warning naming the attempt number.
            for (i = 0; i < attempts_number; i++)
            {
                try
                {
                    db_adapter_obj.Fill(dataset_new_obj);
                    if (i > 0)
                        log.message("repeat of executing the db_adapter_obj.Fill: \n\r" + db_adapter_obj.SelectCommand.CommandText 
                            + "\n\r attempt number: " + i.ToString(), log.message_types.MT_WARNING);
                    break;
                }
                catch (OdbcException se)
                {
                    se_error = "";
                    // Joins every ODBC error record in the exception, since one exception can
                    // carry several driver messages.
                    for (j = 0; j < se.Errors.Count; j++)
                    {
                        se_error = se_error +
                        "Index #" + j +
                        ", Message: " + se.Errors[j].Message +
                        ", NativeError: " + se.Errors[j].NativeError +
                        "\n\rSource: " + se.Errors[j].Source +
                        ", SQL: " + se.Errors[j].SQLState +
                        "\n\r";
                    }
                    log.message(
                        "error " + se.Message + "\n\r" + 
                        se_error + 
                        "\n\r while executing db_adapter_obj.Fill: \n\r"+
                        db_adapter_obj.SelectCommand.CommandText +
                        "\n\r attempt number: " + i.ToString(), log.message_types.MT_ERROR);
                    // Rethrows at once for a non-transient ODBC error or on the last attempt (i =
                    // 9); the bare throw keeps the original stack trace.
                    if ((i >= attempts_number - 1) || (!is_busy_error(se)))
                        throw;
                    // Back-off grows linearly: the first retry waits 0 ms, then 20, 40 and so on,
                    // up to 160 ms before the tenth try, for 720 ms in total.
                    System.Threading.Thread.Sleep(i * 20);
                }
                catch (Exception e)
                {
                    log.message(
                        "error " + e.Message +
                        "\n\r while executing db_adapter_obj.Fill: \n\r" +
                        db_adapter_obj.SelectCommand.CommandText +
                        "\n\r attempt number: " + i.ToString(), log.message_types.MT_ERROR);
                    // Non-ODBC exceptions are retried whatever their kind, until the attempts run
                    // out.
                    if (i >= attempts_number - 1)
                        throw;
                    System.Threading.Thread.Sleep(i * 20);
                }
            }
            return dataset_new_obj;
        }
        /// <summary>
        /// Opens the connection once before the loop and reuses it across retries, because
        /// ExecuteNonQuery needs an open connection. Open sits outside the try, so a failure to
        /// open is neither retried nor logged here.
        /// </summary>
        public void execute(string str_new_query)
        {
            int i, j;
            string se_error;
            IDbConnection db_connection_obj = get_new_connection();
            db_connection_obj.ConnectionString = database_connection_string;
            IDbCommand db_command_obj = get_new_command();
            db_command_obj.CommandText = str_new_query;
            db_command_obj.Connection = db_connection_obj;
            db_command_obj.Connection.Open();
            for (i = 0; i < attempts_number; i++)
            {
                try
                {
                    db_command_obj.ExecuteNonQuery();
                    if (i > 0)
                        log.message("repeat of executing db_command_obj.ExecuteNonQuery: \n\r" + db_command_obj.CommandText
                            + "\n\r attempt number: " + i.ToString(), log.message_types.MT_WARNING);
                    break;
                }
                catch (OdbcException se)
                {
                    se_error = "";
                    for (j = 0; j < se.Errors.Count; j++)
                    {
                        se_error = se_error +
                        "Index #" + j +
                        "\n\rMessage: " + se.Errors[j].Message +
                        "\n\rNativeError: " + se.Errors[j].NativeError +
                        "\n\rSource: " + se.Errors[j].Source +
                        "\n\rSQL: " + se.Errors[j].SQLState +
                        "\n\r";
                    }
                    log.message(
                        "error " + se.Message + "\n\r" + 
                        se_error +
                        "\n\r while executing db_command_obj.ExecuteNonQuery: \n\r" +
                        db_command_obj.CommandText +
                        "\n\r attempt number: " + i.ToString(), log.message_types.MT_ERROR);
                    // Closes the connection before rethrowing, because the Close after the loop is
                    // skipped when an exception leaves the method.
                    if ((i >= attempts_number - 1) || (!is_busy_error(se)))
                    {
                        db_connection_obj.Close();
                        throw;
                    }
                    // Waits i * 10 ms, half the fill_dataset delay: 0, 10, and so on up to 80 ms,
                    // for 360 ms in total.
                    System.Threading.Thread.Sleep(i * 10);
                }
                catch (Exception e)
                {
                    log.message(
                        "error " + e.Message +
                        "\n\r while executing db_command_obj.ExecuteNonQuery: \n\r" +
                        db_command_obj.CommandText +
                        "\n\r attempt number: " + i.ToString(), log.message_types.MT_ERROR);
                    if (i >= attempts_number - 1)
                    {
                        db_connection_obj.Close();
                        throw;
                    }
                    System.Threading.Thread.Sleep(i * 10);
                }
            }
            // An error that is rethrown has closed the connection before.
            db_connection_obj.Close();
        }
        /// <summary>
        /// Starts each subscriber separately with BeginInvoke, so handlers run asynchronously and
        /// the caller does not wait for them. An exception raised while starting one handler is
        /// logged, and the remaining handlers are still started.
        /// </summary>
        public void notify(object obj_writer)
        {
            if (writer_notification != null)
                foreach (writer_notification_delegate eh_method in writer_notification.GetInvocationList())
                {
                    try
                    {
                       eh_method.BeginInvoke(obj_writer, null, null);
                    }
                    catch (Exception e)
                    {
                        log.message(e);
                    }
                }
        }
        /// <summary>
        /// Uses the same open-once, retry, close pattern as execute. The loop either breaks with
        /// ret set by a successful ExecuteScalar or leaves by a rethrow, so the returned value
        /// always comes from the successful attempt.
        /// </summary>
        public object execute_scalar(string str_new_query)
        {
            int i, j;
            object ret = null;
            string se_error;
            IDbConnection db_connection_obj = get_new_connection();
            db_connection_obj.ConnectionString = database_connection_string;
            IDbCommand db_command_obj = get_new_command();
            db_command_obj.CommandText = str_new_query;
            db_command_obj.Connection = db_connection_obj;
            db_command_obj.Connection.Open();
            for (i = 0; i < attempts_number; i++)
            {
                try
                {
                    ret = db_command_obj.ExecuteScalar();
                    if (i > 0)
                        log.message("repeat of executing db_command_obj.ExecuteScalar: \n\r" + db_command_obj.CommandText
                            + "\n\r attempt number: " + i.ToString(), log.message_types.MT_WARNING);
                    break;
                }
                catch (OdbcException se)
                {
                    se_error = "";
                    for (j = 0; j < se.Errors.Count; j++)
                    {
                        se_error = se_error +
                          "Index #" + j +
                          "\n\rMessage: " + se.Errors[j].Message +
                          "\n\rNativeError: " + se.Errors[j].NativeError +
                          "\n\rSource: " + se.Errors[j].Source +
                          "\n\rSQL: " + se.Errors[j].SQLState +
                          "\n\r";
                    }
                    log.message(
                        "error " + se.Message + "\n\r" + 
                        se_error +
                        "\n\r while executing db_command_obj.ExecuteScalar: \n\r" +
                        db_command_obj.CommandText, log.message_types.MT_ERROR);
                    if ((i >= attempts_number - 1) || (!is_busy_error(se)))
                    {
                        db_connection_obj.Close();
                        throw;
                    }
                    System.Threading.Thread.Sleep(i * 10);
                }
                catch (Exception e)
                {
                    log.message(
                        "error " + e.Message +
                        "\n\r while executing db_command_obj.ExecuteScalar: \n\r" +
                        db_command_obj.CommandText +
                        "\n\r attempt number: " + i.ToString(), log.message_types.MT_ERROR);
                    if (i >= attempts_number - 1)
                    {
                        db_connection_obj.Close();
                        throw;
                    }
                    System.Threading.Thread.Sleep(i * 10);
                }
            }
            db_connection_obj.Close();
            return ret;
        }
        /// <summary>
        /// Counts an ODBC exception as transient only when its first error record has SQLSTATE
        /// 40001 (serialization failure) or HYT00 (timeout expired); an exception with no error
        /// records is never retried.
        /// </summary>
        private bool is_busy_error(OdbcException se)
        {
            bool ret = false;
            if (se.Errors.Count > 0)
                if ((se.Errors[0].SQLState == "40001") || (se.Errors[0].SQLState == "HYT00"))
                    ret = true;
            return ret;
        }
    }
}
