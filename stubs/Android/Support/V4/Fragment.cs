// Stand-in for Android.Support.V4.App (Xamarin.Android.Support.Fragment): Fragment, FragmentActivity, FragmentManager, FragmentTransaction, ActivityCompat.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidStandIn;

namespace Android.Support.V4.App
{
    public class Fragment : Java.Lang.Object
    {
        FragmentManager childFragmentManager;

        public Fragment()
        {
        }

        public Bundle Arguments { get; set; }

        public FragmentActivity Activity { get; internal set; }

        public FragmentManager FragmentManager { get; internal set; }

        public Fragment ParentFragment { get; internal set; }

        public FragmentManager ChildFragmentManager => childFragmentManager ??= new FragmentManagerImpl(Activity, this);

        public global::Android.Views.View View { get; internal set; }

        public string Tag { get; internal set; }

        public int Id { get; internal set; }

        internal bool IsAdded { get; set; }

        internal bool IsHidden { get; set; }

        internal bool IsDetached { get; set; }

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual global::Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return null;
        }

        public virtual void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
        }

        /// <summary>
        /// A fragment with no activity fails here with a NullReferenceException; the support
        /// library throws IllegalStateException saying the fragment is not attached to an activity.
        /// </summary>
        public void StartActivity(Intent intent)
        {
            Activity.StartActivity(intent);
        }

        /// <summary>The result comes back to this fragment's OnActivityResult through its activity.</summary>
        public void StartActivityForResult(Intent intent, int requestCode)
        {
            Activity.StartActivityFromFragment(this, intent, requestCode);
        }
    }

    public class FragmentActivity : Android.App.Activity
    {
        readonly List<Fragment> requestingFragments = new List<Fragment>();
        FragmentManager supportFragmentManager;

        public FragmentActivity()
        {
        }

        public FragmentManager SupportFragmentManager => supportFragmentManager ??= new FragmentManagerImpl(this, null);

        /// <summary>As the support library does: the fragment's index goes into the high bits of the request code.</summary>
        public void StartActivityFromFragment(Fragment fragment, Intent intent, int requestCode)
        {
            if (requestCode == -1)
            {
                StartActivityForResult(intent, -1);
                return;
            }
            if ((requestCode & 0xffff0000) != 0)
                throw new Java.Lang.Exception("Can only use lower 16 bits for requestCode");
            // Indexes here stay taken for good and a fragment keeps its first one; the support
            // library frees each index once its result has come back.
            int index = requestingFragments.IndexOf(fragment);
            if (index < 0)
            {
                requestingFragments.Add(fragment);
                index = requestingFragments.Count - 1;
            }
            StartActivityForResult(intent, ((index + 1) << 16) + (requestCode & 0xffff));
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            int index = requestCode >> 16;
            // An index beyond the list falls through to the base here; the support library instead
            // drops such a result with a logged warning.
            if (index != 0 && index <= requestingFragments.Count)
                requestingFragments[index - 1].OnActivityResult(requestCode & 0xffff, (int)resultCode, data);
            else
                base.OnActivityResult(requestCode, resultCode, data);
        }
    }

    public abstract class FragmentManager : Java.Lang.Object
    {
        public abstract FragmentTransaction BeginTransaction();

        public abstract Fragment FindFragmentByTag(string tag);

        public abstract bool ExecutePendingTransactions();
    }

    public abstract class FragmentTransaction : Java.Lang.Object
    {
        public abstract FragmentTransaction Add(int containerViewId, Fragment fragment);

        public abstract FragmentTransaction Add(int containerViewId, Fragment fragment, string tag);

        public abstract FragmentTransaction Remove(Fragment fragment);

        public abstract FragmentTransaction Hide(Fragment fragment);

        public abstract FragmentTransaction Show(Fragment fragment);

        public abstract FragmentTransaction Detach(Fragment fragment);

        public abstract FragmentTransaction Attach(Fragment fragment);

        public abstract FragmentTransaction SetCustomAnimations(int enter, int exit);

        public abstract int Commit();

        public abstract void CommitNow();

        public abstract void CommitNowAllowingStateLoss();
    }

    public static class ActivityCompat
    {
        /// <summary>Permissions are granted off-device, so no rationale is ever due.</summary>
        public static bool ShouldShowRequestPermissionRationale(Android.App.Activity activity, string permission)
        {
            return false;
        }

        /// <summary>Every permission is granted; the answer is posted to OnRequestPermissionsResult.</summary>
        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode)
        {
            var results = permissions.Select(p => Android.Content.PM.Permission.Granted).ToArray();
            UiThread.Current.Post(() => activity.OnRequestPermissionsResult(requestCode, permissions, results));
        }
    }
}

namespace AndroidStandIn
{
    using Android.Support.V4.App;

    /// <summary>The fragments of an activity (or of a parent fragment), run through their lifecycle by committed transactions.</summary>
    internal sealed class FragmentManagerImpl : FragmentManager
    {
        readonly FragmentActivity activity;
        readonly Fragment parent;
        readonly List<Fragment> added = new List<Fragment>();
        readonly List<BackStackRecord> pending = new List<BackStackRecord>();

        public FragmentManagerImpl(FragmentActivity activity, Fragment parent)
        {
            this.activity = activity;
            this.parent = parent;
        }

        public override FragmentTransaction BeginTransaction()
        {
            return new BackStackRecord(this);
        }

        public override Fragment FindFragmentByTag(string tag)
        {
            return tag == null ? null : added.LastOrDefault(f => f.Tag == tag);
        }

        public override bool ExecutePendingTransactions()
        {
            bool any = false;
            while (pending.Count > 0)
            {
                var record = pending[0];
                pending.RemoveAt(0);
                record.Run();
                any = true;
            }
            return any;
        }

        internal void Enqueue(BackStackRecord record)
        {
            pending.Add(record);
            UiThread.Current.Post(() => ExecutePendingTransactions());
        }

        internal void Add(int containerId, Fragment fragment, string tag)
        {
            if (fragment.IsAdded)
                throw new Java.Lang.Exception("Fragment already added: " + fragment);
            fragment.Activity = activity;
            fragment.FragmentManager = this;
            fragment.ParentFragment = parent;
            fragment.Id = containerId;
            if (tag != null)
                fragment.Tag = tag;
            fragment.IsAdded = true;
            added.Add(fragment);
            // Only OnCreate and then OnCreateView run here, at once and with a null saved state;
            // the support library also takes the fragment through OnAttach, OnActivityCreated,
            // OnStart and OnResume.
            fragment.OnCreate(null);
            if (!fragment.IsDetached)
                CreateView(fragment);
        }

        internal void Remove(Fragment fragment)
        {
            if (!fragment.IsAdded)
                return;
            // Removal here only takes the view out of its container; the support library also
            // calls OnDestroyView, OnDestroy and OnDetach on the fragment.
            if (!fragment.IsDetached)
                DestroyView(fragment);
            fragment.IsAdded = false;
            added.Remove(fragment);
        }

        internal void Detach(Fragment fragment)
        {
            if (fragment.IsDetached)
                return;
            fragment.IsDetached = true;
            if (fragment.IsAdded)
                DestroyView(fragment);
        }

        internal void Attach(Fragment fragment)
        {
            if (!fragment.IsDetached)
                return;
            fragment.IsDetached = false;
            if (fragment.IsAdded)
                CreateView(fragment);
        }

        internal void SetHidden(Fragment fragment, bool hidden)
        {
            if (fragment.IsHidden == hidden)
                return;
            fragment.IsHidden = hidden;
            if (fragment.View != null)
                fragment.View.Visibility = hidden ? ViewStates.Gone : ViewStates.Visible;
        }

        void CreateView(Fragment fragment)
        {
            ViewGroup container = null;
            if (fragment.Id != 0)
            {
                var root = parent != null ? parent.View : activity.Content;
                container = root?.FindViewById(fragment.Id) as ViewGroup
                    ?? throw new Java.Lang.Exception("No view found for id 0x" + fragment.Id.ToString("x") + " for fragment " + fragment.GetType().Name);
            }
            var view = fragment.OnCreateView(LayoutInflater.From(activity), container, null);
            fragment.View = view;
            if (view != null)
            {
                if (fragment.IsHidden)
                    view.Visibility = ViewStates.Gone;
                container?.AddView(view);
            }
        }

        void DestroyView(Fragment fragment)
        {
            var view = fragment.View;
            if (view?.Parent is ViewGroup container)
                container.RemoveView(view);
            fragment.View = null;
        }
    }

    /// <summary>A transaction: its operations run in order when the manager executes it.</summary>
    internal sealed class BackStackRecord : FragmentTransaction
    {
        readonly FragmentManagerImpl manager;
        readonly List<Action> operations = new List<Action>();
        bool committed;

        public BackStackRecord(FragmentManagerImpl manager)
        {
            this.manager = manager;
        }

        FragmentTransaction Op(Action operation)
        {
            operations.Add(operation);
            return this;
        }

        public override FragmentTransaction Add(int containerViewId, Fragment fragment) => Add(containerViewId, fragment, null);

        public override FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) => Op(() => manager.Add(containerViewId, fragment, tag));

        public override FragmentTransaction Remove(Fragment fragment) => Op(() => manager.Remove(fragment));

        public override FragmentTransaction Hide(Fragment fragment) => Op(() => manager.SetHidden(fragment, true));

        public override FragmentTransaction Show(Fragment fragment) => Op(() => manager.SetHidden(fragment, false));

        public override FragmentTransaction Detach(Fragment fragment) => Op(() => manager.Detach(fragment));

        public override FragmentTransaction Attach(Fragment fragment) => Op(() => manager.Attach(fragment));

        /// <summary>
        /// The animations are ignored; the support library plays them as the fragments' views come
        /// and go.
        /// </summary>
        public override FragmentTransaction SetCustomAnimations(int enter, int exit) => this;

        public override int Commit()
        {
            Seal();
            manager.Enqueue(this);
            return -1;
        }

        public override void CommitNow()
        {
            Seal();
            Run();
        }

        public override void CommitNowAllowingStateLoss() => CommitNow();

        void Seal()
        {
            if (committed)
                throw new Java.Lang.Exception("commit already called");
            committed = true;
        }

        internal void Run()
        {
            foreach (var operation in operations)
                operation();
        }
    }
}
