// Stand-in for Android.Views and Android.Widget: views built from the project's layout XML, menus from its
// menu XML, text, visibility and clicks.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Host;
using Android.OS;
using Android.Views;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Flags]
    public enum GravityFlags { Left = 3, Center = 17 }

    public enum WindowManagerFlags { KeepScreenOn = 128 }

    public enum WindowFeatures { NoTitle = 1 }

    public class View : Java.Lang.Object
    {
        internal string Kind = "View", IdName;

        public int Id { get; set; }
        public ViewStates Visibility { get; set; }
        public event EventHandler Click;

        internal void PerformClick() => Click?.Invoke(this, EventArgs.Empty);

        public T FindViewById<T>(int id) where T : View
        {
            foreach (var view in Tree())
                if (view.Id == id) return (T)view;
            return null;
        }

        internal virtual IEnumerable<View> Tree() { yield return this; }

        internal virtual string Describe() => "";
    }

    public class ViewGroup : View
    {
        internal readonly List<View> Children = new List<View>();

        public void AddView(View child) { lock (Looper.Sync) Children.Add(child); }
        public void RemoveAllViews() { lock (Looper.Sync) Children.Clear(); }

        internal override IEnumerable<View> Tree()
        {
            yield return this;
            View[] children;
            lock (Looper.Sync) children = Children.ToArray();
            foreach (var child in children)
                foreach (var view in child.Tree())
                    yield return view;
        }
    }

    public class Window : Java.Lang.Object
    {
        /// <summary>
        /// Flags are ignored here; on Android, KeepScreenOn keeps the screen lit.
        /// </summary>
        public void AddFlags(WindowManagerFlags flags) { }
        public bool RequestFeature(WindowFeatures feature) => true;
    }

    public class LayoutInflater : Java.Lang.Object
    {
        public static LayoutInflater From(Context context) => new LayoutInflater();

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = Resources.Inflate(resource);
            // With a root and attachToRoot, Android returns the root; this stub returns the
            // inflated view itself.
            if (root != null && attachToRoot) root.AddView(view);
            return view;
        }
    }

    public interface IMenu { }

    public interface IMenuItem
    {
        int ItemId { get; }
        Java.Lang.Object TitleFormatted { get; }
    }

    public class MenuInflater : Java.Lang.Object
    {
        public void Inflate(int menuRes, IMenu menu) => Resources.InflateMenu(menuRes, menu);
    }
}

namespace Android.Widget
{
    public class TextView : View
    {
        string text;
        /// <summary>Null reads back as empty, as on the device.</summary>
        public string Text { get => text ?? string.Empty; set => text = value; }
        public GravityFlags Gravity { get; set; }
        internal override string Describe() => "\"" + Text + "\"";
    }

    public class EditText : TextView { }

    public class Button : TextView { }

    public class ImageView : View { }

    public class LinearLayout : ViewGroup { }

    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object
    {
        readonly string text;
        Toast(string text) { this.text = text; }
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);
        public void Show() => Device.Log("toast: " + text);
    }
}
