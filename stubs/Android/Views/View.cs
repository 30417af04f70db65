// Stand-in for Android.Views.View and ViewGroup (Mono.Android): a native view of the stand-in phone,
// with its id, background, padding, and the click and long-click a touch raises (PerformClick,
// PerformLongClick); a ViewGroup finds views by id among its children.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics.Drawables;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        int[] padding = new int[4];

        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public Android.Content.Res.Resources Resources => Context.Resources;

        public int Id { get; set; }

        public Drawable Background { get; set; }

        public bool SoundEffectsEnabled { get; set; } = true;

        public bool Clickable { get; set; }

        public bool LongClickable { get; set; }

        public event EventHandler Click;

        public event EventHandler<LongClickEventArgs> LongClick;

        public void SetPadding(int left, int top, int right, int bottom)
        {
            // Nothing here reads the padding back, unlike Android, whose PaddingLeft and the other
            // getters return it.
            padding = new[] { left, top, right, bottom };
        }

        public void SetBackgroundColor(Android.Graphics.Color color)
        {
            Background = new ColorDrawable(color);
        }

        public virtual View FindViewById(int id) => Id == id ? this : null;

        // True when a click listener ran.
        public bool PerformClick()
        {
            // No click sound plays here even when SoundEffectsEnabled is true. Adding a Click
            // handler also leaves Clickable unchanged, unlike Mono.Android, where it sets the view
            // clickable.
            if (Click == null)
                return false;
            Click(this, EventArgs.Empty);
            return true;
        }

        // True when a long-click listener handled it.
        public bool PerformLongClick()
        {
            if (LongClick == null)
                return false;
            var args = new LongClickEventArgs(true);
            LongClick(this, args);
            return args.Handled;
        }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled)
            {
                Handled = handled;
            }

            public bool Handled { get; set; }
        }
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        internal void AddView(View child) => children.Add(child);

        public override View FindViewById(int id)
        {
            if (Id == id)
                return this;
            foreach (var child in children)
            {
                var found = child.FindViewById(id);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
