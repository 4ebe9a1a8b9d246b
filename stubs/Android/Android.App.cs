// Stand-in for the Android.App part of Mono.Android (not served): only the members Dalvotra calls,
// plus Instrumentation, through which the headless phone starts the application and its activities.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
        public LaunchMode LaunchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public string[] DataSchemes { get; set; }
        public string DataPath { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    public class Application : Context
    {
        static Application current;

        public Application()
        {
            current = this;
        }

        public Application(IntPtr javaReference, JniHandleOwnership transfer) : this()
        {
        }

        // The process's application object (the last one created; a plain one if none was).
        public static Context Context => current ?? new Application();

        public virtual void OnCreate()
        {
        }
    }

    public class Activity : Context
    {
        public Intent Intent { get; set; }
        public Window Window { get; } = new Window();
        public global::Android.App.Application Application => (global::Android.App.Application)global::Android.App.Application.Context;

        // True once Finish (or FinishAffinity) was called: the activity is gone from the screen.
        public bool IsFinishing { get; private set; }

        protected internal virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        // Called by the system after OnCreate, when the activity becomes visible.
        protected internal virtual void OnStart()
        {
        }

        // Called by the system when the activity is no longer visible (the user left the app).
        protected internal virtual void OnStop()
        {
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        // Starts the activity the intent names. With ClearTop, a running activity of that class
        // is kept (the ones above it finish) instead of a new one being created.
        public void StartActivity(Intent intent)
        {
            var running = Instrumentation.Running.LastOrDefault(a => a.GetType() == intent.Component);
            if (running != null && (intent.Flags & ActivityFlags.ClearTop) != 0)
            {
                foreach (var above in Instrumentation.Running.SkipWhile(a => a != running).Skip(1).ToList())
                    above.Finish();
                return;
            }
            var activity = (Activity)System.Activator.CreateInstance(intent.Component);
            activity.Intent = intent;
            new Instrumentation().CallActivityOnCreate(activity, null);
            new Instrumentation().CallActivityOnStart(activity);
        }

        public void Finish()
        {
            IsFinishing = true;
            Instrumentation.Running.Remove(this);
        }

        // Finishes this activity and every one below it in the task.
        public void FinishAffinity()
        {
            foreach (var activity in Instrumentation.Running.TakeWhile(a => a != this).ToList())
                activity.Finish();
            Finish();
        }
    }

    // How the system (here: the headless phone) creates the application and its activities.
    public class Instrumentation : Java.Lang.Object
    {
        // The task: activities created and not finished, bottom first.
        internal static readonly List<Activity> Running = new List<Activity>();

        public void CallApplicationOnCreate(Application app)
        {
            app.OnCreate();
        }

        public void CallActivityOnCreate(Activity activity, Bundle icicle)
        {
            if (!Running.Contains(activity))
                Running.Add(activity);
            activity.OnCreate(icicle);
        }

        public void CallActivityOnStart(Activity activity)
        {
            activity.OnStart();
        }

        public void CallActivityOnStop(Activity activity)
        {
            activity.OnStop();
        }
    }
}
