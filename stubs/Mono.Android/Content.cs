// Stand-in for Android: Android.Content, Android.Content.PM, Android.Content.Res, Android.Net,
// Android.OS, Android.Provider and Android.Manifest, as far as the app uses them.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Bluetooth;
using Android.Graphics.Drawables;
using Android.Runtime;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
        }
    }
}

namespace Android.Content
{
    public enum FileCreationMode { Private = 0 }

    [Flags]
    public enum ActivityFlags { NewTask = 0x10000000, ClearTop = 0x4000000, SingleTop = 0x20000000, ClearTask = 0x8000 }

    public interface ISharedPreferences
    {
        IDictionary<string, object> All { get; }
        bool Contains(string key);
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor Remove(string key);
        bool Commit();
    }

    public class Context : Java.Lang.Object
    {
        public const string ConnectivityService = "connectivity";
        public const string KeyguardService = "keyguard";
        public const string BluetoothService = "bluetooth";
        public const string InputMethodService = "input_method";
        public const string VibratorService = "vibrator";
        public const string NotificationService = "notification";

        private static readonly Dictionary<string, Java.Lang.Object> _systemServices = new Dictionary<string, Java.Lang.Object>
        {
            { ConnectivityService, new Android.Net.ConnectivityManager() },
            { KeyguardService, new KeyguardManager() },
            { BluetoothService, new BluetoothManager() },
            { InputMethodService, new Android.Views.InputMethods.InputMethodManager() },
            { VibratorService, new Android.OS.Vibrator() },
            { NotificationService, new NotificationManager() },
        };

        public Android.Content.Res.Resources Resources { get; } = new Android.Content.Res.Resources();
        public string PackageName => Device.PackageName;
        public Context ApplicationContext => Application.Context;
        public Android.Content.PM.PackageManager PackageManager { get; } = new Android.Content.PM.PackageManager();

        public Java.Lang.Object GetSystemService(string name) => _systemServices.TryGetValue(name, out var service) ? service : null;

        public string GetText(int resId) => Device.GetString(resId);

        public string GetString(int resId) => Device.GetString(resId);

        public Drawable GetDrawable(int id) => new Drawable(Device.DrawableFile(id));

        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => Device.Preferences(name);

        public Android.Content.PM.Permission CheckSelfPermission(string permission) =>
            Device.IsGranted(permission) ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied;

        public virtual void StartActivity(Intent intent) => Device.StartActivity(this, intent, -1);

        public ComponentName StartService(Intent service) => Device.StartService(service);

        public ComponentName StartForegroundService(Intent service) => Device.StartService(service);

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            Device.RegisterReceiver(receiver, filter, this);
            return null;
        }

        public void UnregisterReceiver(BroadcastReceiver receiver) => Device.UnregisterReceiver(receiver);

        public void SendBroadcast(Intent intent) => Device.SendBroadcast(intent);
    }

    public class ContextWrapper : Context
    {
    }

    public class ComponentName : Java.Lang.Object
    {
        private readonly string _package;
        private readonly string _class;

        public ComponentName(string package, string className)
        {
            _package = package;
            _class = className;
        }

        public string FlattenToString() => $"{_package}/{_class}";
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, Type type)
        {
            ComponentType = type;
        }

        public Type ComponentType { get; }
        public string Action { get; set; }
        public Android.Net.Uri Data { get; private set; }
        public ActivityFlags Flags { get; private set; }
        public Android.OS.Bundle Extras { get; } = new Android.OS.Bundle();

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            Extras.PutString(name, value);
            return this;
        }

        public Intent PutExtra(string name, bool value)
        {
            Extras.Put(name, value);
            return this;
        }

        public Intent PutExtra(string name, int value)
        {
            Extras.Put(name, value);
            return this;
        }

        public Intent PutExtras(Android.OS.Bundle extras)
        {
            Extras.PutAll(extras);
            return this;
        }

        public bool HasExtra(string name) => Extras.ContainsKey(name);

        public string GetStringExtra(string name) => Extras.GetString(name);

        public int GetIntExtra(string name, int defaultValue) => Extras.Get(name) is int value ? value : defaultValue;
    }

    public class IntentFilter : Java.Lang.Object
    {
        public readonly List<string> Actions = new List<string>();

        public void AddAction(string action) => Actions.Add(action);
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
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
        public string DataHost { get; set; }
        public string DataPathPrefix { get; set; }
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation { Unspecified = -1, Portrait = 1 }

    public enum Permission { Denied = -1, Granted = 0 }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        public PackageInfo GetPackageInfo(string packageName, int flags) =>
            new PackageInfo { VersionName = Device.VersionName, VersionCode = Device.VersionCode };
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }

        public string GetString(int id) => Device.GetString(id);

        public string GetText(int id) => Device.GetString(id);

        public int GetIdentifier(string name, string defType, string defPackage) => Device.Identifier(name, defType);
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string _text;

        private Uri(string text)
        {
            _text = text;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => _text;
    }

    public class NetworkInfo : Java.Lang.Object
    {
        public bool IsConnected => true;
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        public NetworkInfo ActiveNetworkInfo => Device.NetworkOn ? new NetworkInfo() : null;
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes { O = 26, P = 28 }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
        }
    }

    public interface IBinder
    {
    }

    public class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public bool ContainsKey(string key) => _values.ContainsKey(key);

        public void PutString(string key, string value) => _values[key] = value;

        public string GetString(string key) => _values.TryGetValue(key, out var value) ? value as string : null;

        public void PutAll(Bundle other)
        {
            foreach (var kvp in other._values)
            {
                _values[kvp.Key] = kvp.Value;
            }
        }

        internal void Put(string key, object value) => _values[key] = value;

        internal object Get(string key) => _values.TryGetValue(key, out var value) ? value : null;
    }

    public class VibrationEffect : Java.Lang.Object
    {
        public long Milliseconds { get; private set; }

        public static VibrationEffect CreateOneShot(long milliseconds, int amplitude) => new VibrationEffect { Milliseconds = milliseconds };
    }

    public class Vibrator : Java.Lang.Object
    {
        public void Vibrate(long milliseconds) => Device.Out.WriteLine($"vibrate {milliseconds} ms");

        public void Vibrate(VibrationEffect effect) => Vibrate(effect.Milliseconds);
    }

    public class ParcelUuid : Java.Lang.Object
    {
        public ParcelUuid(Java.Util.UUID uuid)
        {
            Uuid = uuid;
        }

        public Java.Util.UUID Uuid { get; }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionSecuritySettings = "android.settings.SECURITY_SETTINGS";
    }
}

namespace Android.Util
{
    // The app imports this namespace and calls nothing in it.
    public static class Log
    {
    }
}
