// Plain stand-in for the Windows background task host (Windows.ApplicationModel.Background):
// only the members that src/ calls, and BackgroundTaskInstance, which plays the host's part.
using System;

namespace Windows.ApplicationModel.Background
{
    public interface IBackgroundTask
    {
        void Run(IBackgroundTaskInstance taskInstance);
    }

    public interface IBackgroundTaskInstance
    {
        object TriggerDetails { get; }
        BackgroundTaskDeferral GetDeferral();
        event Action<IBackgroundTaskInstance, BackgroundTaskCancellationReason> Canceled;
    }

    public enum BackgroundTaskCancellationReason
    {
        Abort
    }

    public sealed class BackgroundTaskDeferral
    {
        public bool Completed { get; private set; }

        public void Complete()
        {
            Completed = true;
        }
    }

    /// <summary>
    /// The host's task instance: the host sets the trigger details, starts the task with it and
    /// cancels it when the caller goes away.
    /// </summary>
    public sealed class BackgroundTaskInstance : IBackgroundTaskInstance
    {
        private BackgroundTaskDeferral deferral;

        public object TriggerDetails { get; set; }

        public event Action<IBackgroundTaskInstance, BackgroundTaskCancellationReason> Canceled;

        public bool DeferralCompleted => deferral != null && deferral.Completed;

        public BackgroundTaskDeferral GetDeferral()
        {
            return deferral = new BackgroundTaskDeferral();
        }

        public void Cancel(BackgroundTaskCancellationReason reason)
        {
            Canceled?.Invoke(this, reason);
        }
    }
}
