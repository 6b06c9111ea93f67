using System;
using System.Diagnostics;
using System.Threading;
using FenteRia;

namespace Mango.Data
{
	/// <summary>
	/// Represents a runnable task that interacts with some aspect of the Mantra system, such as AdvancedCapture.
	/// </summary>
	public abstract partial class InstrumentTask<T> : IInstrumentTask, IHaveNewsAndDetails, IHaveTaskDescription where T : class, IInstrumentTask
	{
		/// <summary>
		/// Used to cancel the task
		/// </summary>
		protected CancellationToken m_cancelToken;

		/// <summary>
		/// The estimated time that the task will take to execute. Initially this is set from the configuration file and then updated as necessary by the task.
		/// </summary>
		public double EstimatedRunTimeSec {
			get
			{
				// The estimate is computed lazily on the first read and then cached; after that
				// only UpdateEstimatedRunTime changes it, so CalculateEstimatedTimeSec runs at
				// most once unless nothing is ever stored.
				if (!m_estTimeSec.HasValue)
					m_estTimeSec = CalculateEstimatedTimeSec();
				return m_estTimeSec.Value;
			}
			private set => m_estTimeSec = value;
		}
		private double? m_estTimeSec;

		/// <summary>
		/// Subtask for this task. The task is responsible for constructing it (if applicable), executing it, and disposing of it.
		/// </summary>
		public virtual T SubTask
		{
			get => m_subTask;
			set
			{
				// Reassigning the same instance is a no-op, so handlers are never attached twice
				// to one subtask.
				if (SubTask != value)
				{
					// Detach from the old subtask before replacing the field, otherwise its news
					// would keep being forwarded after it is swapped out.
					UnlistenToSubTask();
					m_subTask = value;
					ListenToSubTask();
				}
			}
		}
		private T m_subTask;

		/// <summary>
		/// Executes the complete task.  It blocks until the task has either completed or has been aborted by calling Cancel (at which point the abort will be complete).  Any runtime errors are included in the exception.
		/// </summary>
		/// <param name="token">Token that indicates if the operation has been cancelled</param>
		public void Process(CancellationToken token)
		{
			// The token is stored before anything runs so CancelIfRequested, called by subclasses
			// during ProcessImpl, sees this run's token.
			m_cancelToken = token;
			try
			{
				// A token already cancelled stops the task before ProcessImpl starts; the
				// OperationCanceledException still passes through the catch and finally blocks.
				CancelIfRequested();
				ProcessImpl();
			}
			catch (AggregateException ae)
			{
				// For an AggregateException only the first inner exception is logged and passed to
				// ProcessAcquireException, but the original aggregate is rethrown unchanged.
				Log.TraceError($"{TaskName} task failed with exception: {ae.InnerException.Message}", ae.InnerException);
				ProcessAcquireException(ae.InnerException);
				// The bare throw keeps the original stack trace for the caller.
				throw;
			}
			catch (Exception e)
			{
				Log.TraceError($"{TaskName} task failed with exception: {e.Message}", e);
				ProcessAcquireException(e);
				throw;
			}
			finally
			{
				// Completion actions and TaskCompleteEvent run on success, failure and
				// cancellation alike.
				DoProcessCompletionTasks();
			}
		}

		/// <summary>
		/// Called by the <see cref="Process"/> method when the task is complete
		/// </summary>
		protected virtual void DoProcessCompletionTasks()
		{
			FinalTaskActions();
			TaskCompleteEvent?.Invoke();
		}

		/// <summary>
		/// Acts as handler for <see cref="DetectorTask.AcceptStatusDetails"/> event, and provides opportunity to react before throwing exception.
		/// </summary>
		/// <param name="e">Exception that will be thrown</param>
		protected virtual void ProcessAcquireException(Exception e)
		{
		}

		/// <summary>
		/// Any certain tasks can override this to execute
		/// after the main implementation is executed
		/// </summary>
		protected virtual void FinalTaskActions()
		{
		}

		/// <summary>
		/// Updates the estimated run time as the task progresses.
		/// </summary>
		/// <param name="sec">Estimated run time in seconds</param>
		public void UpdateEstimatedRunTime(int sec)
		{
			// The whole-second value replaces any cached or calculated estimate.
			EstimatedRunTimeSec = sec;
		}

		/// <summary>
		/// The task name
		/// </summary>
		public string TaskName { get; protected set; }

		/// <summary>
		/// The task description
		/// </summary>
		public string TaskDescription { get; protected set; }

		/// <summary>
		/// Type of instrument
		/// </summary>
		public InstrumentTaskType TaskType { get; private set; }

		/// <summary>
		/// Raised by task implementation to indicate that task has completed.
		/// </summary>
		public event Action TaskCompleteEvent;

		/// <summary>
		/// The constructor
		/// </summary>
		/// <param name="type">Type of instrument task this represents</param>
		protected InstrumentTask(InstrumentTaskType type, string name, string description)
		{
			TaskType = type;
			TaskName = name;
			TaskDescription = description;
		}

		/// <summary>
		/// Called to track sub-tasks for news events to update task waiting dialog.
		/// </summary>
		protected virtual void ListenToSubTask()
		{
			// A null subtask is allowed and simply has no handlers attached.
			if (m_subTask != null)
			{
				m_subTask.NewsEvent += OnSubTaskNews;
				m_subTask.StatusDetailsEvent += OnSubTaskDetails;
			}
		}

		/// <summary>
		/// Called to unlisten to sub-tasks so they can be disposed and no longer receive news events.
		/// </summary>
		protected virtual void UnlistenToSubTask()
		{
			if (m_subTask != null)
			{
				m_subTask.NewsEvent -= OnSubTaskNews;
				m_subTask.StatusDetailsEvent -= OnSubTaskDetails;
			}
		}

		/// <summary>
		/// Called when news is available for a subtask
		/// </summary>
		/// <param name="news"></param>
		private void OnSubTaskNews(string news)
		{
			FireNewsEvent(news);
		}

		/// <summary>
		/// Called when status details are available for a subtask
		/// </summary>
		/// <param name="details">Task details</param>
		private void OnSubTaskDetails(string details)
		{
			FireStatusDetailsEvent(details);
		}

		/// <summary>
		/// Called to assert news updates from a subtask or when the task gets new news.
		/// </summary>
		/// <param name="news">News coming from subtask.</param>
		/// <remarks>When new news is received from a subtask, it will fire this event also as the new top level event.</remarks>
		protected void FireNewsEvent(string news)
		{
			NewsEvent?.Invoke(news);
		}

		/// <summary>
		/// Called to assert news updates from a subtask
		/// </summary>
		/// <param name="details">Details coming from subtask.</param>
		protected void FireStatusDetailsEvent(string details)
		{
			StatusDetailsEvent?.Invoke(details);
		}

		/// <summary>
		/// Asserted by task when it has new news to report.
		/// </summary>
		public event Action<string> NewsEvent;

		/// <summary>
		/// Asserted by task when it has new details to report.
		/// </summary>
		public event Action<string> StatusDetailsEvent;

		/// <summary>
		/// Used by child classes to cancel the task. 
		/// </summary>
		protected void CancelIfRequested()
		{
			if (m_cancelToken.IsCancellationRequested)
			{
				Log.TraceInformation($"Cancel requested for {TaskType} task");
				// The token is passed so callers can tell this cancellation came from the token
				// they supplied.
				throw new OperationCanceledException(m_cancelToken);
			}
		}

		protected abstract void ProcessImpl();
	}
}
