/*
 * Exercises the threading helpers with real threads, sleeps and timeouts. The wait handle modes
 * and the fifo and plain mutexes are checked, and the transactors take only matching messages
 * posted during a transaction. Further tests cover files_list holding files open, a named-pipe
 * listener reading fixed-size messages, and button_blocker keeping a button disabled until an
 * asynchronous call ends. Timing rests on short sleeps and on polling helpers capped at about five
 * seconds, so slow machines may need longer pauses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace bravevex.tests
{
    public class threads_tests
    {
        // Starts a thread that waits on the handle and counts itself in when woken.
        static Thread waiter(event_wait_handle handle, int[] woken)
        {
            // The 5-second timeout keeps the test from hanging if the handle is never set, and a
            // waiter that times out is not counted.
            Thread thread = new Thread(() => { if (handle.WaitOne(5000, false)) Interlocked.Increment(ref woken[0]); });
            thread.Start();
            return thread;
        }

        static void wait_for(Func<bool> condition)
        {
            // Polls every 50 ms for at most 100 tries, about 5 seconds, and returns quietly either
            // way, leaving the caller's assertion to report a timeout.
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(50);
        }

        [Fact]
        public void event_wait_handle_wakes_waiters_as_its_mode_says()
        {
            int[] woken = { 0 };
            event_wait_handle auto = new event_wait_handle(false, event_wait_handle.modes.auto);
            Thread first = waiter(auto, woken), second = waiter(auto, woken);
            // The pause lets both waiters block before Set, so the test sees how many waiters a
            // single Set releases.
            Thread.Sleep(200);
            Assert.True(auto.Set());
            wait_for(() => woken[0] == 1);
            // A further pause gives a second waiter time to wake if auto mode released more than
            // one, and the count must still be 1.
            Thread.Sleep(200);
            Assert.Equal(1, woken[0]);
            // The second Set releases the remaining waiter, so both Joins return and the count
            // reaches 2.
            auto.Set();
            first.Join();
            second.Join();
            Assert.Equal(2, woken[0]);

            woken[0] = 0;
            event_wait_handle manual = new event_wait_handle(false, event_wait_handle.modes.manual);
            first = waiter(manual, woken);
            second = waiter(manual, woken);
            Thread.Sleep(200);
            manual.Set();
            first.Join();
            second.Join();
            Assert.Equal(2, woken[0]);
            // In manual mode the handle stays signalled after releasing both waiters, until Reset
            // clears it.
            Assert.True(manual.WaitOne(0, false));
            manual.Reset();
            Assert.False(manual.WaitOne(0, false));

            // Mono does not release waiters of a manual-reset event that is set and reset at once.
            event_wait_handle auto_all = new event_wait_handle(false, event_wait_handle.modes.auto_all);
            Assert.True(auto_all.Set());
            // With no waiter, auto_all is expected to be unsignalled right after Set, unlike the
            // manual handle above.
            Assert.False(auto_all.WaitOne(0, false));
        }

        [Fact]
        public void fifo_mutex_grants_in_arrival_order()
        {
            fifo_mutex fifo = new fifo_mutex();
            List<int> order = new List<int>();
            // The main thread takes the mutex first, so every worker queues behind it.
            fifo.WaitOne();
            List<Thread> threads = new List<Thread>();
            for (int i = 0; i < 3; i++)
            {
                int number = i;
                Thread thread = new Thread(() => { fifo.WaitOne(); order.Add(number); fifo.ReleaseMutex(); });
                thread.Start();
                threads.Add(thread);
                // The 100 ms gap between starts fixes the order in which workers reach WaitOne,
                // which is the order 0, 1, 2 the assertion expects.
                Thread.Sleep(100);
            }
            Assert.Empty(order);
            fifo.ReleaseMutex();
            threads.ForEach(t => t.Join());
            Assert.Equal(new int[] { 0, 1, 2 }, order);

            // The plain mutex is checked only for exclusion: another thread must block while the
            // main thread holds it.
            mutex plain = new mutex();
            plain.WaitOne();
            bool taken = false;
            Thread other = new Thread(() => { plain.WaitOne(); taken = true; plain.ReleaseMutex(); });
            other.Start();
            Thread.Sleep(200);
            Assert.False(taken);
            plain.ReleaseMutex();
            other.Join();
            Assert.True(taken);
        }

        static void post_later(transactor target, params object[] messages)
        {
            // Each message is added 150 ms after the previous one on a separate thread, so
            // wait_event is already waiting when they arrive and sees them in order.
            new Thread(() =>
            {
                foreach (object message in messages)
                {
                    Thread.Sleep(150);
                    target.add_message(message);
                }
            }).Start();
        }

        static abstract_data named(string str_name)
        {
            abstract_data data = new abstract_data();
            data.name = str_name;
            return data;
        }

        [Fact]
        public void abstract_data_transactor_takes_the_matching_message_in_a_transaction()
        {
            abstract_data_transactor transactor = new abstract_data_transactor();
            transactor.begin_transaction(1000);
            abstract_data reply = named("reply_ok");
            post_later(transactor, named("noise"), reply);
            // The key "reply" is expected to select reply_ok and pass over noise, and the same
            // object is returned.
            Assert.Same(reply, transactor.wait_event("reply", TimeSpan.FromSeconds(5)));
            // Nothing new matches before the time runs out.
            Assert.Null(transactor.wait_event("reply", TimeSpan.FromMilliseconds(300)));
            transactor.end_transaction();

            // Outside a transaction no message is taken.
            transactor.add_message(named("reply_late"));
            Assert.Null(transactor.wait_event("reply", TimeSpan.FromMilliseconds(300)));
        }

        static XmlDocument secom(string str_name)
        {
            XmlDocument document = new XmlDocument();
            // Builds the smallest SECOM_MSG document whose Header/MessageName holds the given
            // name, the element this test relies on for matching.
            document.LoadXml("<SECOM_MSG><Header><MessageName>" + str_name + "</MessageName></Header></SECOM_MSG>");
            return document;
        }

        [Fact]
        public void xml_document_transactor_matches_message_names()
        {
            xml_document_transactor transactor = new xml_document_transactor();
            transactor.begin_transaction(1000);
            XmlDocument ack = secom("Ack");
            post_later(transactor, secom("Other"), ack);
            // Either name in the array is enough: Other is passed over and the Ack document itself
            // is returned.
            Assert.Same(ack, transactor.wait_event(new string[] { "Nack", "Ack" }, TimeSpan.FromSeconds(5)));
            transactor.end_transaction();
        }

        [Fact]
        public void files_list_holds_files_until_closed()
        {
            string folder = tools.create_temporary_directory();
            string first = Path.Combine(folder, "a"), second = Path.Combine(folder, "b");
            File.WriteAllText(first, "a");
            File.WriteAllText(second, "b");

            files_list holder = new files_list();
            // open returns null when every path was opened, otherwise the path that could not be
            // opened.
            Assert.Null(holder.open(0, new string[] { first, second }));
            Assert.NotNull(holder[first]);
            files_list other = new files_list();
            // A second files_list cannot open a file the first still holds, so that held path
            // comes back.
            Assert.Equal(second, other.open(0, new string[] { second }));

            holder.close(second);
            // Closing one path frees only that file, letting the other list open it.
            Assert.Null(other.open(0, new string[] { second }));
            // close with no argument frees every file this list holds.
            other.close();

            // A missing file gives its path back and frees the files already opened.
            string missing = Path.Combine(folder, "missing");
            Assert.Equal(missing, other.open(0, new string[] { second, missing }));
            // Since other released second when missing failed, holder can open it again.
            Assert.Null(holder.open(0, new string[] { second }));
            holder.close();
        }

        [Fact]
        public void named_pipe_listener_receives_fixed_size_messages()
        {
            // A random pipe name keeps repeated or parallel runs from meeting another test's
            // server.
            string name = "bravevex_" + Guid.NewGuid().ToString("N");
            List<string> received = new List<string>();
            using (NamedPipeServerStream server = new NamedPipeServerStream(name, PipeDirection.Out, 1, PipeTransmissionMode.Byte))
            {
                named_pipe_listener listener = new named_pipe_listener();
                listener.message_received += bytes => { lock (received) received.Add(System.Text.Encoding.ASCII.GetString(bytes)); };
                // init takes the pipe name and a message size of 4 bytes, so each four-byte write
                // arrives as one message.
                listener.init(name, 4);
                server.WaitForConnection();
                server.Write(System.Text.Encoding.ASCII.GetBytes("ping"), 0, 4);
                server.Write(System.Text.Encoding.ASCII.GetBytes("pong"), 0, 4);
                server.Flush();
                // received is locked here and in the handler because it may be filled on another
                // thread.
                wait_for(() => { lock (received) return received.Count == 2; });
                listener.close();
            }
            Assert.Equal(new string[] { "ping", "pong" }, received);
            // Once closed, the listener does not connect again.
            using (NamedPipeServerStream server = new NamedPipeServerStream(name, PipeDirection.Out, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                Assert.False(server.BeginWaitForConnection(null, null).AsyncWaitHandle.WaitOne(3000));
        }

        [Fact]
        public void button_blocker_disables_the_button_until_the_call_ends()
        {
            Form form = null;
            Button button = null;
            ManualResetEvent shown = new ManualResetEvent(false);
            // The form runs its own message loop on an STA thread, as Windows Forms requires, and
            // shown is set once the form is displayed.
            Thread ui = new Thread(() =>
            {
                form = new Form();
                button = new Button();
                form.Controls.Add(button);
                form.Shown += (sender, e) => shown.Set();
                Application.Run(form);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            Assert.True(shown.WaitOne(20000));
            // Button state is read through Invoke because the control belongs to the UI thread.
            Func<bool> enabled = () => (bool)button.Invoke(new Func<bool>(() => button.Enabled));

            button_blocker blocker = new button_blocker(button);
            // Creating the blocker should disable the button, and the change may reach the UI
            // thread later, hence the polling.
            wait_for(() => !enabled());
            Assert.False(enabled());

            ManualResetEvent release = new ManualResetEvent(false);
            Func<int, bool> work = ms => release.WaitOne(ms);
            // The blocker is passed as async state with activate_button as callback, so the button
            // comes back only when work ends, which here happens when release is set.
            work.BeginInvoke(10000, button_blocker.activate_button, blocker);
            Thread.Sleep(300);
            Assert.False(enabled());
            release.Set();
            wait_for(enabled);
            Assert.True(enabled());
            // Closing the form ends Application.Run, letting the UI thread be joined.
            form.Invoke(new MethodInvoker(form.Close));
            ui.Join();
        }
    }
}
