// Stand-in for Android.Views: the view tree, the layout inflater, menus, animations and a text dump of a screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.BottomNavigation;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Flags]
    public enum GravityFlags { Center = 17 }

    public interface IViewParent
    {
        IViewParent Parent { get; }
    }

    public class View : Java.Lang.Object
    {
        public interface IOnClickListener
        {
            void OnClick(View v);
        }

        // Xamarin's Click event is one listener behind SetOnClickListener: either replaces the other.
        sealed class ClickHandlers : IOnClickListener
        {
            internal EventHandler Handlers;
            public void OnClick(View v) => Handlers?.Invoke(v, EventArgs.Empty);
        }

        IOnClickListener mOnClick;
        ViewTreeObserver mObserver;
        int mBackgroundRes;

        public View(Context context) { Context = context; }
        public Context Context { get; }
        public int Id { get; set; } = -1;
        public ViewStates Visibility { get; set; }
        public void SetVisibility(ViewStates visibility) => Visibility = visibility;
        public bool Enabled { get; set; } = true;
        public bool Clickable { get; set; }
        public IViewParent Parent { get; internal set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        /// <summary>
        /// Height is always 0, and the sizing, padding, layout and drawing calls below do nothing,
        /// since this stub never measures or draws; on Android these change what the next layout
        /// pass produces.
        /// </summary>
        public int Height => 0;
        public ViewTreeObserver ViewTreeObserver => mObserver ??= new ViewTreeObserver();
        public Drawable Background => mBackgroundRes == 0 ? null : Resources.ForId(mBackgroundRes);
        public void SetBackgroundResource(int resid) => mBackgroundRes = resid;
        public void SetMinimumHeight(int minHeight) { }
        public void SetPadding(int left, int top, int right, int bottom) { }
        public void RequestLayout() { }
        public void Invalidate() { }
        public void BringToFront() { }
        public void StartAnimation(Animations.Animation animation) => animation.Run();

        public event EventHandler Click
        {
            add
            {
                if (!(mOnClick is ClickHandlers)) SetOnClickListener(new ClickHandlers());
                ((ClickHandlers)mOnClick).Handlers += value;
            }
            remove { if (mOnClick is ClickHandlers c) c.Handlers -= value; }
        }

        public void SetOnClickListener(IOnClickListener l)
        {
            mOnClick = l;
            Clickable = true;
        }

        public bool PerformClick()
        {
            if (mOnClick == null) return false;
            mOnClick.OnClick(this);
            return true;
        }

        public View FindViewById(int id) => id == -1 ? null : Find(id);

        public T FindViewById<T>(int id) where T : View
        {
            var v = FindViewById(id);
            return v == null || v is T ? (T)v : throw new InvalidCastException($"{ResourceTable.Name(id)} is a {v.GetType().Name}, not a {typeof(T).Name}");
        }

        internal virtual View Find(int id) => Id == id ? this : null;
        internal bool HasGlobalLayoutListeners => mObserver != null && mObserver.mGlobal.Count > 0;

        // What the screen dump shows after the id and class: null = nothing worth a line of its own.
        internal virtual string DumpInfo() => null;
    }

    public abstract class ViewGroup : View, IViewParent
    {
        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1, WrapContent = -2;
            public LayoutParams(int width, int height) { }
        }

        readonly List<View> mChildren = new List<View>();
        protected ViewGroup(Context context) : base(context) { }
        public int ChildCount => mChildren.Count;
        public View GetChildAt(int index) => index >= 0 && index < mChildren.Count ? mChildren[index] : null;
        public void SetClipToPadding(bool clipToPadding) { }

        public virtual void AddView(View child)
        {
            if (child.Parent != null) throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            mChildren.Add(child);
            child.Parent = this;
        }

        public virtual void RemoveView(View view)
        {
            if (mChildren.Remove(view)) view.Parent = null;
        }

        public void RemoveAllViews()
        {
            foreach (var c in mChildren) c.Parent = null;
            mChildren.Clear();
        }

        internal override View Find(int id) => base.Find(id) ?? mChildren.Select(c => c.Find(id)).FirstOrDefault(v => v != null);
    }

    public sealed class ViewTreeObserver : Java.Lang.Object
    {
        public interface IOnGlobalLayoutListener
        {
            void OnGlobalLayout();
        }

        internal readonly List<IOnGlobalLayoutListener> mGlobal = new List<IOnGlobalLayoutListener>();
        internal ViewTreeObserver() { }
        public void AddOnGlobalLayoutListener(IOnGlobalLayoutListener listener) => mGlobal.Add(listener);
        public void RemoveOnGlobalLayoutListener(IOnGlobalLayoutListener victim) => mGlobal.Remove(victim);

        public void DispatchOnGlobalLayout()
        {
            foreach (var l in mGlobal.ToArray()) l.OnGlobalLayout();
        }
    }

    static class UiQueue
    {
        // Runs after the current UI message, the way layout passes and animation frames do.
        internal static void Post(Action action) => Android.App.Host.Post(action);
    }

    public class LayoutInflater : Java.Lang.Object
    {
        static Dictionary<string, Type> sTypes;
        readonly Context mContext;
        LayoutInflater(Context context) { mContext = context; }
        public static LayoutInflater From(Context context) => new LayoutInflater(context);
        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var e = Layout(resource);
            if (e.Name.LocalName == "merge")
            {
                if (root == null || !attachToRoot) throw new InvalidOperationException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                AddChildren(e, root);
                return root;
            }
            var v = Create(e);
            if (root == null || !attachToRoot) return v;
            root.AddView(v);
            return root;
        }

        static XElement Layout(int id) => ResourceTable.Xml(id)?.Root ?? throw new InvalidOperationException("No layout resource " + ResourceTable.Ref(id));

        View Create(XElement e)
        {
            var tag = e.Name.LocalName;
            if (tag == "view") tag = (string)e.Attribute("class");
            // ImageView maps to AppCompatImageView, as AppCompat's inflater does; other tags match
            // a type by their simple class name, so the package part is ignored.
            var name = tag == "ImageView" ? "AppCompatImageView" : tag == "fragment" ? "FragmentContainerView" : tag.Substring(tag.LastIndexOf('.') + 1);
            sTypes ??= typeof(View).Assembly.GetTypes().Where(t => t.IsPublic && !t.IsAbstract && typeof(View).IsAssignableFrom(t))
                .GroupBy(t => t.Name).ToDictionary(g => g.Key, g => g.First());
            // A tag with no matching public View type becomes a FrameLayout if it has child
            // elements and a plain View otherwise, where Android's inflater throws an
            // InflateException for an unknown class.
            var type = sTypes.TryGetValue(name, out var t) ? t : e.HasElements ? typeof(FrameLayout) : typeof(View);
            var v = (View)Activator.CreateInstance(type, mContext);
            Apply(e, v);
            switch (v)
            {
                case TextView tv when e.Attribute(ResourceTable.NsAndroid + "text") is XAttribute text:
                    tv.Text = text.Value.StartsWith("@string/") ? ResourceTable.GetString(ResourceTable.Id("string", text.Value.Substring(8))) : text.Value;
                    break;
                case BottomNavigationView nav when e.Attribute(ResourceTable.NsApp + "menu") is XAttribute menu:
                    nav.InflateMenu(RefId(menu.Value));
                    break;
                case FragmentContainerView fcv:
                    fcv.Name = (string)e.Attribute(ResourceTable.NsAndroid + "name") ?? (string)e.Attribute("class");
                    fcv.NavGraph = RefId((string)e.Attribute(ResourceTable.NsApp + "navGraph"));
                    break;
                case ViewGroup g:
                    AddChildren(e, g);
                    break;
            }
            return v;
        }

        /// <summary>
        /// Only android:id and android:visibility are read here; sizes, margins, gravity and every
        /// other attribute are dropped, unlike Android's inflater.
        /// </summary>
        static void Apply(XElement e, View v)
        {
            var id = (string)e.Attribute(ResourceTable.NsAndroid + "id");
            if (id != null) v.Id = RefId(id);
            switch ((string)e.Attribute(ResourceTable.NsAndroid + "visibility"))
            {
                case "invisible": v.Visibility = ViewStates.Invisible; break;
                case "gone": v.Visibility = ViewStates.Gone; break;
                case "visible": v.Visibility = ViewStates.Visible; break;
            }
        }

        void AddChildren(XElement parent, ViewGroup g)
        {
            foreach (var e in parent.Elements())
            {
                if (e.Name.LocalName != "include") { g.AddView(Create(e)); continue; }
                var layout = Layout(RefId((string)e.Attribute("layout")));
                if (layout.Name.LocalName == "merge") { AddChildren(layout, g); continue; }
                var v = Create(layout);
                Apply(e, v);
                g.AddView(v);
            }
        }

        // "@+id/x", "@id/x", "@menu/x", ... -> the app's resource id (0 if none).
        static int RefId(string value)
        {
            // Framework references such as @android:id/... give 0, so views that use them get no
            // id, whereas Android gives them the framework's id.
            if (value == null || !value.StartsWith("@") || value.StartsWith("@android:")) return 0;
            var slash = value.IndexOf('/');
            return ResourceTable.Id(value.Substring(1, slash - 1).TrimStart('+'), value.Substring(slash + 1));
        }
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        int Order { get; }
        Java.Lang.ICharSequence TitleFormatted { get; }
        bool IsChecked { get; }
        IMenuItem SetChecked(bool @checked);
    }

    public interface IMenu
    {
        IMenuItem Add(int groupId, int itemId, int order, string title);
        IMenuItem FindItem(int id);
        IMenuItem GetItem(int index);
        int Size();
    }

    sealed class MenuImpl : IMenu
    {
        sealed class Item : IMenuItem
        {
            internal MenuImpl Menu;
            internal string Title;
            bool mChecked;
            public int ItemId { get; internal set; }
            public int Order { get; internal set; }
            public Java.Lang.ICharSequence TitleFormatted => new Java.Lang.String(Title);
            public bool IsChecked => mChecked;

            public IMenuItem SetChecked(bool @checked)
            {
                if (@checked && Menu.Exclusive) foreach (Item i in Menu.mItems) i.mChecked = false;
                mChecked = @checked;
                return this;
            }
        }

        readonly List<IMenuItem> mItems = new List<IMenuItem>();
        internal bool Exclusive;
        internal IEnumerable<IMenuItem> Items => mItems;

        /// <summary>
        /// groupId is ignored, so menu groups are not kept.
        /// </summary>
        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            var item = new Item { Menu = this, ItemId = itemId, Order = order, Title = title };
            mItems.Insert(mItems.Count(i => i.Order <= order), item);
            return item;
        }

        public IMenuItem FindItem(int id) => mItems.FirstOrDefault(i => i.ItemId == id);
        public IMenuItem GetItem(int index) => mItems[index];
        public int Size() => mItems.Count;
        internal static string Title(IMenuItem item) => ((Item)item).Title;

        internal void Inflate(int menuRes)
        {
            var root = ResourceTable.Xml(menuRes)?.Root ?? throw new InvalidOperationException("No menu resource " + ResourceTable.Ref(menuRes));
            // Descendants flattens nested submenu items into this one menu, where Android builds a
            // SubMenu for them.
            foreach (var e in root.Descendants().Where(d => d.Name.LocalName == "item"))
            {
                var title = (string)e.Attribute(ResourceTable.NsAndroid + "title") ?? "";
                if (title.StartsWith("@string/")) title = ResourceTable.GetString(ResourceTable.Id("string", title.Substring(8)));
                var id = ((string)e.Attribute(ResourceTable.NsAndroid + "id"))?.Split('/').Last();
                int.TryParse((string)e.Attribute(ResourceTable.NsAndroid + "orderInCategory"), out var order);
                Add(0, ResourceTable.Id("id", id), order, title);
            }
        }
    }

    // The device's and the tests' view of a screen: a text dump, finding a view, and a finger's tap.
    public static class ViewDump
    {
        public static string Dump(View root)
        {
            var sb = new StringBuilder();
            Append(sb, root, 0);
            return sb.ToString();
        }

        static void Append(StringBuilder sb, View v, int depth)
        {
            if (v == null || v.Visibility != ViewStates.Visible) return;
            var name = ResourceTable.Name(v.Id);
            var info = v.DumpInfo();
            if (name != null || info != null)
            {
                sb.Append(' ', depth++ * 2).Append(name == null ? "" : name + " ").Append(v.GetType().Name);
                sb.Append(string.IsNullOrEmpty(info) ? "" : " " + info).AppendLine(v.Enabled ? "" : " (disabled)");
            }
            var g = v as ViewGroup;
            for (int i = 0; g != null && i < g.ChildCount; i++)
            {
                if (g is RecyclerView rv) sb.Append(' ', depth * 2).Append('#').Append(rv.GetChildViewHolder(g.GetChildAt(i)).LayoutPosition).AppendLine();
                Append(sb, g.GetChildAt(i), g is RecyclerView ? depth + 1 : depth);
            }
        }

        // A visible view by id name, else by its exact text. With row >= 0: inside that row of a list
        // (the row itself when the name is the list's id).
        public static View Find(View root, string idOrText, int row = -1)
        {
            if (row < 0) return Match(root, idOrText);
            int id = ResourceTable.Id("id", idOrText);
            foreach (var rv in All(root).OfType<RecyclerView>())
            {
                var h = rv.FindViewHolderForAdapterPosition(row);
                var v = h == null ? null : id != 0 && rv.Id == id ? h.ItemView : Match(h.ItemView, idOrText);
                if (v != null) return v;
            }
            return null;
        }

        // A finger's tap: the nearest clickable view at or above v gets it; a disabled one swallows it.
        public static bool Tap(View v)
        {
            for (; v != null; v = v.Parent as View)
                if (v.Clickable) return v.Enabled && v.PerformClick();
            return false;
        }

        static View Match(View root, string idOrText)
        {
            int id = ResourceTable.Id("id", idOrText);
            var all = All(root).ToList();
            return all.FirstOrDefault(v => id != 0 && v.Id == id) ?? all.FirstOrDefault(v => v is TextView t && t.Text == idOrText);
        }

        // The visible views of a tree, root first.
        public static IEnumerable<View> All(View v)
        {
            if (v == null || v.Visibility != ViewStates.Visible) yield break;
            yield return v;
            if (v is ViewGroup g)
                for (int i = 0; i < g.ChildCount; i++)
                    foreach (var c in All(g.GetChildAt(i))) yield return c;
        }
    }
}

namespace Android.Views.Animations
{
    public abstract class Animation : Java.Lang.Object
    {
        public interface IAnimationListener
        {
            void OnAnimationEnd(Animation animation);
            void OnAnimationRepeat(Animation animation);
            void OnAnimationStart(Animation animation);
        }

        IAnimationListener mListener;
        public virtual long Duration { get; set; }
        public long StartOffset { get; set; }
        public void SetAnimationListener(IAnimationListener listener) => mListener = listener;
        internal virtual IEnumerable<Animation> All() { yield return this; }

        // No frames: every animation of the tree starts and ends in one later UI message.
        internal void Run()
        {
            var all = All().ToList();
            UiQueue.Post(() =>
            {
                foreach (var a in all) a.mListener?.OnAnimationStart(a);
                foreach (var a in all) a.mListener?.OnAnimationEnd(a);
            });
        }
    }

    sealed class XmlAnimation : Animation { }

    public class AnimationSet : Animation
    {
        long? mDuration;
        public AnimationSet(bool shareInterpolator) { }
        public IList<Animation> Animations { get; } = new List<Animation>();
        public override long Duration { get => mDuration ?? Animations.Select(a => a.Duration).DefaultIfEmpty().Max(); set => mDuration = value; }
        internal override IEnumerable<Animation> All() => base.All().Concat(Animations.SelectMany(a => a.All()));
    }

    public class AnimationUtils : Java.Lang.Object
    {
        public static Animation LoadAnimation(Context context, int id) =>
            Parse(ResourceTable.Xml(id)?.Root ?? throw new InvalidOperationException("No animation resource " + ResourceTable.Ref(id)));

        static Animation Parse(XElement e)
        {
            // Every element other than set becomes an XmlAnimation that carries only duration and
            // startOffset; alpha, translate, scale and rotate values are dropped, and Run waits
            // for neither startOffset nor duration.
            Animation a = e.Name.LocalName == "set" ? new AnimationSet(true) : new XmlAnimation();
            if (long.TryParse((string)e.Attribute(ResourceTable.NsAndroid + "duration"), out var d)) a.Duration = d;
            if (long.TryParse((string)e.Attribute(ResourceTable.NsAndroid + "startOffset"), out var o)) a.StartOffset = o;
            if (a is AnimationSet set) foreach (var c in e.Elements()) set.Animations.Add(Parse(c));
            return a;
        }
    }
}
