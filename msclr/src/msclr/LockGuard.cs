/*
 * Wraps Monitor around one lock object and remembers whether this guard holds it, so Dispose
 * releases it at the end of a using block. The Lock overloads throw ApplicationException on
 * timeout, while TryLock returns false. Each of them does nothing when the guard already holds the
 * lock, so one Unlock releases it however many lock calls came before.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace msclr {
	internal class LockGuard : IDisposable {
		object lockObject;
		/// <summary>
		/// Tracks this guard only, not which thread owns the lock.
		/// </summary>
		private System.Boolean locked;

		private void DisposeManaged()
		{
			this.Unlock();
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public System.Boolean IsLocked()
		{
			System.Boolean __lock_lock = locked;
			return __lock_lock;
		}

		/// <summary>
		/// Returns EmptyText while locked and NullText otherwise.
		/// </summary>
		public System.String CurrentStatus()
		{
			String __lock_value;
			if (this.IsLocked())
			{
				__lock_value = Defaults.EmptyText;
			}
			else
			{
				__lock_value = Defaults.NullText;
			}
			String __lock_value_ret = __lock_value;
			return __lock_value_ret;
		}

		public void Lock(TimeSpan v)
		{
			if (!this.locked)
			{
				if (!System.Threading.Monitor.TryEnter(this.lockObject, v))
				{
					throw new System.ApplicationException("lock timeout");
				}
				else
				{
					locked = true;
				}
			}
		}

		public void Lock()
		{
			if (!this.locked)
			{
				// Timeout INFINITE (-1)
				if (!System.Threading.Monitor.TryEnter(this.lockObject, -1))
				{
					throw new System.ApplicationException("lock timeout");
				}
				else
				{
					locked = true;
				}
			}
		}

		/// <summary>
		/// fy is in milliseconds, and -1 waits forever.
		/// </summary>
		public void Lock(System.Int32 fy)
		{
			if (!this.locked)
			{
				if (!System.Threading.Monitor.TryEnter(this.lockObject, fy))
				{
					throw new System.ApplicationException("lock timeout");
				}
				else
				{
					locked = true;
				}
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public System.Boolean TryLock(TimeSpan fy)
		{
			if (!this.locked)
			{
				if (!System.Threading.Monitor.TryEnter(this.lockObject, fy))
				{
					return false;
				}
				else
				{
					locked = true;
				}
			}
			// Also true when the guard already held the lock.
			return true;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public System.Boolean TryLock(System.Int32 fy)
		{
			if (!this.locked)
			{
				if (!System.Threading.Monitor.TryEnter(this.lockObject, fy))
				{
					return false;
				}
				else
				{
					locked = true;
				}
			}
			return true;
		}

		public void Unlock()
		{
			if (this.locked)
			{
				// Cleared before Monitor.Exit, so if Exit throws, the guard still reads as
				// unlocked.
				this.locked = false;
				System.Threading.Monitor.Exit(this.lockObject);
			}

		}

		protected virtual void DisposeCore([MarshalAs(UnmanagedType.U1)] System.Boolean dispose)
		{
			if (dispose)
			{
				this.DisposeManaged();
			}
		}

		public void Dispose() {
			this.DisposeCore(true);
			GC.SuppressFinalize(this);
		}
	}
}
