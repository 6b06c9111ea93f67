/*
 * Holds one TaskItem per slide on a carrier and fires a change notification only when a setter
 * actually changes a value. The counters and GetScanStatus derive their results from the tasks'
 * completion statuses. In this class CarrierID and FireCarrierChangedEvent throw
 * NotImplementedException, so a derived class must override them. Without that, the first real
 * change made through any setter throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Scanner.Data
{
	public class CarrierInfoBase
	{
		protected List<TaskItem> m_tasks;
		protected string m_carrierID = string.Empty;
		/// <summary>
		/// The constructor calls the virtual ResetTasks, so an override runs before the derived
		/// constructor's body.
		/// </summary>
		public CarrierInfoBase()
		{
			ResetTasks();
		}
		/// <summary>
		/// Static and writable, and ResetTasks reads it on every call. Slide indexes passed to the
		/// setters must lie between 0 and NUM_SLIDES-1; outside that range the List indexer throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public static int NUM_SLIDES = 4;

		public int PendingCount => m_tasks.Where(a => a.CompletionStatus == TaskItem.Completion.Pending).Count();
		public int InvalidCount => m_tasks.Where(a => a.CompletionStatus == TaskItem.Completion.Invalid).Count();
		/// <summary>
		/// Warning counts as an error alongside Failure.
		/// </summary>
		public int ErrorCount => m_tasks.Where(a => a.CompletionStatus == TaskItem.Completion.Failure || a.CompletionStatus == TaskItem.Completion.Warning).Count();

		public List<TaskItem> Tasks => m_tasks;

		public virtual string CarrierID
		{
			get => throw new NotImplementedException();
			set => throw new NotImplementedException();
		}

		/// <summary>
		/// Every task starts as Ignored, which none of the counters include, and GetScanStatus
		/// reports None for it.
		/// </summary>
		public virtual void ResetTasks()
		{
			m_tasks = new List<TaskItem>();
			for (int i = 0; i < NUM_SLIDES; i++)
				m_tasks.Add(new TaskItem() { CompletionStatus = TaskItem.Completion.Ignored });
		}

		public void SetSlideStudy(int slide, string studyName)
		{
			if (m_tasks[slide].StudyName != studyName)
			{
				m_tasks[slide].StudyName = studyName;
				FireCarrierChangedEvent();
			}
		}

		public void SetSlideProtocol(int slide, string protocolName)
		{
			if (m_tasks[slide].ProtocolName != protocolName)
			{
				m_tasks[slide].ProtocolName = protocolName;
				FireCarrierChangedEvent();
			}
		}

		public void SetSlideTask(int slide, TaskType task)
		{
			if (m_tasks[slide].Task != task)
			{
				m_tasks[slide].Task = task;
				FireCarrierChangedEvent();
			}
		}

		public void SetSlideID(int slide, string id)
		{
			if (m_tasks[slide].SlideId != id)
			{
				m_tasks[slide].SlideId = id;
				FireCarrierChangedEvent();
			}
		}

		/// <summary>
		/// Status and message change together and fire one event. Once TaskUtilities reports the
		/// task complete, its preflight warning is cleared.
		/// </summary>
		public void SetSlideCompletionStatusAndError(int slide, TaskItem.Completion status, string errorMsg)
		{
			TaskItem ts = m_tasks[slide];
			if (ts.CompletionStatus != status || ts.ErrorMsg != errorMsg)
			{
				ts.CompletionStatus = status;
				ts.ErrorMsg = errorMsg;
				if (TaskUtilities.TaskIsComplete(ts))
					ts.PreflightWarning = string.Empty;
				FireCarrierChangedEvent();
			}
		}

		public void SetSlidePreflightWarning(int slide, string warningMsg)
		{
			if (m_tasks[slide].PreflightWarning != warningMsg)
			{
				m_tasks[slide].PreflightWarning = warningMsg;
				FireCarrierChangedEvent();
			}
		}
		/// <summary>
		/// Checks statuses in priority order: InProgress, Pending, Invalid, Failure or Warning,
		/// Success, then None. For example, Success plus Pending gives Pending, Success plus
		/// Warning gives CompletedError, and all Ignored gives None.
		/// </summary>
		protected CarrierStatus.TaskStatus GetScanStatus()
		{
			if (m_tasks.Any(a => a.CompletionStatus == TaskItem.Completion.InProgress))
				return CarrierStatus.TaskStatus.Processing;

			if (m_tasks.Any(a => a.CompletionStatus == TaskItem.Completion.Pending))
				return CarrierStatus.TaskStatus.Pending;

			if (m_tasks.Any(a => a.CompletionStatus == TaskItem.Completion.Invalid))
				return CarrierStatus.TaskStatus.Invalid;

			// Done with everything
			if (m_tasks.Any(a => a.CompletionStatus == TaskItem.Completion.Failure))
				return CarrierStatus.TaskStatus.CompletedError;

			if (m_tasks.Any(a => a.CompletionStatus == TaskItem.Completion.Warning))
				return CarrierStatus.TaskStatus.CompletedError;

			if (m_tasks.Any(a => a.CompletionStatus == TaskItem.Completion.Success))
				return CarrierStatus.TaskStatus.CompletedSuccess;

			return CarrierStatus.TaskStatus.None;
		}

		protected virtual void FireCarrierChangedEvent()
		{
			throw new NotImplementedException();
		}

	}
}
