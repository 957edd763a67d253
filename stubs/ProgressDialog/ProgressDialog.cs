// Stand-in for the ProgressDialog library (not served here): runs an action on a BackgroundWorker
// while a small modal window, owned by the caller's window, shows a label and an indeterminate progress bar.
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace ProgressDialog
{
    public class ProgressDialogResult
    {
        public ProgressDialogResult(Exception error)
        {
            Error = error;
        }

        public Exception Error { get; private set; }

        public bool OperationFailed
        {
            get { return Error != null; }
        }
    }

    public class ProgressDialog : Window
    {
        private ProgressDialog(Window owner, string label)
        {
            Owner = owner;
            Title = label;
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            SizeToContent = SizeToContent.WidthAndHeight;
            Topmost = true;

            StackPanel panel = new StackPanel { Margin = new Thickness(20) };
            panel.Children.Add(new TextBlock { Text = label });
            panel.Children.Add(new ProgressBar { IsIndeterminate = true, Width = 260, Height = 16, Margin = new Thickness(0, 10, 0, 0) });
            Content = panel;
        }

        public static ProgressDialogResult Execute(Window owner, string label, Action operation)
        {
            return Execute(owner, label, worker => operation());
        }

        public static ProgressDialogResult Execute(Window owner, string label, Action<BackgroundWorker> operation)
        {
            ProgressDialog dialog = new ProgressDialog(owner, label);
            Exception error = null;

            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (s, e) => operation(bw);
            bw.RunWorkerCompleted += (s, e) =>
            {
                error = e.Error;
                dialog.Close();
            };
            bw.RunWorkerAsync();
            dialog.ShowDialog(); //the worker's completion reaches this thread only inside this loop

            return new ProgressDialogResult(error);
        }
    }
}
