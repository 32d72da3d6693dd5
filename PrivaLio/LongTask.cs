namespace PrivaLio
{
    /// <summary>
    /// Where a long task reports how far it got (0 to 100) and that it is done.
    /// </summary>
    public interface IProgressHandler
    {
        int current { get; }

        void ShowProgress(int percent);

        void ShowProgress(int percent, string text);

        void Complete();
    }

    /// <summary>
    /// A task that ProgressBarF runs while it shows the progress.
    /// </summary>
    public interface ILongTask
    {
        void RunTask();

        void CancelTask();
    }
}
