// Stand-in for Android's views, accessibility, graphics and utility types that the app's Android
// code calls: views keep the state they are given.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;

namespace Android.Views
{
    public enum ImportantForAccessibility
    {
        Auto = 0,
        Yes = 1,
        No = 2,
        NoHideDescendants = 4
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Cancel = 3
    }

    public class MotionEvent : Java.Lang.Object
    {
        readonly float x;
        readonly float y;

        public MotionEvent(MotionEventActions action, float x, float y)
        {
            Action = action;
            this.x = x;
            this.y = y;
        }

        public MotionEventActions Action { get; }

        public MotionEventActions ActionMasked => Action;

        public float GetX() => x;

        public float GetY() => y;
    }

    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        protected View(IntPtr javaReference, JniHandleOwnership transfer)
        {
        }

        public Context Context { get; }

        public Android.Content.Res.Resources Resources => Context.Resources;

        public ImportantForAccessibility ImportantForAccessibility { get; set; }

        public string ContentDescription { get; set; }

        public bool Focusable { get; set; }

        public bool Clickable { get; set; }

        public bool Pressed { get; set; }

        public Android.Animation.StateListAnimator StateListAnimator { get; set; } = new Android.Animation.StateListAnimator();

        public void SetBackgroundResource(int resid)
        {
        }

        public virtual void DrawableHotspotChanged(float x, float y)
        {
        }

        /// <summary>
        /// Only returns Clickable; Android's View.onTouchEvent also tracks the pressed state and
        /// performs the click when a touch on a clickable view ends.
        /// </summary>
        public virtual bool OnTouchEvent(MotionEvent e) => Clickable;

        public virtual void OnInitializeAccessibilityEvent(Accessibility.AccessibilityEvent e)
        {
        }

        public void AnnounceForAccessibility(string text)
        {
        }

        public void SendAccessibilityEvent(Accessibility.EventTypes eventType)
        {
        }

        public void Layout(int l, int t, int r, int b)
        {
            // Always passes changed as true and keeps no bounds; Android passes true only when the
            // size or position changed.
            OnLayout(true, l, t, r, b);
        }

        protected virtual void OnLayout(bool changed, int l, int t, int r, int b)
        {
        }
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public event EventHandler<ChildViewAddedEventArgs> ChildViewAdded;

        public int ChildCount => children.Count;

        /// <summary>
        /// An index out of range throws ArgumentOutOfRangeException here; Android's getChildAt
        /// returns null.
        /// </summary>
        public View GetChildAt(int index) => children[index];

        /// <summary>
        /// Sets no parent and accepts a view already held by another group, which Android rejects
        /// with IllegalStateException.
        /// </summary>
        public void AddView(View child)
        {
            children.Add(child);
            ChildViewAdded?.Invoke(this, new ChildViewAddedEventArgs(child));
        }

        public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;

        public class ChildViewAddedEventArgs : EventArgs
        {
            public ChildViewAddedEventArgs(View child)
            {
                Child = child;
            }

            public View Child { get; }
        }
    }
}

namespace Android.Views.Accessibility
{
    public enum EventTypes
    {
        ViewFocused = 8,
        ViewAccessibilityFocused = 32768
    }

    public enum Action
    {
        Click = 16
    }

    public class AccessibilityEvent : Java.Lang.Object
    {
        public IList<Java.Lang.ICharSequence> Text { get; } = new List<Java.Lang.ICharSequence>();

        public static AccessibilityEvent Obtain() => new AccessibilityEvent();
    }

    /// <summary>The screen reader is on when the device's setting says so.</summary>
    public class AccessibilityManager : Java.Lang.Object
    {
        public bool IsEnabled => DeviceState.ScreenReaderOn;

        public IList<Android.AccessibilityServices.AccessibilityServiceInfo> GetEnabledAccessibilityServiceList(Android.AccessibilityServices.FeedbackFlags feedbackTypeFlags) =>
            DeviceState.ScreenReaderOn && feedbackTypeFlags.HasFlag(Android.AccessibilityServices.FeedbackFlags.Spoken)
                ? new[] { new Android.AccessibilityServices.AccessibilityServiceInfo("com.google.android.marvin.talkback/.TalkBackService") }
                : new Android.AccessibilityServices.AccessibilityServiceInfo[0];
    }
}

namespace Android.AccessibilityServices
{
    [Flags]
    public enum FeedbackFlags
    {
        Spoken = 1
    }

    public class AccessibilityServiceInfo : Java.Lang.Object
    {
        public AccessibilityServiceInfo(string id)
        {
            Id = id;
        }

        public string Id { get; }
    }
}

namespace Android.Animation
{
    public class StateListAnimator : Java.Lang.Object
    {
    }
}

namespace Android.Widget
{
    public class FrameLayout : Android.Views.ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }
    }
}

namespace Android.Text.Style
{
    public class StyleSpan : Java.Lang.Object
    {
    }
}

namespace Android
{
    public static class Resource
    {
        public static class Attribute
        {
            public const int SelectableItemBackground = 16843534;
        }
    }
}

namespace Android.Graphics
{
    public class Bitmap : Java.Lang.Object
    {
        public int Width { get; private set; }

        public int Height { get; private set; }

        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap { Width = width, Height = height };

        public sealed class Config : Java.Lang.Object
        {
            public static Config Argb8888 { get; } = new Config();
        }
    }

    public class Canvas : Java.Lang.Object
    {
        public Canvas(Bitmap bitmap)
        {
        }
    }

    public static class BitmapFactory
    {
        /// <summary>
        /// Returns an empty 0-by-0 bitmap whatever the id; Android decodes the image and gives null
        /// when it cannot.
        /// </summary>
        public static Bitmap DecodeResource(Android.Content.Res.Resources resources, int id) => new Bitmap();
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
        /// <summary>
        /// Fixed at 48; Android's base Drawable reports -1, meaning no intrinsic size.
        /// </summary>
        public int IntrinsicWidth { get; protected set; } = 48;

        public int IntrinsicHeight { get; protected set; } = 48;

        public void SetBounds(int left, int top, int right, int bottom)
        {
        }

        public virtual void Draw(Canvas canvas)
        {
        }
    }

    /// <summary>An image resource, known by its id.</summary>
    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(int resourceId)
        {
            ResourceId = resourceId;
        }

        public int ResourceId { get; }
    }

    public class GradientDrawable : Drawable
    {
    }

    public class LayerDrawable : Drawable
    {
    }
}

namespace Android.Util
{
    public interface IAttributeSet
    {
    }

    public enum ComplexUnitType
    {
        Dip = 1
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; }
    }

    public class TypedValue : Java.Lang.Object
    {
        public int ResourceId { get; set; }

        /// <summary>
        /// Every unit other than Dip is returned unchanged as pixels; Android also converts sp, pt,
        /// in and mm.
        /// </summary>
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) =>
            unit == ComplexUnitType.Dip ? value * metrics.Density : value;
    }

    public static class Log
    {
        public static int Error(string tag, string message)
        {
            Console.Error.WriteLine($"E/{tag}: {message}");
            return 0;
        }

        public static int Warn(string tag, string message)
        {
            Console.Error.WriteLine($"W/{tag}: {message}");
            return 0;
        }
    }
}

namespace Android.Locations
{
    public class Location : Java.Lang.Object
    {
        public Location(string provider)
        {
            Provider = provider;
        }

        public string Provider { get; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class Toolbar : Android.Views.ViewGroup
    {
        public Toolbar(Context context) : base(context)
        {
        }

        public string NavigationContentDescription { get; set; }
    }
}

namespace AndroidX.Core.View.Accessibility
{
    public class AccessibilityNodeInfoCompat : Java.Lang.Object
    {
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Android.Views.View, AccessibilityNodeInfoCompat> nodes =
            new System.Runtime.CompilerServices.ConditionalWeakTable<Android.Views.View, AccessibilityNodeInfoCompat>();

        /// <summary>
        /// Starts with the click action; a node from AndroidX starts with none, and Obtain there
        /// gives a new node on each call.
        /// </summary>
        public IList<AccessibilityActionCompat> ActionList { get; } = new List<AccessibilityActionCompat> { AccessibilityActionCompat.ActionClick };

        /// <summary>The accessibility node of a view, the same one each time.</summary>
        public static AccessibilityNodeInfoCompat Obtain(Android.Views.View view) => nodes.GetValue(view, _ => new AccessibilityNodeInfoCompat());

        public void AddAction(AccessibilityActionCompat action) => ActionList.Add(action);

        public bool RemoveAction(AccessibilityActionCompat action) => ActionList.Remove(action);

        public class AccessibilityActionCompat : Java.Lang.Object, Java.Lang.IIntValue
        {
            public static AccessibilityActionCompat ActionClick { get; } = new AccessibilityActionCompat((int)Android.Views.Accessibility.Action.Click, null);

            public AccessibilityActionCompat(int actionId, string label)
            {
                Id = actionId;
                Label = label;
            }

            public int Id { get; }

            public string Label { get; }

            int Java.Lang.IIntValue.IntValue => Id;
        }
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Android.App.Activity
    {
    }
}
