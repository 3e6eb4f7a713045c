// Stand-in for Android: Android.App and Android.App.Backup, as far as the app uses them. The
// lifecycle calls come from Android.Runtime.Device, which plays Android's activity manager.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

    public enum StartCommandResult { NotSticky = 2, Sticky = 1 }

    [Flags]
    public enum StartCommandFlags { Redelivery = 1, Retry = 2 }

    public enum NotificationImportance { Default = 3 }

    [Flags]
    public enum PendingIntentFlags { UpdateCurrent = 0x8000000 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Label { get; set; }
        public bool Exported { get; set; }
        public string Process { get; set; }
        public string Name { get; set; }
        public string Permission { get; set; }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ApplicationAttribute : Attribute
    {
        public Type BackupAgent { get; set; }
    }

    public class Application : ContextWrapper
    {
        public static Context Context { get; set; }
    }

    public class ActionBar : Java.Lang.Object
    {
        public Java.Lang.ICharSequence TitleFormatted { get; set; }
        public Drawable Background { get; private set; }

        public void SetBackgroundDrawable(Drawable d) => Background = d;
        public void SetDisplayShowHomeEnabled(bool showHome) { }
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) { }
        public void SetHomeAsUpIndicator(Drawable indicator) { }
    }

    public class Activity : ContextWrapper
    {
        private readonly ViewGroup _content;
        private Menu _menu;

        public Activity()
        {
            _content = new ViewGroup(this);
            Window = new Window(this, _content);
        }

        public Intent Intent { get; set; }
        public Window Window { get; }
        public ActionBar ActionBar { get; } = new ActionBar();
        public MenuInflater MenuInflater => new MenuInflater();
        public ScreenOrientation RequestedOrientation { get; set; }
        public IMenu Menu => _menu;
        public bool IsDestroyed { get; private set; }
        internal Activity Asker { get; private set; }
        internal int RequestCode { get; private set; }
        internal Result ResultCode { get; private set; } = Result.Canceled;
        internal Intent ResultData { get; private set; }

        internal void Attach(Intent intent, Activity asker, int requestCode)
        {
            Intent = intent;
            Asker = asker;
            RequestCode = requestCode;
        }

        internal void PerformCreate() => OnCreate(null);
        internal void PerformStart() => OnStart();
        internal void PerformStop() => OnStop();

        internal void PerformResume()
        {
            OnResume();
            if (Window.CurrentFocus == null)
            {
                // As when the window gains focus: the first focusable view takes it.
                FirstFocusable(_content)?.RequestFocus();
            }
            if (_menu == null && !IsDestroyed)
            {
                _menu = new Menu();
                OnCreateOptionsMenu(_menu);
            }
        }

        private static View FirstFocusable(View view)
        {
            if (view.Focusable && view.IsShown)
            {
                return view;
            }
            return (view as ViewGroup)?.Children.Select(FirstFocusable).FirstOrDefault(v => v != null);
        }

        internal void PerformPause() => OnPause();

        internal void PerformDestroy()
        {
            IsDestroyed = true;
            OnDestroy();
        }

        internal void DeliverResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) { }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }
        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual bool OnNavigateUp() => false;
        public virtual void OnBackPressed() => Finish();

        public void SetContentView(int layoutResID)
        {
            _content.RemoveAllViews();
            _content.AddView(LayoutInflater.From(this).Inflate(layoutResID, _content, false));
        }

        public T FindViewById<T>(int id) where T : View => _content.FindViewById<T>(id);

        public View FindViewById(int id) => _content.FindViewById<View>(id);

        public void SetResult(Result resultCode) => ResultCode = resultCode;

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        public void Finish() => Device.Finish(this);

        public void Recreate() => Device.Recreate(this);

        public override void StartActivity(Intent intent) => Device.StartActivity(this, intent, -1);

        public void StartActivityForResult(Intent intent, int requestCode) => Device.StartActivity(this, intent, requestCode);

        public void RunOnUiThread(Action action) => Device.RunOnUi(action);

        public void RequestPermissions(string[] permissions, int requestCode) => Device.RequestPermissions(this, permissions, requestCode);
    }

    public abstract class Service : ContextWrapper
    {
        public virtual void OnCreate() { }
        public virtual void OnDestroy() { }
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
        public abstract IBinder OnBind(Intent intent);

        public void StartForeground(int id, Notification notification)
        {
            Device.Notifications[id] = (notification, this);
        }

        public void StopForeground(bool removeNotification)
        {
            if (!removeNotification)
            {
                return;
            }
            foreach (var id in Device.Notifications.Where(n => n.Value.Owner == this).Select(n => n.Key).ToList())
            {
                Device.Notifications.Remove(id);
            }
        }

        public void StopSelf() => Device.StopService(this);
    }

    public class KeyguardManager : Java.Lang.Object
    {
        public const string ConfirmDeviceCredentialAction = "android.app.action.CONFIRM_DEVICE_CREDENTIAL";

        public bool IsDeviceSecure => Device.ScreenLockSet;

        public Intent CreateConfirmDeviceCredentialIntent(string title, string description) =>
            new Intent(ConfirmDeviceCredentialAction, Android.Net.Uri.Parse($"\"{title}\" \"{description}\""));
    }

    public class Notification : Java.Lang.Object
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public PendingIntent ContentIntent { get; set; }
        public List<(string Title, PendingIntent Intent)> Actions { get; } = new List<(string, PendingIntent)>();
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }
        public string Name { get; }
        public string Description { get; set; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        public readonly Dictionary<string, NotificationChannel> Channels = new Dictionary<string, NotificationChannel>();

        public void CreateNotificationChannel(NotificationChannel channel) => Channels[channel.Id] = channel;
    }

    public class PendingIntent : Java.Lang.Object
    {
        private readonly Context _context;
        private readonly Intent _intent;
        private readonly bool _isService;

        private PendingIntent(Context context, Intent intent, bool isService)
        {
            _context = context;
            _intent = intent;
            _isService = isService;
        }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new PendingIntent(context, intent, false);

        public static PendingIntent GetService(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new PendingIntent(context, intent, true);

        public void Send()
        {
            if (_isService)
            {
                Device.StartService(_intent);
            }
            else
            {
                Device.StartActivity(_context, _intent, -1);
            }
        }
    }

    public class AlertDialog : Java.Lang.Object
    {
        public string Title { get; private set; }
        public string Message { get; private set; }
        public (string Text, EventHandler<DialogClickEventArgs> Handler)? Positive { get; private set; }
        public (string Text, EventHandler<DialogClickEventArgs> Handler)? Negative { get; private set; }
        public bool Cancelable { get; private set; } = true;

        public void Show() => Device.Dialog = this;

        public class Builder : Java.Lang.Object
        {
            private readonly Context _context;
            private readonly AlertDialog _dialog = new AlertDialog();

            public Builder(Context context)
            {
                _context = context;
            }

            public Builder SetTitle(int titleId) => SetTitle(_context.GetText(titleId));
            public Builder SetTitle(string title) { _dialog.Title = title; return this; }
            public Builder SetMessage(int messageId) => SetMessage(_context.GetText(messageId));
            public Builder SetMessage(string message) { _dialog.Message = message; return this; }
            public Builder SetCancelable(bool cancelable) { _dialog.Cancelable = cancelable; return this; }
            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetPositiveButton(_context.GetText(textId), handler);
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { _dialog.Positive = (text, handler); return this; }
            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetNegativeButton(_context.GetText(textId), handler);
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { _dialog.Negative = (text, handler); return this; }
            public AlertDialog Create() => _dialog;
        }
    }
}

namespace Android.App.Backup
{
    public interface IBackupHelper
    {
    }

    public class SharedPreferencesBackupHelper : Java.Lang.Object, IBackupHelper
    {
        public SharedPreferencesBackupHelper(Context context, params string[] prefGroups)
        {
            Context = context;
            PrefGroups = prefGroups;
        }

        public Context Context { get; }
        public string[] PrefGroups { get; }
    }

    public abstract class BackupAgentHelper : ContextWrapper
    {
        public readonly Dictionary<string, IBackupHelper> Helpers = new Dictionary<string, IBackupHelper>();

        public virtual void OnCreate() { }

        public void AddHelper(string keyPrefix, IBackupHelper helper) => Helpers[keyPrefix] = helper;
    }
}
