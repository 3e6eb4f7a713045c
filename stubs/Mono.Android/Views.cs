// Stand-in for Android: Android.Views (views, layouts read from the app's XML, menus, the window),
// Android.Views.Animations and Android.Views.InputMethods, as far as the app uses them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views.Animations;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Flags]
    public enum GravityFlags { Center = 17 }

    public enum TextAlignment { Center = 4 }

    [Flags]
    public enum StatusBarVisibility { Visible = 0 }

    [Flags]
    public enum SystemUiFlags { LightStatusBar = 8192 }

    public enum Keycode
    {
        Num0 = 7, Num1 = 8, Num2 = 9, Num3 = 10, Num4 = 11, Num5 = 12, Num6 = 13, Num7 = 14, Num8 = 15, Num9 = 16,
        A = 29, B = 30, C = 31, D = 32, E = 33, F = 34, Enter = 66, Del = 67
    }

    public class MotionEvent : Java.Lang.Object
    {
    }

    public class View : Java.Lang.Object
    {
        private IOnTouchListener _touchListener;

        public View(Context context)
        {
            Context = context;
        }

        public interface IOnTouchListener
        {
            bool OnTouch(View v, MotionEvent e);
        }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus)
            {
                HasFocus = hasFocus;
            }

            public bool HasFocus { get; }
        }

        public Context Context { get; }
        public int Id { get; set; }
        public ViewStates Visibility { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Focusable { get; set; }
        public bool Clickable { get; set; }
        public Drawable Background { get; set; }
        public Color? BackgroundColour { get; private set; }
        public Java.Lang.Object Tag { get; set; }
        public StatusBarVisibility SystemUiVisibility { get; set; }
        public ViewGroup Parent { get; internal set; }
        public View RootView => Parent == null ? this : Parent.RootView;
        public IBinder WindowToken => null;
        public bool IsFocused => (Context as Activity)?.Window.CurrentFocus == this;

        public event EventHandler Click;
        public event EventHandler<FocusChangeEventArgs> FocusChange;

        public void SetBackgroundColor(Color color) => BackgroundColour = color;

        public void SetOnTouchListener(IOnTouchListener listener) => _touchListener = listener;

        /// <summary>A finger touching the view: through its touch listener if it has one, else a click.</summary>
        public void Touch()
        {
            if (_touchListener != null)
            {
                _touchListener.OnTouch(this, new MotionEvent());
            }
            else
            {
                PerformClick();
            }
        }

        public virtual bool OnTouchEvent(MotionEvent e)
        {
            if (Focusable)
            {
                RequestFocus();
            }
            PerformClick();
            return true;
        }

        public bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        public bool RequestFocus()
        {
            var window = (Context as Activity)?.Window;
            if (window == null || window.CurrentFocus == this)
            {
                return false;
            }
            var previous = window.CurrentFocus;
            window.CurrentFocus = this;
            previous?.FocusChange?.Invoke(previous, new FocusChangeEventArgs(false));
            FocusChange?.Invoke(this, new FocusChangeEventArgs(true));
            return true;
        }

        public void StartAnimation(Animation animation)
        {
            animation.Listener?.OnAnimationStart(animation);
            Device.Later((int)animation.Duration, () => Device.Post(() =>
            {
                if (Context is Activity activity && activity.IsDestroyed)
                {
                    return;
                }
                animation.Listener?.OnAnimationEnd(animation);
            }));
        }

        public virtual T FindViewById<T>(int id) where T : View => Id == id ? this as T : null;

        /// <summary>Shown: this view and every view above it visible.</summary>
        public bool IsShown => Visibility == ViewStates.Visible && (Parent == null || Parent.IsShown);
    }

    public class ViewGroup : View
    {
        private readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public IReadOnlyList<View> Children => _children;
        public int ChildCount => _children.Count;

        public View GetChildAt(int index) => _children[index];

        public void AddView(View child)
        {
            child.Parent = this;
            _children.Add(child);
        }

        public void RemoveAllViews()
        {
            _children.ForEach(c => c.Parent = null);
            _children.Clear();
        }

        public override T FindViewById<T>(int id)
        {
            var self = base.FindViewById<T>(id);
            if (self != null)
            {
                return self;
            }
            foreach (var child in _children)
            {
                var found = child.FindViewById<T>(id);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        private static readonly string[] Namespaces = { "Android.Widget", "Android.Views", "Android.Support.V7.Widget", "Android.InputMethodServices" };
        private readonly Context _context;

        private LayoutInflater(Context context)
        {
            _context = context;
        }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = Build(Device.ResourceXml(resource, "layout", "layout"));
            if (attachToRoot)
            {
                root.AddView(view);
            }
            return view;
        }

        private View Build(XElement element)
        {
            var typeName = element.Name.LocalName.Split('.').Last();
            var type = Namespaces.Select(ns => typeof(View).Assembly.GetType(ns + "." + typeName)).FirstOrDefault(t => t != null)
                       ?? throw new InvalidOperationException($"No view type {element.Name.LocalName}");
            var view = (View)Activator.CreateInstance(type, _context);

            var id = (string)element.Attribute(Device.AndroidNs + "id");
            if (id != null)
            {
                view.Id = Device.IdOf(id);
            }
            switch ((string)element.Attribute(Device.AndroidNs + "visibility"))
            {
                case "invisible": view.Visibility = ViewStates.Invisible; break;
                case "gone": view.Visibility = ViewStates.Gone; break;
            }
            if (element.Attribute(Device.AndroidNs + "enabled")?.Value == "false")
            {
                view.Enabled = false;
            }
            if (view is Android.Widget.TextView textView && element.Attribute(Device.AndroidNs + "text") is XAttribute text)
            {
                textView.Text = Device.ResolveText(text.Value);
            }
            if (view is ViewGroup group)
            {
                foreach (var child in element.Elements())
                {
                    group.AddView(Build(child));
                }
            }
            return view;
        }
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        string Title { get; }
        IMenuItem SetIcon(Drawable icon);
    }

    public interface IMenu
    {
        int Size();
        IMenuItem GetItem(int index);
    }

    internal class MenuItem : Java.Lang.Object, IMenuItem
    {
        public int ItemId { get; set; }
        public string Title { get; set; }
        public Drawable Icon { get; private set; }

        public IMenuItem SetIcon(Drawable icon)
        {
            Icon = icon;
            return this;
        }
    }

    internal class Menu : Java.Lang.Object, IMenu
    {
        public readonly List<MenuItem> Items = new List<MenuItem>();

        public int Size() => Items.Count;

        public IMenuItem GetItem(int index) => Items[index];
    }

    public class MenuInflater : Java.Lang.Object
    {
        public void Inflate(int menuRes, IMenu menu)
        {
            foreach (var item in Device.ResourceXml(menuRes, "menu", "menu").Elements("item"))
            {
                ((Menu)menu).Items.Add(new MenuItem
                {
                    ItemId = Device.IdOf((string)item.Attribute(Device.AndroidNs + "id")),
                    Title = Device.ResolveText((string)item.Attribute(Device.AndroidNs + "title"))
                });
            }
        }
    }

    public class Display : Java.Lang.Object
    {
        public void GetSize(Point outSize)
        {
            outSize.X = 1080;
            outSize.Y = 1920;
        }
    }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    public class Window : Java.Lang.Object, IWindowManager
    {
        internal Window(Activity activity, ViewGroup content)
        {
            DecorView = content;
        }

        public View DecorView { get; }
        public View CurrentFocus { get; internal set; }
        public Color StatusBarColour { get; private set; }
        public IWindowManager WindowManager => this;
        public Display DefaultDisplay { get; } = new Display();

        public void SetStatusBarColor(Color color) => StatusBarColour = color;
    }
}

namespace Android.Views.Animations
{
    public interface IInterpolator
    {
    }

    public class AccelerateInterpolator : Java.Lang.Object, IInterpolator
    {
    }

    public abstract class Animation : Java.Lang.Object
    {
        public interface IAnimationListener
        {
            void OnAnimationEnd(Animation animation);
            void OnAnimationRepeat(Animation animation);
            void OnAnimationStart(Animation animation);
        }

        public long Duration { get; set; }
        public int RepeatCount { get; set; }
        public bool FillAfter { get; set; }
        public IInterpolator Interpolator { get; set; }
        internal IAnimationListener Listener { get; private set; }

        public void SetAnimationListener(IAnimationListener listener) => Listener = listener;
    }

    public class TranslateAnimation : Animation
    {
        public TranslateAnimation(float fromXDelta, float toXDelta, float fromYDelta, float toYDelta)
        {
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags { None = 0 }

    public class InputMethodManager : Java.Lang.Object
    {
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) => true;
    }
}
