// Stand-in for Mono.Android's Android.Views, Android.Views.InputMethods, Android.Widget and Android.Util types the head calls: views, focus, surfaces, the layout inflater and the soft keyboard.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Util;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public View(Context context) => Context = context;

        public View(Context context, IAttributeSet attrs) : this(context)
        {
        }

        public Context Context { get; }

        public int Id { get; set; }

        public ViewGroup Parent { get; internal set; }

        public int Left { get; private set; }

        public int Top { get; private set; }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public float ScaleX { get; set; } = 1;

        public float ScaleY { get; set; } = 1;

        // The host's one window: its token, and the view in it that has the focus.
        public Android.OS.IBinder WindowToken => WindowBinder.Instance;

        static View focused;

        public bool IsFocused => focused == this;

        public event EventHandler<FocusChangeEventArgs> FocusChange;

        /// <summary>
        /// The focus is one static for every view, and this always succeeds and returns true,
        /// unlike Android, which keeps focus per window and returns false for a view that cannot
        /// take focus.
        /// </summary>
        public bool RequestFocus()
        {
            if (focused != this)
            {
                var old = focused;
                focused = this;
                old?.OnFocusChanged(false);
                OnFocusChanged(true);
            }
            return true;
        }

        public void ClearFocus()
        {
            if (focused != this)
                return;
            focused = null;
            OnFocusChanged(false);
        }

        internal virtual void OnFocusChanged(bool gainFocus) => FocusChange?.Invoke(this, new FocusChangeEventArgs(gainFocus));

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus) => HasFocus = hasFocus;

            public bool HasFocus { get; }
        }

        sealed class WindowBinder : Java.Lang.Object, Android.OS.IBinder
        {
            public static readonly WindowBinder Instance = new WindowBinder();
        }

        public void Layout(int l, int t, int r, int b)
        {
            var changed = l != Left || t != Top || r - l != Width || b - t != Height;
            Left = l;
            Top = t;
            Width = r - l;
            Height = b - t;
            OnLayout(changed, l, t, r, b);
        }

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
        }

        public T FindViewById<T>(int id) where T : View => FindViewTraversal(id) as T;

        internal virtual View FindViewTraversal(int id) => Id == id ? this : null;

        // The host draws every view each time it shows the screen, so an invalidated view needs no message.
        public void Invalidate()
        {
        }

        public void PostInvalidate()
        {
        }

        public virtual void Draw(Canvas canvas) => OnDraw(canvas);

        protected virtual void OnDraw(Canvas canvas)
        {
        }
    }

    public abstract class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        protected ViewGroup(Context context) : base(context)
        {
        }

        protected ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public int ChildCount => children.Count;

        public View GetChildAt(int index) => children[index];

        public void AddView(View child)
        {
            // A child that already has a parent is added again and simply re-parented, unlike
            // Android, which throws IllegalStateException for a child that already has a parent.
            children.Add(child);
            child.Parent = this;
        }

        protected abstract override void OnLayout(bool changed, int l, int t, int r, int b);

        internal override View FindViewTraversal(int id) => base.FindViewTraversal(id) ?? children.Select(c => c.FindViewTraversal(id)).FirstOrDefault(v => v != null);

        public override void Draw(Canvas canvas)
        {
            base.Draw(canvas);
            foreach (var child in children)
                child.Draw(canvas);
        }
    }

    public interface ISurfaceHolderCallback : Android.Runtime.IJavaObject
    {
        void SurfaceCreated(ISurfaceHolder holder);

        void SurfaceChanged(ISurfaceHolder holder, Format format, int width, int height);

        void SurfaceDestroyed(ISurfaceHolder holder);
    }

    public interface ISurfaceHolder : Android.Runtime.IJavaObject
    {
        Surface Surface { get; }

        void AddCallback(ISurfaceHolderCallback callback);
    }

    public sealed class Surface : Java.Lang.Object
    {
        // The host's surfaces hold no buffers to free.
        public void Release()
        {
        }
    }

    // A view with a surface of its own: the surface is made once the view is laid out with a size.
    public class SurfaceView : View
    {
        readonly SurfaceHolder holder = new SurfaceHolder();

        public SurfaceView(Context context) : base(context)
        {
        }

        public ISurfaceHolder Holder => holder;

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            if (Width <= 0 || Height <= 0)
                return;
            if (holder.Surface == null)
            {
                holder.Surface = new Surface();
                foreach (var callback in holder.Callbacks.ToList())
                    callback.SurfaceCreated(holder);
                changed = true;
            }
            if (changed)
                foreach (var callback in holder.Callbacks.ToList())
                    callback.SurfaceChanged(holder, Format.Rgb565, Width, Height);
        }

        sealed class SurfaceHolder : Java.Lang.Object, ISurfaceHolder
        {
            public readonly List<ISurfaceHolderCallback> Callbacks = new List<ISurfaceHolderCallback>();

            public Surface Surface { get; set; }

            public void AddCallback(ISurfaceHolderCallback callback) => Callbacks.Add(callback);
        }
    }

    public sealed class LayoutInflater : Java.Lang.Object
    {
        const string AndroidNs = "http://schemas.android.com/apk/res/android";

        readonly Context context;

        internal LayoutInflater(Context context) => this.context = context;

        // Builds the views of res/layout/<name>.xml; root, when given, gets the new tree as its child.
        public View Inflate(int resource, ViewGroup root)
        {
            var name = Android.App.Application.ResourceName("Layout", resource)
                ?? throw new InvalidOperationException("No layout resource " + resource);
            var path = System.IO.Path.Combine(Android.App.Application.PackageDir, "res", "layout", name + ".xml");
            var view = Create(XDocument.Load(path).Root);
            if (root != null)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }

        View Create(XElement element)
        {
            var type = FindViewType(element.Name.LocalName);
            var attrs = new AttributeSet(element.Attributes().Where(a => !a.IsNamespaceDeclaration)
                .ToDictionary(a => a.Name.LocalName, a => a.Value));
            var view = (View)Activator.CreateInstance(type, context, attrs);
            var id = element.Attribute(XName.Get("id", AndroidNs))?.Value;
            if (id != null)
                view.Id = Android.App.Application.ResourceId("Id", id.Substring(id.IndexOf('/') + 1));
            foreach (var child in element.Elements())
                ((ViewGroup)view).AddView(Create(child));
            return view;
        }

        static Type FindViewType(string name)
        {
            if (!name.Contains('.'))
                return Type.GetType("Android.Widget." + name) ?? Type.GetType("Android.Views." + name)
                    ?? throw new InvalidOperationException("Unknown view " + name);
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                var type = assembly.GetType(name, false, true);
                if (type != null)
                    return type;
            }
            throw new InvalidOperationException("Unknown view " + name);
        }
    }

    public enum SurfaceOrientation
    {
        Rotation0 = 0,
        Rotation90 = 1,
        Rotation180 = 2,
        Rotation270 = 3,
    }

    public sealed class Display : Java.Lang.Object
    {
        /// <summary>
        /// The rotation is fixed at Rotation0, unlike Android, which reports the display's current
        /// rotation.
        /// </summary>
        public SurfaceOrientation Rotation => SurfaceOrientation.Rotation0;
    }

    public interface IWindowManager : Android.Runtime.IJavaObject
    {
        Display DefaultDisplay { get; }
    }

    sealed class WindowManager : Java.Lang.Object, IWindowManager
    {
        public static readonly WindowManager Instance = new WindowManager();

        public Display DefaultDisplay { get; } = new Display();
    }
}

namespace Android.Views.InputMethods
{
    public enum ShowFlags
    {
        Forced = 2,
    }

    public enum HideSoftInputFlags
    {
        None = 0,
    }

    // The phone's soft keyboard: up or down (the host's screen shows it; typed text still comes from the input lines).
    public sealed class InputMethodManager : Java.Lang.Object
    {
        static bool shown;

        /// <summary>
        /// This is true whenever the keyboard was last shown, regardless of the view, unlike
        /// Android, where it reflects whether the current input connection accepts text.
        /// </summary>
        public bool IsAcceptingText => shown;

        public bool ShowSoftInput(View view, ShowFlags flags)
        {
            shown = true;
            return true;
        }

        /// <summary>
        /// The window token and flags are ignored here, so any call hides the keyboard; Android
        /// hides it only for the window that has the focus.
        /// </summary>
        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags)
        {
            var was = shown;
            shown = false;
            return was;
        }
    }
}

namespace Android.Util
{
    public interface IAttributeSet : Android.Runtime.IJavaObject
    {
    }

    // A view's attributes in its layout file.
    sealed class AttributeSet : Java.Lang.Object, IAttributeSet
    {
        public AttributeSet(Dictionary<string, string> values) => Values = values;

        public Dictionary<string, string> Values { get; }
    }

    // Logcat of this host is standard error.
    public static class Log
    {
        public static int Debug(string tag, string msg)
        {
            Console.Error.WriteLine($"D/{tag}: {msg}");
            // This returns 0, unlike Android's Log methods, which return the number of bytes
            // written.
            return 0;
        }

        public static int Error(string tag, string format, params object[] args)
        {
            Console.Error.WriteLine($"E/{tag}: " + (args.Length == 0 ? format : string.Format(format, args)));
            return 0;
        }
    }

    public sealed class SparseArray : Java.Lang.Object
    {
        readonly SortedList<int, Java.Lang.Object> items = new SortedList<int, Java.Lang.Object>();

        public int Size() => items.Count;

        public int KeyAt(int index) => items.Keys[index];

        public Java.Lang.Object Get(int key) => items.TryGetValue(key, out var value) ? value : null;

        public void Put(int key, Java.Lang.Object value) => items[key] = value;
    }
}

namespace Android.Widget
{
    using Android.Views;

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context)
        {
        }

        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        // Children fill the layout; the host draws no positions.
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            for (var i = 0; i < ChildCount; i++)
                GetChildAt(i).Layout(0, 0, r - l, b - t);
        }
    }

    public class TextView : View
    {
        public TextView(Context context) : base(context)
        {
        }

        public bool ShowSoftInputOnFocus { get; set; } = true;

        // A text view that gets the focus opens the soft keyboard, unless it is told not to.
        internal override void OnFocusChanged(bool gainFocus)
        {
            if (gainFocus && ShowSoftInputOnFocus)
                ((Android.Views.InputMethods.InputMethodManager)Context.GetSystemService(Context.InputMethodService)).ShowSoftInput(this, 0);
            base.OnFocusChanged(gainFocus);
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }

    public class ImageButton : View
    {
        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public event EventHandler Click;

        public bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }
    }

    public class SeekBar : View
    {
        int progress;

        public SeekBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public int Min { get; set; }

        public int Max { get; set; } = 100;

        public int Progress
        {
            get => progress;
            set => SetProgress(value, false);
        }

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        // The user drags the thumb.
        public void SetProgress(int value, bool fromUser)
        {
            // The second argument is ignored, and the event fires on every call even when the
            // clamped value is unchanged, unlike Android, which reports only real changes and
            // tells whether the user made them.
            progress = Math.Max(Min, Math.Min(Max, value));
            ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(progress));
        }

        public class ProgressChangedEventArgs : EventArgs
        {
            public ProgressChangedEventArgs(int progress) => Progress = progress;

            public int Progress { get; }
        }
    }
}
