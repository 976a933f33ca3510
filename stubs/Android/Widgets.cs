// Stand-in for Android.Widget, Android.Text, Android.Webkit and the AndroidX/Material/CircleImageView widgets the layouts use.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.ViewPager.Widget;

namespace Android.Widget
{
    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
    }

    public class LinearLayout : ViewGroup
    {
        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }

        public LinearLayout(Context context) : base(context) { }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
    }

    public class TextView : View
    {
        string mText = "";
        public TextView(Context context) : base(context) { }
        public event EventHandler<TextChangedEventArgs> TextChanged;
        public GravityFlags Gravity { get; set; }
        public TextUtils.TruncateAt Ellipsize { get; set; }
        public int CurrentTextColor { get; private set; } = unchecked((int)0xFF000000);
        public void SetTextColor(Color color) => CurrentTextColor = color;
        public void SetText(string text) => Text = text;
        /// <summary>
        /// Line limits are ignored, as nothing here lays out text.
        /// </summary>
        public void SetMaxLines(int maxLines) { }
        public void SetSingleLine(bool singleLine) { }

        public string Text
        {
            get => mText;
            set
            {
                mText = value ?? "";
                TextChanged?.Invoke(this, new TextChangedEventArgs(mText, 0, 0, mText.Length));
            }
        }

        internal override string DumpInfo() => mText.Length == 0 ? null : "\"" + mText.Replace("\n", "\\n") + "\"";
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { Clickable = true; }
        internal override string DumpInfo() => base.DumpInfo() ?? "";
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { Clickable = true; }
        internal override string DumpInfo() => base.DumpInfo() ?? "\"\"";
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }

        // What the view shows: "@drawable/x" or the URL Picasso put in.
        internal string Image;
        public void SetImageResource(int resId) => Image = ResourceTable.Ref(resId);
        public void SetImageDrawable(Drawable drawable) => Image = Describe(drawable);
        internal static string Describe(Drawable d) => d == null ? null : d.ResId != 0 ? ResourceTable.Ref(d.ResId) : "drawable";
        internal override string DumpInfo() => Image == null ? null : "[" + Image + "]";
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { Clickable = true; }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }
        internal override string DumpInfo() => "";
    }

    public class PopupMenu : Java.Lang.Object, Android.App.IOverlay
    {
        public class MenuItemClickEventArgs : EventArgs
        {
            /// <summary>
            /// handled is dropped and there is no Handled property, unlike Xamarin's
            /// MenuItemClickEventArgs.
            /// </summary>
            public MenuItemClickEventArgs(bool handled, IMenuItem item) { Item = item; }
            public IMenuItem Item { get; }
        }

        /// <summary>
        /// The anchor is ignored; Show hands the menu to the host rather than placing a popup
        /// beside the anchor.
        /// </summary>
        public PopupMenu(Context context, View anchor) { }
        public IMenu Menu { get; } = new MenuImpl();
        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;
        public void Inflate(int menuRes) => ((MenuImpl)Menu).Inflate(menuRes);
        public void Show() => Android.App.Host.Show(this);
        public void Dismiss() => Android.App.Host.Hide(this);

        // The host's overlay: the device prints the titles and a finger chooses one.
        View Android.App.IOverlay.ContentView => null;
        void Android.App.IOverlay.Cancel() => Dismiss();
        string Android.App.IOverlay.Describe() => string.Join("\n", ((MenuImpl)Menu).Items.Select(MenuImpl.Title));

        bool Android.App.IOverlay.Choose(string text)
        {
            var item = ((MenuImpl)Menu).Items.FirstOrDefault(i => MenuImpl.Title(i) == text);
            if (item == null) return false;
            MenuItemClick?.Invoke(this, new MenuItemClickEventArgs(true, item));
            Dismiss();
            return true;
        }
    }
}

namespace Android.Text
{
    public class TextUtils : Java.Lang.Object
    {
        public sealed class TruncateAt : Java.Lang.Object
        {
            public static readonly TruncateAt End = new TruncateAt();
            TruncateAt() { }
        }
    }

    public class TextChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The arguments are dropped, so handlers get no text, start or counts, unlike Xamarin's
        /// TextChangedEventArgs, which carries them.
        /// </summary>
        public TextChangedEventArgs(IEnumerable<char> text, int start, int before, int after) { }
    }
}

namespace Android.Webkit
{
    public class WebView : ViewGroup
    {
        public WebView(Context context) : base(context) { }
        public string Url { get; private set; }
        /// <summary>
        /// Only records the URL; no page is fetched or rendered, unlike Android's WebView.
        /// </summary>
        public void LoadUrl(string url) => Url = url;
        internal override string DumpInfo() => Url == null ? "" : "[" + Url + "]";
    }

    public interface IWebResourceRequest { }

    public abstract class WebResourceError : Java.Lang.Object { }
}

namespace Android.Animation
{
    public abstract class Animator : Java.Lang.Object { }
}

namespace AndroidX.AppCompat.Widget
{
    public class AppCompatImageView : ImageView
    {
        public AppCompatImageView(Context context) : base(context) { }
    }

    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context) { }
    }
}

namespace AndroidX.ConstraintLayout.Widget
{
    public class ConstraintLayout : ViewGroup
    {
        public ConstraintLayout(Context context) : base(context) { }
    }
}

namespace AndroidX.Fragment.App
{
    // The runtime puts the fragment named here (or the NavHostFragment of NavGraph) into this view.
    public sealed class FragmentContainerView : FrameLayout
    {
        public FragmentContainerView(Context context) : base(context) { }
        public string Name { get; set; }
        public int NavGraph { get; set; }
    }
}

namespace Refractored.Controls
{
    public class CircleImageView : ImageView
    {
        public CircleImageView(Context context) : base(context) { }
    }
}

namespace Google.Android.Material.FloatingActionButton
{
    public class FloatingActionButton : ImageButton
    {
        public FloatingActionButton(Context context) : base(context) { }
    }
}

namespace Google.Android.Material.BottomNavigation
{
    public class BottomNavigationView : FrameLayout
    {
        public class NavigationItemSelectedEventArgs : EventArgs
        {
            public NavigationItemSelectedEventArgs(bool handled, IMenuItem item) { Handled = handled; Item = item; }
            public bool Handled { get; set; }
            public IMenuItem Item { get; }
        }

        public BottomNavigationView(Context context) : base(context) { }
        public IMenu Menu { get; } = new MenuImpl { Exclusive = true };
        public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;

        // Setting it is a tap on that item.
        public int SelectedItemId
        {
            get => ((MenuImpl)Menu).Items.FirstOrDefault(i => i.IsChecked)?.ItemId ?? 0;
            set { var item = Menu.FindItem(value); if (item != null) Select(item); }
        }

        // Material's item views carry the menu item ids, so a tap on one selects it.
        public void InflateMenu(int resId)
        {
            ((MenuImpl)Menu).Inflate(resId);
            RemoveAllViews();
            foreach (var item in ((MenuImpl)Menu).Items)
            {
                var tab = new TextView(Context) { Id = item.ItemId, Text = MenuImpl.Title(item) };
                tab.Click += (s, e) => Select(item);
                AddView(tab);
            }
            if (Menu.Size() > 0) Menu.GetItem(0).SetChecked(true);
        }

        void Select(IMenuItem item)
        {
            var args = new NavigationItemSelectedEventArgs(true, item);
            NavigationItemSelected?.Invoke(this, args);
            if (args.Handled) item.SetChecked(true);
        }

        internal override string DumpInfo()
        {
            var item = Menu.FindItem(SelectedItemId);
            return item == null ? "" : "[" + MenuImpl.Title(item) + "]";
        }
    }
}

namespace Google.Android.Material.Tabs
{
    // A tab per page title of the pager's adapter, as child TextViews; a tap on one shows its page.
    public class TabLayout : FrameLayout
    {
        ViewPager mPager;
        public TabLayout(Context context) : base(context) { }

        public void SetupWithViewPager(ViewPager viewPager)
        {
            if (mPager != null) mPager.mTabs = null;
            mPager = viewPager;
            if (viewPager != null) viewPager.mTabs = this;
            Populate();
        }

        internal void Populate()
        {
            RemoveAllViews();
            var adapter = mPager?.Adapter;
            for (int i = 0; adapter != null && i < adapter.Count; i++)
            {
                int position = i;
                var tab = new TextView(Context) { Text = adapter.GetPageTitle(i) ?? "" };
                tab.Click += (s, e) => mPager.CurrentItem = position;
                AddView(tab);
            }
        }

        internal override string DumpInfo() => mPager?.Adapter == null || mPager.Adapter.Count == 0 ? "" : "[" + mPager.Adapter.GetPageTitle(mPager.CurrentItem) + "]";
    }
}
