/// <summary>
/// Progress of a task in a SyberioAsyncQueue.
/// </summary>
public enum SyberioAsyncTaskStatus
{
	/// <summary>Queued, not yet processed.</summary>
	Pending = 0,
	/// <summary>Process is running on the worker.</summary>
	Processing,
	/// <summary>Process returned true.</summary>
	Succeeded,
	/// <summary>Process returned false or threw.</summary>
	Failed,
}

/// <summary>
/// Work handed to a SyberioAsyncQueue: Process runs off the main thread and reports success; the
/// queue then sets Status and calls Complete back on the main thread.
/// </summary>
public interface ISyberioAsyncTask
{
	SyberioAsyncTaskStatus Status { get; set; }

	bool Process();

	void Complete();
}
