/*
 * Serves one named pipe in message mode and writes fixed-size messages to whichever client
 * connects. init stores the pipe name and message size and opens the server stream. Opening starts
 * wait_for_connection through a delegate's BeginInvoke; that call blocks until a client connects
 * and then records finished. write reads this status to decide whether to pause, rebuild the pipe
 * after a client has gone, or just try the write, and it tries up to three times.
 */
using System;
using System.Diagnostics;

using System.IO;
using System.IO.Pipes;

using System.Threading;

namespace bravevex
{
    public class named_pipe_writer
    {
        private string pipe_name;
        private int message_size;
        NamedPipeServerStream stream;
        BinaryWriter writer;

        enum wait_connection_statuses { not_started, started, started_waited, finished};
        wait_connection_statuses wait_connection_status;

        private wait_connection_statuses connection_waiting_status
        {
            get
            {
                return wait_connection_status;
            }
            set
            {
                lock (this)
                {
                    // Only forward moves (not_started, started, started_waited, finished) and
                    // resets to not_started are kept, so a started_waited set by write cannot
                    // overwrite a finished set by the waiting thread.
                    if(value > wait_connection_status || value == wait_connection_statuses.not_started)
                        wait_connection_status = value;
   
                }
            }
        }
        public named_pipe_writer()
        {
            connection_waiting_status = wait_connection_statuses.not_started;
        }
        /// <summary>
        /// Disposes the stream if the object is collected without close having been called.
        /// </summary>
        ~named_pipe_writer()
        {
            close();
        }

        public void init(string str_new_pipe_name, int i_new_message_size)
        {
            pipe_name = str_new_pipe_name;
            message_size = i_new_message_size;
            open();
        }
        private void open()
        {
            // A single server instance, both directions and asynchronous I/O, with the in and out
            // buffers both sized to message_size.
            stream = new NamedPipeServerStream(
                                            pipe_name,
                                            PipeDirection.InOut,
                                            1,
                                            PipeTransmissionMode.Message,
                                            PipeOptions.Asynchronous,
                                            message_size,
                                            message_size);
            writer = new BinaryWriter(stream);
           
            method_invoker_delegate del =
            new method_invoker_delegate(wait_for_connection);
            // Set before the wait is started, so the finished written by the waiting thread always
            // comes after it.
            connection_waiting_status = wait_connection_statuses.started;
            del.BeginInvoke(null, null);
        }
        private void reopen()
        {
            close();
            open();
        }



        public void close()
        {
            if (stream != null)
            {
                stream.Dispose();
                stream = null;
            }
            // The setter allows this drop back from any state.
            connection_waiting_status = wait_connection_statuses.not_started;
        }
        public void write(byte[] buffer)
        {
            int i;
            bool connected_at_start = false;
            try
            {
                for (i = 0; i < 3; i++)
                {
                    Trace.WriteLine("write loop, i =" + i.ToString());
                    if (!stream.IsConnected)
                    {
                        Trace.WriteLine("stream.IsConnected " + stream.IsConnected + ", wait_connection_status " + wait_connection_status);
                        if (i == 0) connected_at_start = false;
                        switch (wait_connection_status)
                        {
                            // Finished but not connected means the client that connected has gone,
                            // so the pipe is rebuilt, a new wait starts and a pause gives a client
                            // time to connect.
                            case wait_connection_statuses.finished:
                                {
                                    reopen();
                                    Thread.Sleep(800);
                                    connection_waiting_status = wait_connection_statuses.started_waited;
                                    break;
                                }
                            // The wait is still running: pause once and mark started_waited, so
                            // later attempts skip this pause and go straight to the write.
                            case wait_connection_statuses.started:
                                {
                                    Thread.Sleep(100);
                                    connection_waiting_status = wait_connection_statuses.started_waited;
                                    break;
                                }
                            default: break;
                        } // switch

                     } // IsConnected 
                     else
                     {
                         Trace.WriteLine("stream.IsConnected " + stream.IsConnected + ", wait_connection_status " + wait_connection_status);
                         if (i == 0) connected_at_start = true;
                         if(i > 0) 
                         {
                             Thread.Sleep(100);
                         }    
                    }
                    try
                    {
                        // Always writes exactly message_size bytes, so buffer must hold at least
                        // that many; a shorter buffer throws ArgumentException, which the catch
                        // below handles.
                        writer.Write(buffer, 0, message_size);
                        break;
                    }
                    catch (SystemException e)
                    {
                        Trace.WriteLine("write Write exception, " + e.Message);
                        // If the pipe was not connected on the first attempt, a failed write is
                        // given up at once; only a pipe connected at the start is retried.
                        if(!connected_at_start ) break;
                    }
                 } // for loop

            }
            catch (InvalidOperationException e)
            {
                Trace.WriteLine("write InvalidOperationException, " + e.Message);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread through BeginInvoke and blocks until a client connects to
        /// the current stream.
        /// </summary>
        private void wait_for_connection()
        {
            Trace.WriteLine("wait_for_connection enter");
            stream.WaitForConnection();
            connection_waiting_status = wait_connection_statuses.finished;
            Trace.WriteLine("wait_for_connection exit");
        }
    }
}
