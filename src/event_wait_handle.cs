/*
 * Wraps an EventWaitHandle whose signalling is chosen by a modes value: auto releases one waiter
 * and resets itself, manual stays signalled until Reset, and auto_all pulses the event by setting
 * and resetting it under a lock. The constructor picks the reset mode, Set applies the per-mode
 * behaviour, and the wait methods pass straight through to the handle.
 */
using System.Threading;

namespace bravevex
{
	public class event_wait_handle
	{
		// Объект события.
		EventWaitHandle handle;
		
		// Режим работы.
		modes mode;
		
		
		public event_wait_handle(bool bool_initial_state, modes modes_new_obj)
		{
			mode = modes_new_obj;
			
			// auto_all shares the manual-reset handle with manual, and the two differ only in Set;
			// a value outside the enum leaves handle null.
			switch (mode)
			{
				case modes.auto:
					handle = new EventWaitHandle( bool_initial_state, EventResetMode.AutoReset );
					break;
				case modes.auto_all:
				case modes.manual:
					handle = new EventWaitHandle( bool_initial_state, EventResetMode.ManualReset);
					break;
				default:
					break;
			}
		}
		
		//
		// Освободить объект.
		//
		public virtual void Close()
		{
			handle.Close();
		}
		
		//
		// Переводит событие в несигнальное состояние.
		//
		public bool Reset()
		{
			bool return_value;
			
			lock( this )
			{
				// Set and Reset lock the same object, so a Reset cannot fall between the set and
				// the reset of an auto_all pulse.
				return_value = handle.Reset();
			}
			
			return return_value;
		}
		
		//
		// Побудить ожидающие события.
		//
		public bool Set()
		{
			bool return_value = false;
			
			switch (mode)
			{
				case modes.auto:
				case modes.manual:
						
					lock( this )
					{
						return_value = handle.Set();
					}
					
					break;
					
				case modes.auto_all:
					
					lock( this )
					{
						// The result is true only when both the set and the following reset
						// succeed; afterwards the event is non-signalled again, so threads that
						// start waiting later block.
						return_value = handle.Set();

						if(return_value)
							return_value = handle.Reset();
					}
					
					break;
			}

			return return_value;
		}
		
		//
		// Определяет, сигнализируется ли текущее событие WaitHandle.
		// Заблокирует выполнение текущего потока, пока текущее событие WaitHandle не получит сигнал.
		//
		public virtual bool WaitOne()
		{
			bool return_value;
			
			// Waits without the lock, so a blocked waiter does not hold up Set or Reset.
			return_value = handle.WaitOne();
			
			return return_value;
		}

		//
		// Былокирует текущий поток, пока текущий экземпляр не получит сигнал,
		//	используя значение 32-разрядной целого числа со знаком в качестве указателя времени ожидания (в миллисекундах) и определяя, выйти ли из области синхронизации перед тем, как блокировать поток.
		//
		public virtual bool WaitOne( int millisecondsTimeout, bool exitContext)
		{
			bool return_value;
			
			return_value = handle.WaitOne(millisecondsTimeout, exitContext);
			
			return return_value;
		}
		
		//
		// Режимы работы.
		//
		public enum modes : int
		{
			//
			// Какой-либо из ожидающих потоков получит сигнал при установки сигнала событию, блокировка
			//	при этом будет автоматически сброшена.
			//
			auto = 1,
			
			//
			// Все ожидающие потоки будут автоматически разблокированы при установке сигнала событию.
			//
			auto_all,
			
			//
			// Все ожидающие потоки будут разблокированы при установке сигнала событию.
			// Блокировка будет сброшена только вручную.
			//
			manual,
		}
	}
}
