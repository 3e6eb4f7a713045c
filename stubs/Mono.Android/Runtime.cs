// Stand-in for Android: the phone itself. Holds what Android's runtime keeps for an app (the UI
// thread, the activity stack, resources, preferences, services, receivers, dialogs, notifications,
// permissions and the device's settings), so that the app's own code runs unchanged on .NET.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName)
        {
            FullName = fullName;
        }

        public string FullName { get; }
        public bool IsApplication { get; set; }
    }

    public static class Device
    {
        public static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        private static readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private static Thread _uiThread;
        private static int _pending;
        private static readonly Dictionary<int, (string Type, string Name)> _resources = new Dictionary<int, (string, string)>();
        private static readonly Dictionary<string, string> _strings = new Dictionary<string, string>();
        private static readonly Dictionary<string, SharedPreferences> _preferences = new Dictionary<string, SharedPreferences>();
        private static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter, Context Context)> _receivers = new List<(BroadcastReceiver, IntentFilter, Context)>();
        private static readonly Dictionary<string, Service> _services = new Dictionary<string, Service>();
        private static readonly Dictionary<string, AppProcess> _processes = new Dictionary<string, AppProcess>();
        private static int _startId;

        public static TextWriter Out { get; set; } = Console.Out;
        public static Assembly App { get; private set; }
        public static Type ResourceClass { get; private set; }
        public static string AppDirectory { get; private set; }
        public static string DataDirectory { get; private set; }
        public static string PackageName { get; private set; }
        public static string VersionName { get; private set; }
        public static int VersionCode { get; private set; }

        public static readonly List<Activity> Activities = new List<Activity>();
        public static readonly HashSet<string> GrantedPermissions = new HashSet<string>();
        public static readonly List<string> OpenedOutside = new List<string>();
        public static readonly Dictionary<int, (Notification Notification, Service Owner)> Notifications = new Dictionary<int, (Notification, Service)>();
        public static (Activity Asker, int RequestCode)? PendingOutsideResult { get; set; }
        public static AlertDialog Dialog { get; set; }

        public static bool NetworkOn { get; set; } = true;
        public static bool ScreenLockSet { get; set; } = true;

        public static Activity Top => Activities.LastOrDefault();
        private const int PermissionAnswerMs = 200;
        public static bool IsUiThread => Thread.CurrentThread == _uiThread;

        /// <summary>Starts the phone for the app in the given assembly, reading its shipped files from appDirectory.</summary>
        public static void Start(Assembly app, string appDirectory, string dataDirectory)
        {
            App = app;
            AppDirectory = appDirectory;
            DataDirectory = dataDirectory;
            Directory.CreateDirectory(dataDirectory);

            var designer = app.GetCustomAttribute<ResourceDesignerAttribute>();
            ResourceClass = app.GetType(designer.FullName, true);
            foreach (var kind in ResourceClass.GetNestedTypes())
            {
                foreach (var field in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                {
                    _resources[(int)field.GetValue(null)] = (kind.Name.ToLowerInvariant(), field.Name);
                }
            }

            foreach (var element in XDocument.Load(Path.Combine(appDirectory, "Resources", "values", "Strings.xml")).Root.Elements("string"))
            {
                _strings[(string)element.Attribute("name")] = element.Value.Replace("\\n", "\n").Replace("\\'", "'");
            }

            var manifest = XDocument.Load(Path.Combine(appDirectory, "Properties", "AndroidManifest.xml")).Root;
            PackageName = (string)manifest.Attribute("package");
            VersionName = (string)manifest.Attribute(AndroidNs + "versionName");
            VersionCode = int.Parse((string)manifest.Attribute(AndroidNs + "versionCode"));

            _uiThread = new Thread(Loop) { IsBackground = true, Name = "main" };
            _uiThread.Start();
            Run(() => Application.Context = new Application());
        }

        private static void Loop()
        {
            foreach (var work in _queue.GetConsumingEnumerable())
            {
                try
                {
                    work();
                }
                catch (Exception e)
                {
                    Out.WriteLine($"FATAL EXCEPTION in main: {e}");
                }
                finally
                {
                    Interlocked.Decrement(ref _pending);
                }
            }
        }

        /// <summary>Queues work for the UI thread.</summary>
        public static void Post(Action work)
        {
            Interlocked.Increment(ref _pending);
            _queue.Add(work);
        }

        /// <summary>Runs work on the UI thread: at once when called there, else queued.</summary>
        public static void RunOnUi(Action work)
        {
            if (IsUiThread)
            {
                work();
            }
            else
            {
                Post(work);
            }
        }

        /// <summary>Runs work on the UI thread and waits until the UI thread has nothing left to do.</summary>
        public static void Run(Action work)
        {
            Post(work);
            WaitIdle();
        }

        public static void WaitIdle()
        {
            while (Volatile.Read(ref _pending) > 0)
            {
                Thread.Sleep(2);
            }
        }

        public static void Later(int delayMs, Action work)
        {
            System.Threading.Tasks.Task.Delay(delayMs).ContinueWith(_ => work());
        }

        // ---- resources ----

        public static string ResourceName(int id, string type)
        {
            if (_resources.TryGetValue(id, out var res) && (type == null || res.Type == type))
            {
                return res.Name;
            }
            throw new Android.Content.Res.Resources.NotFoundException($"Resource ID #0x{id:x}");
        }

        public static int Identifier(string name, string type)
        {
            return _resources.Where(r => r.Value.Type == type && r.Value.Name == name).Select(r => r.Key).FirstOrDefault();
        }

        public static string GetString(int id)
        {
            var name = ResourceName(id, "string");
            if (!_strings.TryGetValue(name, out var text))
            {
                throw new Android.Content.Res.Resources.NotFoundException($"String resource {name}");
            }
            return text;
        }

        public static string ResolveText(string value)
        {
            return value != null && value.StartsWith("@string/") ? _strings[value.Substring(8)] : value;
        }

        public static XElement ResourceXml(int id, string type, string folder)
        {
            var path = Path.Combine(AppDirectory, "Resources", folder, ResourceName(id, type) + ".xml");
            return XDocument.Load(path).Root;
        }

        public static string DrawableFile(int id)
        {
            var name = ResourceName(id, "drawable");
            var folder = Path.Combine(AppDirectory, "Resources", "drawable");
            var file = Directory.Exists(folder) ? Directory.GetFiles(folder, name + ".*").FirstOrDefault() : null;
            if (file == null)
            {
                throw new Android.Content.Res.Resources.NotFoundException($"Drawable resource {name}");
            }
            return name;
        }

        public static int IdOf(string reference)
        {
            // "@+id/name" or "@id/name"
            var name = reference.Substring(reference.IndexOf('/') + 1);
            return Identifier(name, "id");
        }

        // ---- preferences ----

        public static ISharedPreferences Preferences(string name)
        {
            lock (_preferences)
            {
                if (!_preferences.TryGetValue(name, out var prefs))
                {
                    prefs = new SharedPreferences(Path.Combine(DataDirectory, "shared_prefs", name + ".xml"));
                    _preferences[name] = prefs;
                }
                return prefs;
            }
        }

        // ---- activities ----

        public static void StartActivity(Context from, Intent intent, int requestCode)
        {
            var type = intent.ComponentType == null ? null : App.GetType(intent.ComponentType.FullName);
            var asker = from as Activity;
            if (type == null)
            {
                var what = $"{intent.Action} {intent.Data}".Trim();
                Post(() =>
                {
                    OpenedOutside.Add(what);
                    Out.WriteLine($"opened outside the app: {what}");
                    if (requestCode >= 0 && asker != null)
                    {
                        PendingOutsideResult = (asker, requestCode);
                        var top = Top;
                        top?.PerformPause();
                        top?.PerformStop();
                    }
                });
                return;
            }

            Post(() =>
            {
                var previous = Top;
                previous?.PerformPause();
                var activity = (Activity)Activator.CreateInstance(type);
                activity.Attach(intent, asker, requestCode);
                Activities.Add(activity);
                activity.PerformCreate();
                activity.PerformStart();
                activity.PerformResume();
                previous?.PerformStop();
            });
        }

        public static void Finish(Activity activity)
        {
            Post(() =>
            {
                if (!Activities.Contains(activity))
                {
                    return;
                }
                bool wasTop = activity == Top;
                Activities.Remove(activity);
                if (!wasTop)
                {
                    activity.PerformDestroy();
                    return;
                }
                activity.PerformPause();
                var next = Top;
                if (activity.Asker != null && activity.RequestCode >= 0 && Activities.Contains(activity.Asker))
                {
                    activity.Asker.DeliverResult(activity.RequestCode, activity.ResultCode, activity.ResultData);
                }
                next?.PerformStart();
                next?.PerformResume();
                activity.PerformStop();
                activity.PerformDestroy();
                if (next == null)
                {
                    Out.WriteLine("the app has closed");
                }
            });
        }

        public static void Recreate(Activity activity)
        {
            Post(() =>
            {
                int idx = Activities.IndexOf(activity);
                if (idx < 0)
                {
                    return;
                }
                bool wasTop = activity == Top;
                if (wasTop)
                {
                    activity.PerformPause();
                }
                activity.PerformStop();
                activity.PerformDestroy();
                var fresh = (Activity)Activator.CreateInstance(activity.GetType());
                fresh.Attach(activity.Intent, activity.Asker, activity.RequestCode);
                Activities[idx] = fresh;
                fresh.PerformCreate();
                if (wasTop)
                {
                    fresh.PerformStart();
                    fresh.PerformResume();
                }
            });
        }

        /// <summary>Answers what the app started outside itself for a result.</summary>
        public static bool AnswerOutside(bool ok)
        {
            if (PendingOutsideResult == null)
            {
                return false;
            }
            var (asker, requestCode) = PendingOutsideResult.Value;
            PendingOutsideResult = null;
            asker.DeliverResult(requestCode, ok ? Result.Ok : Result.Canceled, null);
            if (asker == Top)
            {
                asker.PerformStart();
                asker.PerformResume();
            }
            return true;
        }

        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            var asked = permissions.ToList();
            if (asked.Any(p => p.Contains("_LOCATION")))
            {
                asked = asked.Union(new[] { Manifest.Permission.AccessFineLocation, Manifest.Permission.AccessCoarseLocation }).ToList();
            }
            lock (GrantedPermissions)
            {
                GrantedPermissions.UnionWith(asked);
            }
            Out.WriteLine($"permission asked: {string.Join(", ", permissions)} -> allowed");
            // The user's tap on "Allow" comes a moment after the question, as on a phone.
            Later(PermissionAnswerMs, () => Post(() => activity.OnRequestPermissionsResult(requestCode, permissions,
                permissions.Select(_ => Android.Content.PM.Permission.Granted).ToArray())));
        }

        public static bool IsGranted(string permission)
        {
            lock (GrantedPermissions)
            {
                return GrantedPermissions.Contains(permission);
            }
        }

        // ---- broadcasts ----

        public static void RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter, Context context)
        {
            lock (_receivers)
            {
                _receivers.Add((receiver, filter, context));
            }
        }

        public static void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (_receivers)
            {
                _receivers.RemoveAll(r => r.Receiver == receiver);
            }
        }

        public static void SendBroadcast(Intent intent)
        {
            List<(BroadcastReceiver Receiver, IntentFilter Filter, Context Context)> targets;
            lock (_receivers)
            {
                targets = _receivers.Where(r => r.Filter.Actions.Contains(intent.Action)).ToList();
            }
            foreach (var target in targets)
            {
                Post(() => target.Receiver.OnReceive(target.Context, intent));
            }
        }

        /// <summary>Delivers a system broadcast to the app's manifest receivers that name its action.</summary>
        public static void SendToManifestReceivers(Intent intent)
        {
            foreach (var type in App.GetTypes().Where(t => t.GetCustomAttribute<BroadcastReceiverAttribute>() != null))
            {
                if (type.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)))
                {
                    Post(() => ((BroadcastReceiver)Activator.CreateInstance(type)).OnReceive(Application.Context, intent));
                }
            }
        }

        // ---- services ----

        public static ComponentName StartService(Intent intent)
        {
            var type = intent.ComponentType ?? App.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ServiceAttribute>()?.Exported == true);
            if (type == null)
            {
                return null;
            }
            Post(() =>
            {
                if (!_services.TryGetValue(type.FullName, out var service))
                {
                    service = (Service)Activator.CreateInstance(InItsProcess(type));
                    _services[type.FullName] = service;
                    service.OnCreate();
                }
                service.OnStartCommand(intent, 0, ++_startId);
            });
            return new ComponentName(PackageName, type.FullName);
        }

        /// <summary>
        /// A service declared with its own process (Process = ":name") runs there: the app's code is
        /// loaded again for it, with statics of its own, as in a second process of the same app.
        /// </summary>
        private static Type InItsProcess(Type type)
        {
            var process = type.GetCustomAttribute<ServiceAttribute>()?.Process;
            if (string.IsNullOrEmpty(process) || !process.StartsWith(":"))
            {
                return App.GetType(type.FullName);
            }
            if (!_processes.TryGetValue(process, out var loaded))
            {
                loaded = new AppProcess(process, Path.GetDirectoryName(App.Location));
                _processes[process] = loaded;
            }
            return loaded.LoadFromAssemblyPath(App.Location).GetType(type.FullName);
        }

        private sealed class AppProcess : AssemblyLoadContext
        {
            private readonly string _directory;

            public AppProcess(string name, string directory) : base(name)
            {
                _directory = directory;
            }

            protected override Assembly Load(AssemblyName name)
            {
                // The phone (this stand-in) is one for all processes; the app's own code is loaded anew.
                var path = Path.Combine(_directory, name.Name + ".dll");
                return name.Name != typeof(Device).Assembly.GetName().Name && File.Exists(path) ? LoadFromAssemblyPath(path) : null;
            }
        }

        public static void StopService(Service service)
        {
            Post(() =>
            {
                var name = service.GetType().FullName;
                if (_services.TryGetValue(name, out var running) && running == service)
                {
                    _services.Remove(name);
                    foreach (var id in Notifications.Where(n => n.Value.Owner == service).Select(n => n.Key).ToList())
                    {
                        Notifications.Remove(id);
                    }
                    service.OnDestroy();
                }
            });
        }

        public static Type ManifestActivity(Func<ActivityAttribute, bool> which)
        {
            return App.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>() is ActivityAttribute a && which(a));
        }
    }

    /// <summary>A preference group kept in one file in the data folder.</summary>
    internal sealed class SharedPreferences : ISharedPreferences
    {
        private readonly string _path;
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public SharedPreferences(string path)
        {
            _path = path;
            if (File.Exists(path))
            {
                foreach (var element in XDocument.Load(path).Root.Elements("string"))
                {
                    _values[(string)element.Attribute("name")] = element.Value;
                }
            }
        }

        public IDictionary<string, object> All
        {
            get
            {
                lock (_values)
                {
                    return _values.ToDictionary(v => v.Key, v => (object)v.Value);
                }
            }
        }

        public bool Contains(string key)
        {
            lock (_values)
            {
                return _values.ContainsKey(key);
            }
        }

        public string GetString(string key, string defValue)
        {
            lock (_values)
            {
                return _values.TryGetValue(key, out var value) ? value : defValue;
            }
        }

        public ISharedPreferencesEditor Edit() => new Editor(this);

        private sealed class Editor : ISharedPreferencesEditor
        {
            private readonly SharedPreferences _owner;
            private readonly List<Action<Dictionary<string, string>>> _changes = new List<Action<Dictionary<string, string>>>();

            public Editor(SharedPreferences owner)
            {
                _owner = owner;
            }

            public ISharedPreferencesEditor PutString(string key, string value)
            {
                _changes.Add(v => v[key] = value);
                return this;
            }

            public ISharedPreferencesEditor Remove(string key)
            {
                _changes.Add(v => v.Remove(key));
                return this;
            }

            public bool Commit()
            {
                lock (_owner._values)
                {
                    _changes.ForEach(change => change(_owner._values));
                    Directory.CreateDirectory(Path.GetDirectoryName(_owner._path));
                    new XDocument(new XElement("map", _owner._values.Select(v => new XElement("string", new XAttribute("name", v.Key), v.Value))))
                        .Save(_owner._path);
                }
                return true;
            }
        }
    }
}
