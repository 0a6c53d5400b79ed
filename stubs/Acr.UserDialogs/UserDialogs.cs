// Stand-in for Acr.UserDialogs: toasts, progress and loading dialogs, alerts.
using System;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        IDisposable Toast(ToastConfig cfg);

        IProgressDialog Progress(ProgressDialogConfig config);

        IProgressDialog Loading(string title = null);

        Task AlertAsync(string message, string title = null);
    }

    public interface IProgressDialog : IDisposable
    {
        int PercentComplete { get; set; }

        void Show();

        void Hide();
    }

    public static partial class UserDialogs
    {
        // The host that shows dialogs sets its own; without one nothing is shown and an alert
        // is answered at once.
        public static IUserDialogs Instance { get; set; } = new UserDialogsImpl();
    }

    public class UserDialogsImpl : IUserDialogs
    {
        /// <summary>
        /// The message, colour and duration in cfg are ignored and nothing appears, whereas the
        /// real library shows the toast; the dialog returned here is never shown.
        /// </summary>
        public virtual IDisposable Toast(ToastConfig cfg) => new ProgressDialog(new ProgressDialogConfig());

        public virtual IProgressDialog Progress(ProgressDialogConfig config) => new ProgressDialog(config);

        public virtual IProgressDialog Loading(string title = null) =>
            new ProgressDialog(new ProgressDialogConfig { Title = title, AutoShow = true });

        public virtual Task AlertAsync(string message, string title = null) => Task.CompletedTask;
    }

    // A progress dialog's state; a host shows it while IsShowing and calls Cancel when the user taps CancelText.
    public class ProgressDialog : IProgressDialog
    {
        public ProgressDialog(ProgressDialogConfig config)
        {
            Config = config;
            if (config.AutoShow)
                Show();
        }

        public ProgressDialogConfig Config { get; }

        public bool IsShowing { get; private set; }

        public virtual int PercentComplete { get; set; }

        public virtual void Show() => IsShowing = true;

        public virtual void Hide() => IsShowing = false;

        public void Cancel()
        {
            Hide();
            Config.OnCancel?.Invoke();
        }

        public void Dispose() => Hide();
    }

    public class ProgressDialogConfig
    {
        public string Title { get; set; }

        public string CancelText { get; set; }

        public bool IsDeterministic { get; set; }

        public Action OnCancel { get; set; }

        public bool AutoShow { get; set; }
    }

    public class ToastConfig
    {
        public ToastConfig(string message) => Message = message;

        public string Message { get; set; }

        public System.Drawing.Color BackgroundColor { get; set; }

        public TimeSpan Duration { get; set; } = TimeSpan.FromSeconds(2.5);
    }
}
