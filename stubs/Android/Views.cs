// Stands in for Android.Views, Android.Widget, Android.Graphics, Android.Util and Android.Webkit of
// Mono.Android: a tree of plain views with touch listeners, keys, the window, toasts (kept for the
// host), colours, and the log (appended to logcat.txt in the stand-in's base folder).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using AndroidStandIn;

namespace Android.Views
{
    public enum Keycode
    {
        Unknown = 0,
        Back = 4,
        Num0 = 7,
        Num1 = 8,
        Num2 = 9,
        Num3 = 10,
        Num4 = 11,
        Num5 = 12,
        Num6 = 13,
        Num7 = 14,
        Num8 = 15,
        Num9 = 16,
        DpadUp = 19,
        DpadDown = 20,
        DpadLeft = 21,
        DpadRight = 22,
        VolumeUp = 24,
        VolumeDown = 25,
        Period = 56,
        ShiftLeft = 59,
        Space = 62,
        Enter = 66,
        Del = 67,
        Escape = 111,
        F1 = 131,
        F2 = 132,
        F3 = 133,
        F4 = 134
    }

    public enum KeyEventActions
    {
        Down = 0,
        Up = 1
    }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code)
        {
            Action = action;
            KeyCode = code;
        }

        public KeyEventActions Action { get; }

        public Keycode KeyCode { get; }
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        PointerDown = 5,
        PointerUp = 6,
        Mask = 255
    }

    public class MotionEvent : Java.Lang.Object
    {
        private readonly float _x;
        private readonly float _y;

        internal MotionEvent(MotionEventActions action, float x, float y)
        {
            Action = action;
            _x = x;
            _y = y;
        }

        public MotionEventActions Action { get; }

        public MotionEventActions ActionMasked => Action & MotionEventActions.Mask;

        public float GetX() => _x;

        public float GetY() => _y;
    }

    public enum SoundEffects
    {
        Click = 0
    }

    [Flags]
    public enum GravityFlags
    {
        Center = 17,
        Top = 48,
        Bottom = 80
    }

    [Flags]
    public enum WindowManagerFlags
    {
        Fullscreen = 1024
    }

    public class Window : Java.Lang.Object
    {
        public WindowManagerFlags Flags { get; private set; }

        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;
    }

    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        /// <summary>
        /// Starts at 0 here, while an Android view starts at NO_ID (-1), so FindViewById(0) matches
        /// any view whose id was never set.
        /// </summary>
        public int Id { get; set; }

        public ViewGroup Parent { get; internal set; }

        /// <summary>
        /// Position in the parent; a headless device lays nothing out, so all stay 0.
        /// </summary>
        public int Left => 0;
        public int Top => 0;
        public int Right => 0;
        public int Bottom => 0;

        public Color? BackgroundColor { get; private set; }

        public event EventHandler<TouchEventArgs> Touch;

        internal bool HasTouchListener => Touch != null;

        public virtual void SetBackgroundColor(Color color)
        {
            BackgroundColor = color;
        }

        public void PlaySoundEffect(SoundEffects soundConstant)
        {
            // Each call is recorded here; Android plays the click only when the view has sound
            // effects enabled.
            Host.AddSound(soundConstant.ToString());
        }

        /// <summary>
        /// The touch listener gets the event first; true when it handled it.
        /// </summary>
        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            var args = new TouchEventArgs(true, e);
            var touch = Touch;
            // Without a listener this returns false at once; Android would go on to the view's own
            // OnTouchEvent.
            if (touch == null)
                return false;
            touch(this, args);
            return args.Handled;
        }

        internal virtual View FindViewById(int id) => Id == id ? this : null;

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }

            public MotionEvent Event { get; }
        }
    }

    public class ViewGroup : View
    {
        private readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;

        public virtual void AddView(View child)
        {
            // Android throws IllegalStateException for this case; this stub throws
            // InvalidOperationException instead.
            if (child.Parent != null)
                throw new InvalidOperationException("The specified child already has a parent.");
            child.Parent = this;
            _children.Add(child);
        }

        public virtual void RemoveView(View child)
        {
            if (_children.Remove(child))
                child.Parent = null;
        }

        internal override View FindViewById(int id)
        {
            if (Id == id)
                return this;
            foreach (var child in _children)
            {
                var found = child.FindViewById(id);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}

namespace Android.Widget
{
    using Android.Views;

    public class GridView : ViewGroup
    {
        public GridView(Context context) : base(context)
        {
        }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    /// <summary>
    /// A shown toast's text goes to Host.Toasts.
    /// </summary>
    public class Toast : Java.Lang.Object
    {
        private readonly string _text;

        private Toast(string text)
        {
            _text = text;
        }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        /// <summary>
        /// Where on screen the toast shows: nothing a headless device keeps.
        /// </summary>
        public void SetGravity(GravityFlags gravity, int xOffset, int yOffset)
        {
        }

        public void Show() => Host.AddToast(_text);
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public Color(byte r, byte g, byte b, byte a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
        public byte A { get; }

        public int ToArgb() => A << 24 | R << 16 | G << 8 | B;

        public override string ToString() => $"#{ToArgb():X8}";
    }

    public class Rect : Java.Lang.Object
    {
        public Rect(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Left { get; }
        public int Top { get; }
        public int Right { get; }
        public int Bottom { get; }

        /// <summary>
        /// Left and top edges are inside, right and bottom are not; an empty rect holds nothing.
        /// </summary>
        public bool Contains(int x, int y) => Left < Right && Top < Bottom && x >= Left && x < Right && y >= Top && y < Bottom;
    }
}

namespace Android.Util
{
    public static class Log
    {
        private static readonly object Gate = new object();

        public static int Error(string tag, string format, params object[] args) => Write('E', tag, string.Format(format, args));

        public static int Warn(string tag, string msg) => Write('W', tag, msg);

        private static int Write(char level, string tag, string msg)
        {
            var line = $"{DateTime.Now:MM-dd HH:mm:ss.fff} {level}/{tag}: {msg}{System.Environment.NewLine}";
            lock (Gate)
                System.IO.File.AppendAllText(System.IO.Path.Combine(Host.Folder(""), "logcat.txt"), line);
            return line.Length;
        }
    }
}

namespace Android.Webkit
{
    /// <summary>
    /// DalsaVia.Droid's TouchEffect imports this namespace without using a member of it.
    /// </summary>
    internal static class WebkitNamespace
    {
    }
}
