// Stand-in for Plugin.CurrentActivity (not served here): keeps the activity the app hands it.
using System;
using Android.App;
using Android.OS;

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }

        void Init(Activity activity, Bundle bundle);
    }

    public static class CrossCurrentActivity
    {
        static readonly Lazy<ICurrentActivity> implementation = new Lazy<ICurrentActivity>(() => new CurrentActivityImplementation());

        public static ICurrentActivity Current => implementation.Value;

        sealed class CurrentActivityImplementation : ICurrentActivity
        {
            public Activity Activity { get; set; }

            /// <summary>
            /// Only stores it; the plugin tracks later activities via lifecycle callbacks.
            /// </summary>
            public void Init(Activity activity, Bundle bundle) => Activity = activity;
        }
    }
}
