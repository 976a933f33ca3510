// Stand-in for AndroidX.Fragment.App and AndroidX.Navigation: fragment managers, transactions, back stacks and the navigation host.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.Navigation.Fragment;

namespace AndroidX.Fragment.App
{
    public class FragmentActivity : Activity
    {
        FragmentManager mFragments;
        public FragmentManager SupportFragmentManager => mFragments ??= new FragmentManager(this, null);

        public override void OnBackPressed()
        {
            if (!SupportFragmentManager.PopForBack()) base.OnBackPressed();
        }

        internal override void OnContentChanged() => SupportFragmentManager.AttachContainers(DecorView);
        internal override void PerformCreate() { SupportFragmentManager.Dispatch(Fragment.Created); base.PerformCreate(); }
        internal override void PerformStart() { SupportFragmentManager.Dispatch(Fragment.ViewCreated); base.PerformStart(); SupportFragmentManager.Dispatch(Fragment.Started); }
        internal override void PerformResume() { base.PerformResume(); SupportFragmentManager.Dispatch(Fragment.Resumed); }
        internal override void PerformPause() { SupportFragmentManager.Dispatch(Fragment.Started); base.PerformPause(); }
        internal override void PerformStop() { SupportFragmentManager.Dispatch(Fragment.ViewCreated); base.PerformStop(); }
        internal override void PerformDestroy() { SupportFragmentManager.Dispatch(Fragment.Initializing); base.PerformDestroy(); }
    }

    public class Fragment : Java.Lang.Object
    {
        internal const int Initializing = 0, Created = 1, ViewCreated = 2, Started = 3, Resumed = 4;
        internal int mState, mContainerId;
        internal string mTag;
        internal FragmentManager mManager;
        internal Bundle mSavedState;
        FragmentManager mChild;

        public FragmentActivity Activity => mManager?.Activity;
        public View View { get; private set; }
        public Bundle Arguments { get; set; }
        public FragmentManager FragmentManager => mManager;
        public FragmentManager ChildFragmentManager => mChild ??= new FragmentManager(null, this);
        public bool IsAdded => mManager != null && mManager.mAdded.Contains(this);
        public LayoutInflater LayoutInflater => LayoutInflater.From(Activity);

        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnDestroyView() { }
        public virtual void OnDestroy() { }
        public virtual void OnSaveInstanceState(Bundle outState) { }
        public void StartActivity(Intent intent) => Activity.StartActivity(intent);
        /// <summary>
        /// PostponeEnterTransition and StartPostponedEnterTransition are empty in this stub. In
        /// AndroidX the first holds back the entering fragment's transition until the second is
        /// called. Here a fragment's view is added as soon as the fragment reaches ViewCreated.
        /// </summary>
        public void PostponeEnterTransition() { }
        public void StartPostponedEnterTransition() { }

        internal void MoveTo(int target)
        {
            while (mState < target)
                switch (mState)
                {
                    case Initializing: OnCreate(mSavedState); Step(Created); break;
                    case Created: CreateView(); Step(ViewCreated); break;
                    case ViewCreated: Step(Started); break;
                    default: OnResume(); Step(Resumed); break;
                }
            while (mState > target)
                switch (mState)
                {
                    case Resumed: Step(Started); OnPause(); break;
                    case Started: Step(ViewCreated); break;
                    case ViewCreated:
                        Step(Created);
                        OnDestroyView();
                        (View?.Parent as ViewGroup)?.RemoveView(View);
                        View = null;
                        break;
                    default: Step(Initializing); OnDestroy(); mSavedState = null; break;
                }
        }

        // Children follow: up after this fragment, down before it.
        void Step(int state)
        {
            if (state > mState) mState = state;
            mChild?.Dispatch(state);
            mState = state;
        }

        void CreateView()
        {
            var container = mManager.FindContainer(this);
            View = OnCreateView(LayoutInflater.From(Activity), container, mSavedState);
            if (View == null) return;
            container.AddView(View);
            ChildFragmentManager.AttachContainers(View);
            OnViewCreated(View, mSavedState);
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        internal sealed class Record
        {
            internal string Name;
            internal Fragment Primary;
            internal readonly List<(bool Added, Fragment Fragment)> Ops = new List<(bool, Fragment)>();
        }

        readonly FragmentActivity mActivity;
        readonly Fragment mParent;
        internal readonly List<Fragment> mAdded = new List<Fragment>();
        internal readonly List<Record> mBackStack = new List<Record>();
        internal Fragment mPrimaryNav;
        int mState;

        internal FragmentManager(FragmentActivity activity, Fragment parent) { mActivity = activity; mParent = parent; mState = parent?.mState ?? 0; }

        // A pager's page: the one already made for this page of this pager (kept while the pager's view was away), else a new one.
        internal Fragment AddPage(ViewGroup pager, int position, Func<Fragment> make)
        {
            var tag = "android:switcher:" + pager.Id + ":" + position;
            var f = mAdded.FirstOrDefault(a => a.mTag == tag);
            if (f != null) return f;
            f = make();
            f.mTag = tag;
            f.mContainerId = pager.Id;
            Add(f);
            return f;
        }

        internal FragmentActivity Activity => mActivity ?? mParent.Activity;
        public event EventHandler BackStackChanged;
        public IList<Fragment> Fragments => mAdded.ToList();
        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);
        public Fragment FindFragmentById(int id) => mAdded.LastOrDefault(f => f.mContainerId == id);
        public void PopBackStack() => Host.Post(() => PopBackStackImmediate());

        internal bool PopBackStackImmediate()
        {
            if (mBackStack.Count == 0) return false;
            var record = mBackStack[mBackStack.Count - 1];
            mBackStack.RemoveAt(mBackStack.Count - 1);
            for (int i = record.Ops.Count - 1; i >= 0; i--)
                if (record.Ops[i].Added) Remove(record.Ops[i].Fragment, false);
                else Add(record.Ops[i].Fragment);
            if (record.Primary != null) mPrimaryNav = record.Primary;
            OnBackStackChanged();
            return true;
        }

        internal void OnBackStackChanged() => BackStackChanged?.Invoke(this, EventArgs.Empty);

        // The back key: the primary navigation fragment's children first, then this back stack.
        internal bool PopForBack() => (mPrimaryNav != null && mPrimaryNav.IsAdded && mPrimaryNav.ChildFragmentManager.PopForBack()) || PopBackStackImmediate();

        internal void Dispatch(int state)
        {
            mState = state;
            foreach (var f in mAdded.ToList()) f.MoveTo(state);
        }

        internal void Add(Fragment f)
        {
            f.mManager = this;
            mAdded.Add(f);
            f.MoveTo(mState);
        }

        // Kept: the fragment is on the back stack and loses only its view.
        internal void Remove(Fragment f, bool kept)
        {
            f.MoveTo(kept ? Fragment.Created : Fragment.Initializing);
            mAdded.Remove(f);
            if (mPrimaryNav == f) mPrimaryNav = null;
            if (!kept) f.mManager = null;
        }

        internal ViewGroup FindContainer(Fragment f)
        {
            var root = mParent != null ? mParent.View : mActivity.DecorView;
            return root?.FindViewById(f.mContainerId) as ViewGroup
                ?? throw new InvalidOperationException("No view found for id 0x" + f.mContainerId.ToString("x") + " (" + ResourceTable.Name(f.mContainerId) + ") for fragment " + f.GetType().Name);
        }

        // The fragments a layout names (FragmentContainerView android:name / app:navGraph) are made with their views at once.
        internal void AttachContainers(View root)
        {
            if (root is FragmentContainerView c && (c.Name != null || c.NavGraph != 0) && FindFragmentById(c.Id) == null)
            {
                var f = c.NavGraph != 0 ? NavHostFragment.Create(c.NavGraph) : (Fragment)Activator.CreateInstance(Navigation.Navigation.FindType(c.Name));
                f.mContainerId = c.Id;
                if (f is NavHostFragment) mPrimaryNav = f;
                f.mManager = this;
                mAdded.Add(f);
                f.MoveTo(Math.Max(mState, Fragment.ViewCreated));
                return;
            }
            if (root is ViewGroup g && !(root is FragmentContainerView))
                for (int i = 0; i < g.ChildCount; i++) AttachContainers(g.GetChildAt(i));
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentManager mManager;
        readonly List<(bool Replace, int Container, Fragment Fragment)> mOps = new List<(bool, int, Fragment)>();
        string mName;
        bool mBackStack;
        Fragment mPrimaryNav;

        internal FragmentTransaction(FragmentManager manager) { mManager = manager; }
        public FragmentTransaction Add(int containerViewId, Fragment fragment) { mOps.Add((false, containerViewId, fragment)); return this; }
        public FragmentTransaction Replace(int containerViewId, Fragment fragment) { mOps.Add((true, containerViewId, fragment)); return this; }
        public FragmentTransaction AddToBackStack(string name) { mBackStack = true; mName = name; return this; }
        /// <summary>
        /// SetTransition, SetReorderingAllowed and SetAllowOptimization only return the transaction
        /// and drop their argument. No transition animation is set, and operations are never
        /// reordered or merged as AndroidX may do when reordering is allowed.
        /// </summary>
        public FragmentTransaction SetTransition(int transit) => this;
        public FragmentTransaction SetReorderingAllowed(bool reorderingAllowed) => this;
        public FragmentTransaction SetAllowOptimization(bool allowOptimization) => this;
        internal FragmentTransaction SetPrimaryNavigationFragment(Fragment fragment) { mPrimaryNav = fragment; return this; }

        public int Commit()
        {
            Host.Post(Execute);
            return mBackStack ? mManager.mBackStack.Count : -1;
        }

        internal void Execute()
        {
            var record = new FragmentManager.Record { Name = mName };
            foreach (var (replace, container, f) in mOps)
            {
                if (replace)
                    foreach (var old in mManager.mAdded.Where(a => a.mContainerId == container && a != f).ToList())
                    {
                        mManager.Remove(old, mBackStack);
                        record.Ops.Add((false, old));
                    }
                f.mContainerId = container;
                mManager.Add(f);
                record.Ops.Add((true, f));
            }
            if (mPrimaryNav != null)
            {
                record.Primary = mManager.mPrimaryNav;
                mManager.mPrimaryNav = mPrimaryNav;
            }
            if (!mBackStack) return;
            mManager.mBackStack.Add(record);
            mManager.OnBackStackChanged();
        }
    }
}

namespace AndroidX.Fragment.App
{
    public abstract class FragmentPagerAdapter : AndroidX.ViewPager.Widget.PagerAdapter
    {
        readonly FragmentManager mFragmentManager;
        protected FragmentPagerAdapter(FragmentManager fm) { mFragmentManager = fm; }
        public abstract Fragment GetItem(int position);
        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position) => mFragmentManager.AddPage(container, position, () => GetItem(position));
        /// <summary>
        /// DestroyItem here removes the page's fragment from the manager and moves it to
        /// Initializing, so OnDestroy runs. A later InstantiateItem for that position then calls
        /// GetItem for a new fragment. AndroidX's FragmentPagerAdapter detaches the fragment
        /// instead: it stays in the manager and only its view is destroyed.
        /// </summary>
        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object) => mFragmentManager.Remove((Fragment)@object, false);
        public override bool IsViewFromObject(View view, Java.Lang.Object @object) => ((Fragment)@object).View == view;
    }

    // Here pages are kept and removed the same way as FragmentPagerAdapter's (no saved page state).
    public abstract class FragmentStatePagerAdapter : FragmentPagerAdapter
    {
        protected FragmentStatePagerAdapter(FragmentManager fm) : base(fm) { }
    }
}

namespace AndroidX.Navigation
{
    public sealed class NavController : Java.Lang.Object
    {
        readonly NavHostFragment mHost;
        readonly int mGraphId;
        readonly Dictionary<int, Bundle> mSaved = new Dictionary<int, Bundle>();
        XElement mGraph;

        internal NavController(NavHostFragment host, int graphId)
        {
            mHost = host;
            mGraphId = graphId;
            Fragments.BackStackChanged += (s, e) => DestinationChanged?.Invoke(CurrentDestinationId);
        }

        internal event Action<int> DestinationChanged;
        FragmentManager Fragments => mHost.ChildFragmentManager;
        XElement Graph => mGraph ??= ResourceTable.Xml(mGraphId)?.Root ?? throw new InvalidOperationException("No navigation resource " + ResourceTable.Ref(mGraphId));
        internal int StartDestinationId => Ref((string)Graph.Attribute(ResourceTable.NsApp + "startDestination"));
        internal int CurrentDestinationId => Fragments.mBackStack.LastOrDefault(r => r.Name != null) is FragmentManager.Record r ? int.Parse(r.Name) : StartDestinationId;

        static int Ref(string value) => value == null ? 0 : ResourceTable.Id("id", value.Substring(value.IndexOf('/') + 1));
        static int IdOf(XElement e) => Ref((string)e.Attribute(ResourceTable.NsAndroid + "id"));
        XElement Destination(int id) => Graph.Elements().FirstOrDefault(e => e.Name.LocalName != "action" && IdOf(e) == id);

        public void Navigate(int resId) => Navigate(resId, null);

        public void Navigate(int resId, Bundle args)
        {
            var current = Destination(CurrentDestinationId);
            var action = current?.Elements("action").Concat(Graph.Elements("action")).FirstOrDefault(a => IdOf(a) == resId);
            int id = action != null ? Ref((string)action.Attribute(ResourceTable.NsApp + "destination")) : resId;
            if (Destination(id) == null)
                throw new ArgumentException("Navigation action/destination " + ResourceTable.Name(resId) + " cannot be found from the current destination " + ResourceTable.Name(CurrentDestinationId));
            Show(id, args, true, null);
        }

        public bool NavigateUp() => Fragments.PopBackStackImmediate();

        internal void ShowStart() => Show(StartDestinationId, null, false, null);

        void Show(int id, Bundle args, bool backStack, Bundle saved)
        {
            var f = (global::AndroidX.Fragment.App.Fragment)Activator.CreateInstance(Navigation.FindType((string)Destination(id).Attribute(ResourceTable.NsAndroid + "name")));
            f.Arguments = args;
            f.mSavedState = saved;
            var t = Fragments.BeginTransaction().Replace(mHost.mContainerId, f).SetPrimaryNavigationFragment(f);
            if (backStack) t.AddToBackStack(id.ToString());
            t.Execute();
            if (!backStack) DestinationChanged?.Invoke(id);
        }

        // A bottom navigation item: back to the start destination, then (unless it is the start) the item's
        // destination, restoring what it saved when it was last left this way.
        internal bool NavigateTopLevel(int id)
        {
            if (Destination(id) == null) return false;
            int current = CurrentDestinationId;
            if (current == id) return true;
            var fm = Fragments;
            var shown = fm.FindFragmentById(mHost.mContainerId);
            if (shown != null && current != StartDestinationId)
            {
                var state = new Bundle();
                shown.OnSaveInstanceState(state);
                mSaved[current] = state;
            }
            // The start destination's fragment stays (without its view while it is away); the rest of the stack goes.
            var start = fm.mBackStack.Count > 0 ? fm.mBackStack[0].Ops.First(o => !o.Added).Fragment : shown;
            foreach (var record in Enumerable.Reverse(fm.mBackStack))
                foreach (var op in Enumerable.Reverse(record.Ops))
                    if (op.Added) fm.Remove(op.Fragment, false);
            fm.mBackStack.Clear();
            fm.mPrimaryNav = start;
            if (id == StartDestinationId)
            {
                if (!fm.mAdded.Contains(start)) fm.Add(start);
                fm.OnBackStackChanged();
                return true;
            }
            if (!fm.mAdded.Contains(start)) fm.mAdded.Add(start);
            Show(id, null, true, mSaved.Remove(id, out var saved) ? saved : null);
            return true;
        }
    }

    public static class Navigation
    {
        static readonly ConditionalWeakTable<View, NavController> sControllers = new ConditionalWeakTable<View, NavController>();

        internal static void Register(View view, NavController controller) => sControllers.AddOrUpdate(view, controller);

        internal static Type FindType(string name) =>
            AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null)
            ?? throw new InvalidOperationException("Unable to instantiate fragment " + name + ": make sure class name exists");

        public static NavController FindNavController(Activity activity, int viewId) =>
            FindNavController(activity.FindViewById(viewId) ?? throw new ArgumentException("ID does not reference a View inside this Activity"));

        public static NavController FindNavController(View view)
        {
            for (var v = view; v != null; v = v.Parent as View)
                if (sControllers.TryGetValue(v, out var c)) return c;
            throw new InvalidOperationException("View " + view + " does not have a NavController set");
        }
    }
}

namespace AndroidX.Navigation.Fragment
{
    public class NavHostFragment : AndroidX.Fragment.App.Fragment
    {
        int mGraphId;
        NavController mController;
        public static NavHostFragment Create(int graphResId) => new NavHostFragment { mGraphId = graphResId };
        public NavController NavController => mController ??= new NavController(this, mGraphId);

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => new FrameLayout(Activity) { Id = mContainerId };

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            // The controller is found from the host's view and from the container it sits in.
            Navigation.Register(view, NavController);
            Navigation.Register((View)view.Parent, NavController);
            if (ChildFragmentManager.mAdded.Count == 0 && ChildFragmentManager.mBackStack.Count == 0) NavController.ShowStart();
        }
    }
}

namespace AndroidX.Navigation.UI
{
    public static class NavigationUI
    {
        public static void SetupWithNavController(Google.Android.Material.BottomNavigation.BottomNavigationView bottomNavigationView, NavController navController)
        {
            bottomNavigationView.NavigationItemSelected += (s, e) => e.Handled = navController.NavigateTopLevel(e.Item.ItemId);
            navController.DestinationChanged += id => bottomNavigationView.Menu.FindItem(id)?.SetChecked(true);
        }
    }
}
