/*
 * Matches incoming messages against a template within a transaction window guarded by a Mutex.
 * add_message timestamps and numbers each message, drops those older than timeout, and signals an
 * AutoResetEvent. wait_event scans for a match and, if none is found, waits on that event until
 * its own deadline, but only when it can take the mutex at once. Only messages timestamped at or
 * after the start of the outermost begin_transaction are considered, and each message is tested
 * against a template at most once. Subclasses decide what matches by overriding check_data.
 */
using System;
using System.Collections;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Remoting;
using System.Threading;

namespace bravevex
{
 public class transactor
  {
    /// <summary>
    /// One queued item: when it was added, whether a check_events call has looked at it (received)
    /// and whether it matched (accepted).
    /// </summary>
    private struct message
     {
      public object data;
      public DateTime time;
      public bool received;
      public bool accepted;
      public long number; // sequential number, 1 ... long.MaxValue
      
      public message(object new_data_obj )
       {
        time = DateTime.Now;
	  data = new_data_obj;
	  received = false;
	  accepted = false;
        number = -1;      
       }
     }

    private ArrayList messages;
    private AutoResetEvent message_event;


    /// <summary>
    /// Typed as object so Interlocked.Exchange can swap in a new Mutex; the mutex property casts it
    /// back.
    /// </summary>
    private Object transaction_mutex;

    private DateTime transaction_start;
    private long transaction_counter;

    private TimeSpan interval;
    private long messages_counter; // sequential number, 1 ... long.MaxValue

    protected log log;

    public transactor()
     {
      log = new log();
      messages = new ArrayList();
      message_event = new AutoResetEvent(false);
      transaction_mutex = new Mutex(false);

      interval = new TimeSpan(0,0,30);
      transaction_start = new DateTime(0);
      transaction_counter = 0;
      messages_counter = 0;
      log.set_time_id(GetType().FullName);
      log.message("Created",log.message_types.MT_INFO);
     } // transactor
     
    public TimeSpan timeout
     {
      get { return interval; }
      set { interval = value; }
     } 

    public void add_message(object new_data_obj)
     {
      log.message("add_message enter",log.message_types.MT_INFO);
      message new_message = new message(new_data_obj);
      lock(messages)
       { 
        // Numbers wrap from long.MaxValue back to 1, so an added message never carries 0 or a
        // negative number.
        if(messages_counter < long.MaxValue) messages_counter++;
	                                else messages_counter = 1;
        new_message.number = messages_counter;
        messages.Add(new_message);        
	  // review takes the same lock again, which Monitor allows on the same thread.
	  review();
        message_event.Set();
       } // lock
     }

    private void review()
     {
      int i;
      // Messages older than now minus timeout (30 seconds by default) are dropped; this happens
      // only when a message is added.
      DateTime interval_time = DateTime.Now - interval;
      lock(messages)
       {
	  for(i=0;i<messages.Count;)
         {
          if(((message)messages[i]).time < interval_time)
	     {
            messages.RemoveAt(i);
	     }
	   else i++;
         }
       } //lock
      }

    public object wait_event(object new_template_obj, TimeSpan ts_new_interval )
     {
      object event_object =  null;
      bool signaled;
      DateTime time_limit = DateTime.Now + ts_new_interval;

      try
       {
        log.message("wait_event enter (transaction_mutex)",log.message_types.MT_INFO);
	  // With a zero timeout, a thread that already holds the mutex from begin_transaction takes it
	  // again at once. If another thread holds it, nothing is checked and null is returned.
	  signaled = mutex.WaitOne(0,false);
        if(signaled)
         {
	      event_object = check_events(new_template_obj);
          if(event_object != null) log.message("message received before waiting",log.message_types.MT_INFO);
          // Each wake-up rescans, and the remaining time is recomputed each turn, so the waits
          // together stay within ts_new_interval.
          while(event_object == null)
           {
            TimeSpan ts = time_limit - DateTime.Now;
	        if(ts.Ticks <= 0) break;
	        // wait
	        signaled = message_event.WaitOne(ts,false);
	        if(signaled) log.message("event signaled",log.message_types.MT_INFO);
		       else log.message("event timeout expired",log.message_types.MT_INFO);
	        // check
            event_object = check_events(new_template_obj);
	        if(event_object != null) log.message("message received after waiting",log.message_types.MT_INFO);
           } // while
         }// if signaled
        } //try   
      
      finally
      {
        try
	   {
            mutex.ReleaseMutex();
            log.message("transaction_mutex released",log.message_types.MT_INFO);
	   }
	  catch
	  {
           log.message("mutex was not owned",log.message_types.MT_WARNING);
	  }
	
     }
      log.message("wait_event exit",log.message_types.MT_INFO);
      return event_object;
     } // wait_event( 

    private object check_events(object new_template_obj )
     {
      int i;
      object event_object = null;
      log.message("check_events",log.message_types.MT_INFO);
      lock(messages)
       {
         // Walks from newest to oldest and stops at the first message older than the transaction
         // start or already received, or at once when no transaction is open. Example: messages 1
         // to 3 arrive after the start; 3 does not match and is marked received, then 2 is
         // checked. After message 4 arrives, a later call checks 4 and stops at 3.
         for(i = messages.Count-1; i >=0; i--)
          {
           message current = (message)messages[i];
		 // time checking
		 if((transaction_start.Ticks == 0)||(current.received)||(current.time < transaction_start)) 
              break; 
		 // checking
	       if(!current.accepted) 
	        {
	         object current_data = current.data;
		     current.received = true;
		     // message is a struct, so each change is written back into the list by index.
		     messages[i] = current;
  		     if(check_data(current_data,new_template_obj))
	           {
	            current.accepted = true;
		        messages[i] = current;
                event_object = current_data;
	          log.message("message accepted, message time: " +
		                  current.time.ToString("yyyy-MM-dd HH:mm:ss ffff ") + current.number.ToString(),
                          log.message_types.MT_DATA_FLOW);

	          break;
 	           } // if accepted
              } // if !accepted
	    } // for
	   } // lock
      return event_object;
	} // check_events

    /// <summary>
    /// Default matching is reference equality on object, so two equal boxed values do not match.
    /// </summary>
    protected virtual bool check_data(object new_data_obj, object new_template_obj)
     {
	 return new_data_obj == new_template_obj;
      } // check_data

    /// <summary>
    /// On timeout, the mutex is replaced by a new one owned by this thread and the transaction goes
    /// on anyway. The outermost call (counter at 0) sets the start time that check_events uses as
    /// its lower bound.
    /// </summary>
    public void begin_transaction(int i_milliseconds_timeout)
     {
      log.message("transaction_mutex " + mutex.SafeWaitHandle.DangerousGetHandle().ToString(),
	                                     log.message_types.MT_INFO);
	bool signaled = mutex.WaitOne(i_milliseconds_timeout,false);
      if(!signaled)
       {
        transaction_mutex_timeout(); 
       }
	if(transaction_counter == 0)
       {
        transaction_start = DateTime.Now;
       }
      transaction_counter++;
      log.message("begin_transaction, counter " + transaction_counter.ToString() + ", " + transaction_start.ToString(),
	                                      log.message_types.MT_INFO);
     } // begin_transaction
   public void end_transaction()
    {
     // The counter never goes below zero; at zero the start time resets to 0 ticks, which makes
     // check_events stop at once.
     if(transaction_counter > 0)
      {
       transaction_counter--;
      }
     if(transaction_counter == 0)
      {
       transaction_start = new DateTime(0);
      } 
     log.message("end_transaction, counter " + transaction_counter.ToString(),
	                                      log.message_types.MT_INFO);
	try
	{
       // ReleaseMutex throws when this thread does not own the mutex; that is caught and logged as
       // a warning.
       mutex.ReleaseMutex();
       log.message("transaction_mutex released",log.message_types.MT_INFO);
	}
	catch
	{
        log.message("mutex was not owned",log.message_types.MT_WARNING);
	}
    } // end_transaction()

    /// <summary>
    /// Reads transaction_mutex on each access, so after a timeout callers get the replacement.
    /// </summary>
    public Mutex mutex
    { 
     get { return (Mutex)transaction_mutex;}
    } // ref to transaction_mutex

    private void transaction_mutex_timeout()
     {
      log.message("transaction mutex timeout",log.message_types.MT_ERROR);
      Mutex new_mutex = new Mutex(true);
      Interlocked.Exchange(ref transaction_mutex,new_mutex);
     }
  } // transactor       

public class abstract_data_transactor: transactor
   {
    public abstract_data_transactor()
	: base()
	{
       } // abstract_data_transactor() 
    /// <summary>
    /// Expects abstract_data as data and a string as template, and matches when the template occurs
    /// anywhere in data.name; for example "temp" matches "cpu_temp". Other types throw
    /// InvalidCastException.
    /// </summary>
    protected override bool check_data(object new_data_obj, object new_template_obj)
     {
	  int i;
	  bool b = false;
        abstract_data data =(abstract_data)new_data_obj;
	  string s_template =(string)new_template_obj;
	  i = data.name.IndexOf(s_template);
	  if(i > -1) b = true;
	  log.message("check_data: " + data.name,log.message_types.MT_INFO);
	  return b;
       } // check_data  
   } // abstract_data_transactor           
} // ns
