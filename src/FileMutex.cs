/*
 * Serializes work on one file across threads and processes through a named system mutex built from
 * the file path. TakeAndRun waits for the mutex, runs the action, then releases and disposes the
 * mutex even when the action throws.
 */
using System;
using System.Threading;

namespace FileJugglerCore
{
	public class MutexNotAcquiredException : Exception
	{
		public MutexNotAcquiredException(string message) : base(message)
		{
		}
	}

	public class FileMutex
	{
		private readonly string mutexName;

		public FileMutex(string filePath)
		{
			FilePath = filePath;
			mutexName = "FileJuggerMutex" + filePath.Replace(":", "").Replace("\\", "");
		}

		public string FilePath { get; }

		public void TakeAndRun(Action fileAction)
		{
			var mutexAccess = false;
			Mutex mutex = null;
			try
			{
				mutex = new Mutex(false, mutexName);
				mutexAccess = mutex.WaitOne();
			}
			catch (AbandonedMutexException)
			{
				// An abandoned mutex still hands ownership to this thread, so the action runs.
				mutexAccess = true;
			}

			if (mutexAccess == false)
				throw new MutexNotAcquiredException("Mutex cannot be acquired for " + FilePath);

			try
			{
				fileAction.Invoke();
			}
			finally
			{
				mutex?.ReleaseMutex();
				mutex?.Dispose();
			}
		}
	}
}
