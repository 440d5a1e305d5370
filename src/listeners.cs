/*
 * Reads fixed-size binary messages from a named pipe on the local machine and passes each one to a
 * virtual hook and then to subscribers. init stores the size, allocates one shared buffer, opens
 * the client stream and starts listen on a background thread through the delegate's BeginInvoke.
 * listen connects, then loops reading exactly message_size bytes; a short or failed read drops the
 * stream, recreates it and reconnects. close sets the volatile flag that stops both loops and
 * disposes the stream, and the finalizer calls close as well.
 */
using System;
using System.Threading;
using System.IO;
using System.IO.Pipes;
using System.Security.Principal;


namespace bravevex
{
    /// <summary>
    /// класс описывает функции создания - слушателя канала связи - именованного канала,
    /// передачи от него сообщения делегату
    /// </summary>
    /// 
    public class named_pipe_listener
    {
        #region поля
        // буфер сообщения
        private byte[] buffer;
        // имя канала связи
        private string pipe_name;
        // размер буфера сообщения
        private int message_size;
        // экземпляр именованного канала
        private NamedPipeClientStream stream;
        // binary ридер для канала связи
        private BinaryReader reader;
        // канал закрыт вызывающим - прослушивание завершается
        private volatile bool bool_closed;
        #endregion
        #region события

        /// <summary> делегат, оборабатывающий полученное сообщение </summary>
        public event message_received_delegate message_received;
        /// <summary> делегат, оборабатывающий полученное сообщение </summary>
        public event method_invoker_delegate data_received;

        #endregion

        #region функции обработки сообщения
        protected virtual void message(byte[] bytes_buffer)
        {

        }
        protected void data_event()
        {
            if (data_received != null)
            {                
                data_received();
            }                            
        }

        #endregion
        #region инициализация/освобождение памяти
        ~named_pipe_listener()
        {
            close();
        }
        // инициализируем канал
        public void init(string str_new_pipe_name, int i_new_message_size)
        {
            method_invoker_delegate mid = new method_invoker_delegate(listen);
            message_size = i_new_message_size;
            buffer = new byte[i_new_message_size];
            pipe_name = str_new_pipe_name;
            bool_closed = false;
            init();
            // The delegate runs listen asynchronously, so init returns at once; the stream must
            // already exist because listen uses it straight away.
            mid.BeginInvoke(null, null);
        }
        private void init()
        {
            stream = new NamedPipeClientStream(".", pipe_name, 
                    PipeDirection.In, PipeOptions.None);
               
            reader =
            new BinaryReader(stream);
        }
        private void reinit()
        {
            if (stream != null)
            {
                stream.Dispose();
            }
            init();
        }
        public void close()
        {
            // The flag is set before disposing, so the listening loops see it and stop.
            bool_closed = true;
            if (stream != null)
            {
                stream.Dispose();
                stream = null;
            }
        }

        #endregion
        #region основная функция

        private void listen()
        {
            connect();
            while (!bool_closed)
            {
                int i_count = 0;
                try
                {
                    i_count = reader.Read(buffer, 0, message_size);    
                }
                catch(Exception)
                {
                }                
                
                // Anything but a full message is treated as a broken connection, including 0 bytes
                // at the end of the stream and an exception swallowed above.
                if (i_count == message_size)
                {                    
                    // The same buffer is reused for every read, so handlers that keep the bytes
                    // must copy them before returning.
                    message(buffer);
                    if (message_received != null)
                    {
                        message_received(buffer);
                    }
                }
                else
                {
                    reinit();
                    connect();
                }
            }
        }
        // функция коннекта к именному каналу
        private void connect()
        {
            bool bool_connected = false;
            while (!bool_connected && !bool_closed)
            {
                // Waits one second before every attempt, then tries to connect with a 10 ms
                // timeout; a timeout only retries, while any other error recreates the stream
                // first.
                Thread.Sleep(1000);
                try
                {
                    bool_connected = true;
                    stream.Connect(10);
                }
                catch (TimeoutException)
                {                    
                    bool_connected = false;
                    continue;
                }
                catch (Exception)
                {                    
                    reinit();
                    bool_connected = false;
                }
            }
        }
        #endregion
    }
}
