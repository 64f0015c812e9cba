// Stand-in for Android and the phone's screen: starts the app's launcher activity from its
// manifest, runs the main thread, prints the screen as text after each step and takes touch as
// text, one line of standard input a step (see the README).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using AndroidPlatform = Xamarin.Forms.Platform.Android.Platform;

namespace AndroidHost
{
    public static class Program
    {
        static readonly TimeSpan IdleTime = TimeSpan.FromMilliseconds(1000);
        static Activity activity;
        static bool inForeground;
        static int notificationsShown;
        static int activitiesShown;

        public static int Main(string[] args)
        {
            Console.OutputEncoding = Encoding.UTF8;
            // The app's own files (its database) go under the user's home, as on the phone they
            // go in the app's data folder.
            Directory.SetCurrentDirectory(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
            var manifestPath = Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml");
            var application = Android.App.Application.Create(XDocument.Load(manifestPath));
            var activityType = FindType(application.PackageManager.LauncherActivityName);

            var looper = Looper.MainLooper;
            looper.Prepare();
            using (var stop = new CancellationTokenSource())
            {
                var touch = new Thread(() =>
                {
                    try
                    {
                        Run(() =>
                        {
                            activity = (Activity)Activator.CreateInstance(activityType);
                            activity.Intent = application.PackageManager.GetLaunchIntentForPackage(application.PackageName);
                            activity.Perform("create");
                            activity.Perform("start");
                            activity.Perform("resume");
                            inForeground = true;
                        });
                        string line;
                        while ((line = Console.In.ReadLine()) != null)
                        {
                            line = line.Trim();
                            if (line.Length == 0 || line.StartsWith("#"))
                            {
                                continue;
                            }
                            Console.WriteLine($"> {line}");
                            if (line.StartsWith("wait ", StringComparison.Ordinal))
                            {
                                Wait(line.Substring("wait ".Length));
                                continue;
                            }
                            Run(() => Touch(line));
                        }
                        Run(() =>
                        {
                            if (inForeground)
                            {
                                activity.Perform("pause");
                                activity.Perform("stop");
                            }
                        }, print: false);
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine("Host failed: " + ex);
                    }
                    finally
                    {
                        stop.Cancel();
                    }
                }) { IsBackground = true };
                touch.Start();
                looper.Loop(stop.Token);
            }
            Console.Out.Flush();
            return 0;
        }

        static Type FindType(string name)
        {
            foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
            {
                try
                {
                    Assembly.LoadFrom(file);
                }
                catch (Exception ex) when (ex is BadImageFormatException || ex is FileLoadException)
                {
                }
            }
            return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).First(t => t != null);
        }

        /// <summary>Runs a step on the main thread, lets the app run until idle, then prints the screen.</summary>
        static void Run(Action step, bool print = true)
        {
            WaitForIdle();
            using (var done = new ManualResetEventSlim())
            {
                Looper.MainLooper.Post(() =>
                {
                    try
                    {
                        step();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("! " + ex.Message);
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
            WaitForIdle();
            if (print)
            {
                using (var printed = new ManualResetEventSlim())
                {
                    Looper.MainLooper.Post(() =>
                    {
                        try
                        {
                            Console.Write(Screen.Print());
                            Console.Write(Outside());
                            Console.Out.Flush();
                        }
                        finally
                        {
                            printed.Set();
                        }
                    });
                    printed.Wait();
                }
            }
        }

        static void WaitForIdle()
        {
            var looper = Looper.MainLooper;
            while (looper.PendingCount > 0 || DateTime.UtcNow - looper.LastActivityUtc < IdleTime)
            {
                Thread.Sleep(50);
            }
        }

        /// <summary>The user waits that many seconds while the app runs on, then looks at the screen.</summary>
        static void Wait(string seconds)
        {
            if (!double.TryParse(seconds, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
            {
                Console.WriteLine("! wait takes SECONDS");
                return;
            }
            Thread.Sleep(TimeSpan.FromSeconds(value));
            Run(() => { });
        }

        /// <summary>The notifications and activities the app started since the last screen.</summary>
        static string Outside()
        {
            var text = new StringBuilder();
            foreach (var notification in DeviceState.Notifications.Skip(notificationsShown))
            {
                text.AppendLine($"notification: {notification.Title} - {notification.Text}");
            }
            notificationsShown = DeviceState.Notifications.Count;
            foreach (var intent in DeviceState.StartedActivities.Skip(activitiesShown))
            {
                text.AppendLine($"intent: {intent}");
            }
            activitiesShown = DeviceState.StartedActivities.Count;
            return text.ToString();
        }

        static void Touch(string line)
        {
            var space = line.IndexOf(' ');
            var verb = space < 0 ? line : line.Substring(0, space);
            var argument = space < 0 ? "" : line.Substring(space + 1).Trim();
            switch (verb)
            {
                case "tap":
                    if (!Screen.Tap(argument))
                    {
                        Console.WriteLine($"! nothing showing \"{argument}\" to tap");
                    }
                    break;
                case "type":
                    if (!Screen.Type(argument))
                    {
                        Console.WriteLine("! no search bar or entry to type into");
                    }
                    break;
                case "search":
                    if (!Screen.Search())
                    {
                        Console.WriteLine("! no search bar");
                    }
                    break;
                case "back":
                    // On Android, a finished activity is then destroyed, and opening the app again
                    // creates a new instance through OnCreate. Here the same instance is only
                    // paused and stopped, and "open" restarts and resumes it, so App and its state
                    // carry over.
                    activity.OnBackPressed();
                    if (activity.IsFinishing)
                    {
                        ToBackground();
                        Console.WriteLine("(the app closed)");
                    }
                    break;
                case "home":
                    ToBackground();
                    break;
                case "open":
                    ToForeground();
                    break;
                case "move":
                    var location = DeviceState.ParseLocation(argument);
                    if (location == null)
                    {
                        Console.WriteLine("! move takes LAT,LON");
                        break;
                    }
                    DeviceState.Location = location;
                    break;
                case "turn":
                    if (!double.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out var heading))
                    {
                        Console.WriteLine("! turn takes DEGREES");
                        break;
                    }
                    DeviceState.Heading = heading;
                    break;
                case "drag":
                    var centre = DeviceState.ParseLocation(argument);
                    if (centre == null)
                    {
                        Console.WriteLine("! drag takes LAT,LON");
                        break;
                    }
                    if (!Screen.Drag(new Android.Gms.Maps.Model.LatLng(centre.Value.Latitude, centre.Value.Longitude)))
                    {
                        Console.WriteLine("! no map to drag");
                    }
                    break;
                case "tap-map":
                    if (!Screen.TapMap())
                    {
                        Console.WriteLine("! no map to tap");
                    }
                    break;
                case "notification":
                    var notification = DeviceState.Notifications.LastOrDefault();
                    if (notification == null)
                    {
                        Console.WriteLine("! no notification");
                        break;
                    }
                    DeviceState.Notifications.Remove(notification);
                    notificationsShown = Math.Min(notificationsShown, DeviceState.Notifications.Count);
                    if (inForeground)
                    {
                        activity.Perform("pause");
                        activity.Perform("newintent", notification.ContentIntent.Intent);
                        activity.Perform("resume");
                    }
                    else
                    {
                        activity.Perform("newintent", notification.ContentIntent.Intent);
                        ToForeground();
                    }
                    break;
                default:
                    Console.WriteLine($"! unknown step \"{verb}\"");
                    break;
            }
        }

        static void ToBackground()
        {
            if (!inForeground)
            {
                return;
            }
            inForeground = false;
            activity.Perform("pause");
            activity.Perform("stop");
        }

        static void ToForeground()
        {
            if (inForeground)
            {
                return;
            }
            inForeground = true;
            activity.Perform("restart");
            activity.Perform("start");
            activity.Perform("resume");
        }
    }
}
