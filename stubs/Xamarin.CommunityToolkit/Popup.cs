// Stand-in for Xamarin.CommunityToolkit's popups (UI.Views.BasePopup, Popup<T>, Popup).
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.UI.Views")]
[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.Extensions")]
[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.Behaviors")]
[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.Effects")]

namespace Xamarin.CommunityToolkit.UI.Views
{
    [ContentProperty(nameof(Content))]
    public abstract class BasePopup : VisualElement
    {
        View content;

        public View Content
        {
            get => content;
            set
            {
                if (content != null)
                    content.Parent = null;
                content = value;
                if (content != null)
                    content.Parent = this;
            }
        }

        public Size Size { get; set; }

        public bool IsLightDismissEnabled { get; set; } = true;

        public event EventHandler<PopupOpenedEventArgs> Opened;

        public event EventHandler<PopupDismissedEventArgs> Dismissed;

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (content != null)
                SetInheritedBindingContext(content, BindingContext);
        }

        internal void OnOpened() => Opened?.Invoke(this, new PopupOpenedEventArgs());

        // the answer when the user taps outside the popup (light dismiss)
        public void LightDismiss()
        {
            // The answer here is always default. The toolkit's Popup<T> answers with
            // GetLightDismissResult, which a popup can override.
            if (IsLightDismissEnabled)
                DismissCore(null);
        }

        protected void OnDismissed(object result) => Dismissed?.Invoke(this, new PopupDismissedEventArgs(result));

        internal abstract void DismissCore(object result);
    }

    public class Popup<T> : BasePopup
    {
        readonly TaskCompletionSource<T> taskCompletionSource = new TaskCompletionSource<T>();

        public Task<T> Result => taskCompletionSource.Task;

        public void Dismiss(T result)
        {
            if (taskCompletionSource.TrySetResult(result))
                OnDismissed(result);
        }

        internal override void DismissCore(object result) => Dismiss(result is T value ? value : default);
    }

    public class Popup : Popup<object>
    {
    }

    public class PopupOpenedEventArgs : EventArgs
    {
    }

    public class PopupDismissedEventArgs : EventArgs
    {
        public PopupDismissedEventArgs(object result) => Result = result;

        public object Result { get; }
    }
}
