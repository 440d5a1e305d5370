/*
 * Wraps an unnamed Mutex that is not owned at creation, exposing wait and release and, to
 * subclasses, the Mutex itself.
 */
using System.Threading;

namespace bravevex
{
	public class mutex
	{
		Mutex main_mutex;
		
		public mutex()
		{
			this.main_mutex = new Mutex();
		}
		
		public virtual bool WaitOne()
		{
			return this.main_mutex.WaitOne();
		}
		
		public virtual void ReleaseMutex()
		{
			this.main_mutex.ReleaseMutex();
		}

		protected Mutex current_mutex
		{
			get { return this.main_mutex; }
		}
	}
}
