// Stand-in for Android: Android.Widget, Android.Text (and its Style, Method and Util parts),
// Android.Graphics, Android.InputMethodServices and the support libraries' RecyclerView, CardView
// and NotificationCompat, as far as the app uses them. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Views;

namespace Android.Graphics
{
    public enum TypefaceStyle { Normal = 0, Bold = 1 }

    public class Typeface : Java.Lang.Object
    {
    }

    public static class PorterDuff
    {
        public enum Mode { Multiply = 13 }
    }

    public class Point : Java.Lang.Object
    {
        public int X;
        public int Y;
    }

    public struct Color
    {
        public byte A, R, G, B;

        public Color(int r, int g, int b, int a)
        {
            A = (byte)a;
            R = (byte)r;
            G = (byte)g;
            B = (byte)b;
        }

        public static Color White => new Color(255, 255, 255, 255);

        public static Color Argb(int alpha, int red, int green, int blue) => new Color(red, green, blue, alpha);

        public static Color ParseColor(string colorString)
        {
            var hex = colorString.TrimStart('#');
            uint value = Convert.ToUInt32(hex, 16);
            if (hex.Length == 6)
            {
                value |= 0xff000000;
            }
            else if (hex.Length != 8)
            {
                throw new ArgumentException("Unknown color");
            }
            return new Color((int)(value >> 16) & 0xff, (int)(value >> 8) & 0xff, (int)value & 0xff, (int)(value >> 24));
        }

        public override string ToString() => A == 255 ? $"#{R:x2}{G:x2}{B:x2}" : $"#{A:x2}{R:x2}{G:x2}{B:x2}";
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public Drawable(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public void SetColorFilter(Color color, PorterDuff.Mode mode)
        {
        }

        public override string ToString() => Name;
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) : base(color.ToString())
        {
        }
    }
}

namespace Android.Text
{
    public enum SpanTypes { ExclusiveExclusive = 33 }

    public interface ISpannable : Java.Lang.ICharSequence
    {
    }

    public interface IEditable : Java.Lang.ICharSequence
    {
        IEditable Insert(int where, string text);
        IEditable Delete(int st, int en);
    }

    public class SpannableString : Java.Lang.Object, ISpannable
    {
        private readonly string _text;

        public SpannableString(string text)
        {
            _text = text;
        }

        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags)
        {
        }

        public override string ToString() => _text;
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }
}

namespace Android.Text.Style
{
    public class StyleSpan : Java.Lang.Object
    {
        public StyleSpan(TypefaceStyle style)
        {
        }
    }

    public class ForegroundColorSpan : Java.Lang.Object
    {
        public ForegroundColorSpan(Color color)
        {
        }
    }

    public class AbsoluteSizeSpan : Java.Lang.Object
    {
        public AbsoluteSizeSpan(int size, bool dip)
        {
        }
    }
}

namespace Android.Text.Method
{
    public interface IMovementMethod
    {
    }

    public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
    {
        public static LinkMovementMethod Instance { get; } = new LinkMovementMethod();
    }
}

namespace Android.Text.Util
{
    [Flags]
    public enum MatchOptions { WebUrls = 1 }

    public static class Linkify
    {
        public static bool AddLinks(ISpannable text, MatchOptions mask) => text.ToString().Contains("://");
    }
}

namespace Android.Widget
{
    public class TextView : View
    {
        private string _text = "";

        public TextView(Context context) : base(context)
        {
        }

        public enum BufferType { Normal = 0, Spannable = 1, Editable = 2 }

        public string Text
        {
            get => _text;
            set
            {
                _text = value ?? "";
                SelectionStart = _text.Length;
                TextChanged?.Invoke(this, new TextChangedEventArgs(_text));
            }
        }

        public int SelectionStart { get; private set; }
        public float TextSize { get; set; }
        public Color TextColour { get; private set; }
        public Typeface Typeface { get; } = new Typeface();
        public GravityFlags Gravity { get; set; }
        public Android.Views.TextAlignment TextAlignment { get; set; }
        public IMovementMethod MovementMethod { get; set; }
        public IEditable EditableText => new Editable(this);

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public void SetText(Java.Lang.ICharSequence text, BufferType type) => Text = text.ToString();

        public void SetTextColor(Color color) => TextColour = color;

        public void SetHintTextColor(Color color)
        {
        }

        public void SetTypeface(Typeface tf, TypefaceStyle style)
        {
        }

        private class Editable : Java.Lang.Object, IEditable
        {
            private readonly TextView _owner;

            public Editable(TextView owner)
            {
                _owner = owner;
            }

            public IEditable Insert(int where, string text)
            {
                _owner.Text = _owner.Text.Insert(where, text);
                return this;
            }

            public IEditable Delete(int st, int en)
            {
                _owner.Text = _owner.Text.Remove(st, en - st);
                return this;
            }

            public override string ToString() => _owner.Text;
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
            Focusable = true;
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }
    }

    public class CompoundButton : Button
    {
        private bool _checked;

        public CompoundButton(Context context) : base(context)
        {
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; }
        }

        public bool Checked
        {
            get => _checked;
            set
            {
                if (_checked == value)
                {
                    return;
                }
                _checked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context)
        {
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        public string Image { get; private set; }

        public void SetImageResource(int resId) => Image = Device.DrawableFile(resId);

        public void SetImageDrawable(Drawable drawable) => Image = drawable?.Name;
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context)
        {
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context)
        {
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }
    }
}

namespace Android.InputMethodServices
{
    public class Keyboard : Java.Lang.Object
    {
        public Keyboard(Context context, int xmlLayoutResId)
        {
            Keys = Device.ResourceXml(xmlLayoutResId, "xml", "xml").Descendants("Key")
                .Select(k => ((string)k.Attribute(Device.AndroidNs + "keyLabel"),
                              ((string)k.Attribute(Device.AndroidNs + "codes")).Split(',').Select(int.Parse).ToArray()))
                .ToList();
        }

        public List<(string Label, int[] Codes)> Keys { get; }
    }

    public class KeyboardView : View
    {
        public KeyboardView(Context context) : base(context)
        {
        }

        public interface IOnKeyboardActionListener
        {
            void OnKey([GeneratedEnum] Keycode primaryCode, [GeneratedEnum] Keycode[] keyCodes);
            void OnPress([GeneratedEnum] Keycode primaryCode);
            void OnRelease([GeneratedEnum] Keycode primaryCode);
            void OnText(Java.Lang.ICharSequence text);
            void SwipeDown();
            void SwipeLeft();
            void SwipeRight();
            void SwipeUp();
        }

        public Keyboard Keyboard { get; set; }
        public bool PreviewEnabled { get; set; }
        public IOnKeyboardActionListener OnKeyboardActionListener { get; set; }
    }
}

namespace Android.Support.V7.Widget
{
    public class RecyclerView : ViewGroup
    {
        private Adapter _adapter;
        private bool _layoutPending;

        public RecyclerView(Context context) : base(context)
        {
        }

        public event EventHandler<InterceptTouchEventEventArgs> InterceptTouchEvent;

        public class InterceptTouchEventEventArgs : EventArgs
        {
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView)
            {
                ItemView = itemView;
            }

            public View ItemView { get; }
            public int AdapterPosition { get; internal set; } = -1;
        }

        public abstract class Adapter : Java.Lang.Object
        {
            internal RecyclerView Recycler { get; set; }

            public abstract int ItemCount { get; }
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public virtual int GetItemViewType(int position) => 0;

            public void NotifyDataSetChanged() => Recycler?.RequestLayout();
            public void NotifyItemChanged(int position) => Recycler?.RequestLayout();
        }

        public void SetLayoutManager(LayoutManager layout)
        {
        }

        public void SetAdapter(Adapter adapter)
        {
            _adapter = adapter;
            adapter.Recycler = this;
            RequestLayout();
        }

        public Adapter GetAdapter() => _adapter;

        /// <summary>As Android does, changes asked for in one turn of the UI thread get one layout pass, after it.</summary>
        internal void RequestLayout()
        {
            if (_layoutPending)
            {
                return;
            }
            _layoutPending = true;
            Device.Post(() =>
            {
                _layoutPending = false;
                Layout();
            });
        }

        /// <summary>A layout pass: a view holder per row, every row bound.</summary>
        private void Layout()
        {
            RemoveAllViews();
            int count = _adapter.ItemCount;
            for (int position = 0; position < count; position++)
            {
                var holder = _adapter.OnCreateViewHolder(this, _adapter.GetItemViewType(position));
                holder.AdapterPosition = position;
                AddView(holder.ItemView);
                _adapter.OnBindViewHolder(holder, position);
            }
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public LinearLayoutManager(Context context)
        {
        }
    }

    public class CardView : Android.Widget.FrameLayout
    {
        public CardView(Context context) : base(context)
        {
        }
    }
}

namespace Android.Support.V4.App
{
    public static class NotificationCompat
    {
        public class Action : Java.Lang.Object
        {
            public string Title { get; private set; }
            public PendingIntent Intent { get; private set; }

            public class Builder : Java.Lang.Object
            {
                private readonly Action _action = new Action();

                public Builder(int icon, string title, PendingIntent intent)
                {
                    _action.Title = title;
                    _action.Intent = intent;
                }

                public Action Build() => _action;
            }
        }

        public class Builder : Java.Lang.Object
        {
            private readonly Notification _notification = new Notification();

            public Builder(Context context, string channelId)
            {
            }

            public Builder SetContentTitle(string title) { _notification.Title = title; return this; }
            public Builder SetContentText(string text) { _notification.Text = text; return this; }
            public Builder SetSmallIcon(int icon) { Device.DrawableFile(icon); return this; }
            public Builder SetContentIntent(PendingIntent intent) { _notification.ContentIntent = intent; return this; }
            public Builder SetOngoing(bool ongoing) => this;
            public Builder AddAction(Action action) { _notification.Actions.Add((action.Title, action.Intent)); return this; }
            public Notification Build() => _notification;
        }
    }
}
