using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

/// <summary>
/// Runs tasks one at a time, in the order queued, on a worker thread (e.g. writing saves to
/// disk). Process runs on the worker; Complete runs later on the main thread, from Update or
/// WaitForTasks, so a task can safely touch game objects there.
/// </summary>
public class SyberioAsyncQueue
{
	private readonly object queueLock = new object();
	private readonly Queue<ISyberioAsyncTask> pendingTasks = new Queue<ISyberioAsyncTask>();
	private readonly Queue<ISyberioAsyncTask> finishedTasks = new Queue<ISyberioAsyncTask>();
	private ISyberioAsyncTask currentTask;
	private Thread worker;
	private bool stopRequested;

	/// <summary>
	/// True while the worker thread is taking tasks.
	/// </summary>
	public bool IsRunning
	{
		get
		{
			lock ( queueLock )
			{
				return worker != null && !stopRequested;
			}
		}
	}

	/// <summary>
	/// Starts the worker thread; tasks queued before this start running now.
	/// </summary>
	public void StartProcessing()
	{
		lock ( queueLock )
		{
			if ( worker != null && !stopRequested )
			{
				return;
			}

			// A worker that was stopped may still be finishing its task; it ends by itself, since
			// it is no longer the current worker, and the new one takes over the queue.
			stopRequested = false;
			worker = new Thread( WorkerLoop );
			worker.IsBackground = true;
			worker.Name = "SyberioAsyncQueue";
			worker.Start();
		}
	}

	/// <summary>
	/// Stops taking tasks once the current one is done; queued tasks stay queued (WaitForTasks
	/// still runs them). With waitForWorker the call returns only after the worker has ended.
	/// </summary>
	public void StopProcessing( bool waitForWorker )
	{
		Thread stoppingWorker;
		lock ( queueLock )
		{
			stoppingWorker = worker;
			if ( stoppingWorker == null )
			{
				return;
			}
			stopRequested = true;
			worker = null;
			Monitor.PulseAll( queueLock );
		}

		if ( waitForWorker && stoppingWorker != Thread.CurrentThread )
		{
			stoppingWorker.Join();
		}
	}

	public void EnqueueTask( ISyberioAsyncTask task )
	{
		if ( task == null )
		{
			return;
		}

		task.Status = SyberioAsyncTaskStatus.Pending;
		lock ( queueLock )
		{
			pendingTasks.Enqueue( task );
			Monitor.PulseAll( queueLock );
		}
	}

	/// <summary>
	/// Blocks until every queued task has been processed (running them on this thread when no
	/// worker is running), then completes them.
	/// </summary>
	public void WaitForTasks()
	{
		bool running;
		lock ( queueLock )
		{
			running = worker != null && !stopRequested;
			if ( running )
			{
				while ( pendingTasks.Count > 0 || currentTask != null )
				{
					Monitor.Wait( queueLock );
				}
			}
		}

		if ( !running )
		{
			ISyberioAsyncTask task;
			while ( ( task = TakeNextTask( false ) ) != null )
			{
				RunTask( task );
			}
		}

		CompleteFinishedTasks();
	}

	/// <summary>
	/// Call once a frame on the main thread: completes the tasks the worker has finished.
	/// </summary>
	public void Update()
	{
		CompleteFinishedTasks();
	}

	private void CompleteFinishedTasks()
	{
		while ( true )
		{
			ISyberioAsyncTask task;
			lock ( queueLock )
			{
				if ( finishedTasks.Count == 0 )
				{
					return;
				}
				task = finishedTasks.Dequeue();
			}

			try
			{
				task.Complete();
			}
			catch ( Exception e )
			{
				Debug.LogError( "Async task " + task.GetType().Name + " failed to complete: " + e );
			}
		}
	}

	/// <summary>
	/// Takes the next queued task and marks it current. When wait is set, blocks until a task
	/// arrives or the worker is told to stop (then returns null).
	/// </summary>
	private ISyberioAsyncTask TakeNextTask( bool wait )
	{
		lock ( queueLock )
		{
			while ( wait && pendingTasks.Count == 0 && !ShouldWorkerStop() )
			{
				Monitor.Wait( queueLock );
			}

			if ( ( wait && ShouldWorkerStop() ) || pendingTasks.Count == 0 )
			{
				return null;
			}

			currentTask = pendingTasks.Dequeue();
			currentTask.Status = SyberioAsyncTaskStatus.Processing;
			return currentTask;
		}
	}

	private bool ShouldWorkerStop()
	{
		return worker != Thread.CurrentThread;
	}

	private void RunTask( ISyberioAsyncTask task )
	{
		bool succeeded;
		try
		{
			succeeded = task.Process();
		}
		catch ( Exception e )
		{
			Debug.LogError( "Async task " + task.GetType().Name + " threw: " + e );
			succeeded = false;
		}

		task.Status = succeeded ? SyberioAsyncTaskStatus.Succeeded : SyberioAsyncTaskStatus.Failed;
		lock ( queueLock )
		{
			if ( currentTask == task )
			{
				currentTask = null;
			}
			finishedTasks.Enqueue( task );
			Monitor.PulseAll( queueLock );
		}
	}

	private void WorkerLoop()
	{
		ISyberioAsyncTask task;
		while ( ( task = TakeNextTask( true ) ) != null )
		{
			RunTask( task );
		}
	}
}
