/*
 * Makes threads that wait for the inherited current_mutex take it in the order they arrive, by
 * chaining ManualResetEvents. Each arriving thread swaps in a fresh unset event under lock and
 * waits on the event left by the thread before it. It then takes current_mutex and sets its own
 * event, so the next thread in line can go on to current_mutex. The first event starts set, so the
 * first caller passes at once.
 */
using System.Threading;

namespace bravevex
{
 public class fifo_mutex : mutex
  {
    private ManualResetEvent current_event;
    private int owner_thread_id;

    public fifo_mutex()
     : base()
     {
     current_event = new ManualResetEvent(true);
     owner_thread_id = 0;
     } // fifo_mutex()

    public override bool WaitOne()
     {
      bool owned;
      bool signaled;
      ManualResetEvent new_event = null;
      ManualResetEvent waited_event = null;
      int this_thread_id =  Thread.CurrentThread.ManagedThreadId;

      try // waited_event
         {
          lock(this)
           {
            // A thread already recorded as owner tries current_mutex without waiting; if that
            // fails, it joins the queue like any other thread.
            if(this_thread_id == owner_thread_id)
             {                            
                 owned = current_mutex.WaitOne(0,false);
      	     }
             else 
      	     {
              owned = false;
             }
    	      if(!owned)
             {
              waited_event = current_event;
              current_event = new ManualResetEvent(false);
              new_event = current_event;
             }
      	   } // lock (this)

        if(!owned)
         {
          signaled = waited_event.WaitOne();
          // Only this thread waits on the event, and it has been set: it is done with.
          waited_event.Close();
          if(signaled)
             {
              current_mutex.WaitOne();
              lock(this)
                {
                 owner_thread_id = this_thread_id;
    	   	   } // lock
             } // { signaled
          } // if (!owned)
    } // waited_event
    finally
     {
      if(new_event != null) 
       {
        new_event.Set();
    	 }
     }
     return true;
    } // WaitOne
  } // fifo_mutex
} // ns
