using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace PrivaLio
{
    /// <summary>
    /// A progress window: Do shows it and runs the task on a worker thread, which reports through
    /// IProgressHandler. The window closes when the task ends, or already at Complete when
    /// closeOnComplete is set; with cancelable a Cancel button asks the task to stop. With
    /// syncShowProgress the progress is drawn as each report comes (Invoke), else posted.
    /// </summary>
    public class ProgressBarF : FixedDialog, IProgressHandler
    {
        public bool syncShowProgress;
        public int min;
        public int max = 100;

        private readonly bool closeOnComplete;
        private readonly ProgressBar progressBar = new ProgressBar();
        private readonly Label label = new Label();
        private ILongTask task;
        private int value;

        public ProgressBarF(bool cancelable, bool closeOnComplete)
            : base(Application.ProductName, 360, cancelable ? 92 : 60)
        {
            this.closeOnComplete = closeOnComplete;
            ControlBox = false;
            label.SetBounds(12, 8, 336, 18);
            progressBar.SetBounds(12, 30, 336, 20);
            Controls.Add(label);
            Controls.Add(progressBar);
            if (cancelable)
            {
                Button cancel = new Button { Text = "Cancel", Location = new Point(273, 60) };
                cancel.Click += delegate { task.CancelTask(); };
                Controls.Add(cancel);
            }
        }

        public int current
        {
            get { return value; }
        }

        public void Do(ILongTask longTask)
        {
            task = longTask;
            progressBar.Minimum = min;
            progressBar.Maximum = max;
            Shown += delegate
            {
                new Thread(() =>
                {
                    try
                    {
                        task.RunTask();
                    }
                    finally
                    {
                        OnUi(Close);
                    }
                }) { IsBackground = true }.Start();
            };
            ShowDialog(Form.ActiveForm);
        }

        public void ShowProgress(int percent)
        {
            ShowProgress(percent, null);
        }

        public void ShowProgress(int percent, string text)
        {
            value = Math.Max(min, Math.Min(max, percent));
            OnUi(() =>
            {
                progressBar.Value = value;
                if (text != null)
                    label.Text = text;
            });
        }

        public void Complete()
        {
            ShowProgress(max);
            if (closeOnComplete)
                OnUi(Close);
        }

        private void OnUi(Action action)
        {
            if (IsDisposed)
                return;
            if (!IsHandleCreated || !InvokeRequired)
                action();
            else if (syncShowProgress)
                Invoke(action);
            else
                BeginInvoke(action);
        }
    }
}
