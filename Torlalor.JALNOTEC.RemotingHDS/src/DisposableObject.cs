using System;

namespace Torlalor.JALNOTEC.RemotingHDS
{
	/// <summary>
	/// Provides a base class for implementing IDisposable.
	/// </summary>
	[Serializable()]
	public abstract class DisposableObject : IDisposable
	{
		#region Private Class Members
		/// <summary>
		/// Thread synchronization lock object.
		/// </summary>
        [NonSerialized]
        private object			m_syncLock = null;
		/// <summary>
		/// Disposed flag.
		/// </summary>
        [NonSerialized]
		private bool			m_disposed = false;
		#endregion
		#region Public Properties
		/// <summary>
		/// Gets whether the object has been disposed.
		/// </summary>
		protected bool Disposed
		{
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				// This waits while Dispose is running Cleanup.
				lock (m_syncLock)
				{
					return m_disposed;
				}
			}
		}
		#endregion

		#region Constructor
		/// <summary>
		/// Initializes a new instance of the DisposableObject class.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public DisposableObject()
		{
			// Create lock object.
            m_syncLock = new object();
			m_disposed = false;
		}
		#endregion
		#region Destructor
		/// <summary>
		/// Destructor.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		~DisposableObject()
		{
			// This runs only when Dispose never completed, on the finalizer thread and without the
			// lock.
			Cleanup();
		}
		#endregion
		#region Protected Methods
		/// <summary>
		/// Overridden by derived classes to release managed and unmanaged resources when the object is disposed.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected virtual void Cleanup()
		{
		}
		#endregion

		#region IDisposable Members
		/// <summary>
		/// Releases all managed and unmanaged resources allocated to the object.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void Dispose()
		{
			lock (m_syncLock)
			{
                // Repeated Dispose calls do nothing.
                if (!m_disposed)
				{
					Cleanup();
					
					// The flag is set only after Cleanup returns, so if Cleanup throws, a later
					// Dispose or the finalizer runs it again.
					m_disposed = true;

					// After a completed Dispose the finalizer never runs, so Cleanup is not called
					// a second time.
					GC.SuppressFinalize(this);
				}
			}
		}
		#endregion
	}
}
