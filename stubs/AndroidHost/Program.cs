// Stand-in for the phone in a user's hand: starts the app (its [Activity(MainLauncher = true)])
// on the Android stand-in and reads the user's actions from standard input, one a line
// (commands in shared/android-stand-in.md), printing what the screen shows. It computes nothing
// of the app's: every command is a tap, a key, a setting or a system event, handed to the app.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Android.App.Backup;
using Android.Bluetooth;
using Android.Content;
using Android.InputMethodServices;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace AndroidHost
{
    /// <summary>What the user asked cannot be done on this screen.</summary>
    public class UserError : Exception
    {
        public UserError(string message) : base(message)
        {
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            int dataIdx = Array.IndexOf(args, "--data");
            var data = dataIdx >= 0 && dataIdx + 1 < args.Length ? args[dataIdx + 1] : Path.Combine(Directory.GetCurrentDirectory(), "data");
            var app = Assembly.Load("DorneLio.Droid");
            Device.Start(app, AppContext.BaseDirectory, Path.GetFullPath(data));
            Console.WriteLine($"phone ready: {Device.PackageName} {Device.VersionName}, data in {Path.GetFullPath(data)}");

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                Console.WriteLine($"> {line}");
                try
                {
                    Execute(line);
                }
                catch (Exception e)
                {
                    Console.WriteLine($"! {e.Message}");
                }
                Device.WaitIdle();
            }
            Environment.Exit(0);
        }

        private static void Execute(string line)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string Arg(int i) => i < words.Length ? words[i] : throw new ArgumentException($"usage: see the README ({words[0]})");
            switch (words[0])
            {
                case "launch":
                    var launcher = Device.ManifestActivity(a => a.MainLauncher);
                    var intent = new Intent(Application.Context, launcher);
                    if (words.Length > 1)
                    {
                        intent.SetAction(Intent.ActionView).SetData(Android.Net.Uri.Parse(words[1]));
                    }
                    Device.StartActivity(Application.Context, intent, -1);
                    break;
                case "screen":
                    Device.Run(() => Console.Write(Screen()));
                    break;
                case "tap":
                    OnView(Arg(1), v =>
                    {
                        if (!v.Enabled)
                        {
                            throw new UserError($"{Arg(1)} is disabled");
                        }
                        v.Touch();
                    });
                    break;
                case "type":
                    var text = line.Substring(line.IndexOf(Arg(1), 5) + Arg(1).Length).Trim();
                    OnView(Arg(1), v =>
                    {
                        v.RequestFocus();
                        ((EditText)v).Text = text;
                    });
                    break;
                case "switch":
                    OnView(Arg(1), v =>
                    {
                        if (!v.Enabled)
                        {
                            throw new UserError($"{Arg(1)} is disabled");
                        }
                        ((Switch)v).Checked = Arg(2) == "on";
                    });
                    break;
                case "key":
                    Ui(() =>
                    {
                        var keypad = All(Device.Top.Window.DecorView).OfType<KeyboardView>().FirstOrDefault(k => k.IsShown && k.Enabled)
                                     ?? throw new UserError("no keypad is shown");
                        var key = keypad.Keyboard.Keys.FirstOrDefault(k => k.Label.Equals(Arg(1), StringComparison.OrdinalIgnoreCase));
                        if (key.Codes == null)
                        {
                            throw new UserError($"the keypad has no key {Arg(1)}");
                        }
                        keypad.OnKeyboardActionListener.OnKey((Keycode)key.Codes[0], key.Codes.Select(c => (Keycode)c).ToArray());
                    });
                    break;
                case "menu":
                    Ui(() =>
                    {
                        var menu = Device.Top.Menu;
                        var item = Enumerable.Range(0, menu.Size()).Select(menu.GetItem).FirstOrDefault(i => i.ItemId == Device.IdOf("@id/" + Arg(1)))
                                   ?? throw new UserError($"the menu has no {Arg(1)}");
                        Device.Top.OnOptionsItemSelected(item);
                    });
                    break;
                case "back":
                    Ui(() =>
                    {
                        if (Device.Dialog != null)
                        {
                            if (Device.Dialog.Cancelable)
                            {
                                Device.Dialog = null;
                            }
                        }
                        else if (!Device.AnswerOutside(false))
                        {
                            Device.Top?.OnBackPressed();
                        }
                    });
                    break;
                case "dialog":
                    Ui(() =>
                    {
                        var dialog = Device.Dialog ?? throw new UserError("no dialog is open");
                        var button = Arg(1) == "ok" ? dialog.Positive : dialog.Negative;
                        Device.Dialog = null;
                        button?.Handler?.Invoke(dialog, new DialogClickEventArgs(Arg(1) == "ok" ? -1 : -2));
                    });
                    break;
                case "result":
                    Ui(() =>
                    {
                        if (!Device.AnswerOutside(Arg(1) == "ok"))
                        {
                            throw new UserError("nothing is waiting for a result");
                        }
                    });
                    break;
                case "notification":
                    Ui(() =>
                    {
                        var action = Device.Notifications.Values.SelectMany(n => n.Notification.Actions)
                            .FirstOrDefault(a => a.Title.Equals(Arg(1), StringComparison.OrdinalIgnoreCase));
                        if (action.Intent == null)
                        {
                            throw new UserError($"no notification has {Arg(1)}");
                        }
                        action.Intent.Send();
                    });
                    break;
                case "bluetooth":
                    BluetoothAdapter.DefaultAdapter.SetEnabled(Arg(1) == "on");
                    break;
                case "network":
                    Device.NetworkOn = Arg(1) == "on";
                    break;
                case "lock":
                    Device.ScreenLockSet = Arg(1) == "on";
                    break;
                case "reader":
                    if (Arg(1) == "off")
                    {
                        BluetoothAdapter.DefaultAdapter.TakeReadersAway();
                        break;
                    }
                    var reader = new DoorReader { Rssi = int.Parse(Arg(1)), Mode = byte.Parse(Arg(2)) };
                    reader.Admitted.AddRange(Arg(3).Split(',').Select(Guid.Parse));
                    BluetoothAdapter.DefaultAdapter.PutReaderInRange(reader);
                    break;
                case "service":
                    var start = new Intent(Arg(1));
                    foreach (var pair in words.Skip(2).Select(w => w.Split('=', 2)))
                    {
                        start.PutExtra(pair[0], pair[1]);
                    }
                    Device.StartService(start);
                    break;
                case "boot":
                    Device.SendToManifestReceivers(new Intent(Intent.ActionBootCompleted));
                    break;
                case "backup":
                    Device.Run(Backup);
                    break;
                case "wait":
                    Thread.Sleep(int.Parse(Arg(1)));
                    break;
                default:
                    throw new ArgumentException($"unknown command {words[0]}");
            }
        }

        /// <summary>Runs a user's action on the UI thread; what the user cannot do is said, not thrown.</summary>
        private static void Ui(Action action)
        {
            Device.Run(() =>
            {
                try
                {
                    action();
                }
                catch (UserError e)
                {
                    Console.WriteLine($"! {e.Message}");
                }
            });
        }

        /// <summary>Finds ID (or ID#ROW, in the recycler's row ROW) on the top screen and acts on it on the UI thread.</summary>
        private static void OnView(string reference, Action<View> action)
        {
            Ui(() =>
            {
                var parts = reference.Split('#');
                View scope = Device.Top?.Window.DecorView ?? throw new UserError("the app is not running");
                if (parts.Length > 1)
                {
                    var rows = All(scope).OfType<RecyclerView>().FirstOrDefault() ?? throw new UserError("this screen has no rows");
                    int row = int.Parse(parts[1]);
                    scope = row < rows.ChildCount ? rows.GetChildAt(row) : throw new UserError($"there is no row {row}");
                }
                var id = Device.IdOf("@id/" + parts[0]);
                var view = All(scope).FirstOrDefault(v => v.Id == id && v.IsShown) ?? throw new UserError($"{reference} is not shown");
                action(view);
            });
        }

        private static System.Collections.Generic.IEnumerable<View> All(View root)
        {
            yield return root;
            if (root is ViewGroup group)
            {
                foreach (var child in group.Children.ToList())
                {
                    foreach (var view in All(child))
                    {
                        yield return view;
                    }
                }
            }
        }

        private static string Screen()
        {
            var text = new StringBuilder();
            var top = Device.Top;
            if (top == null)
            {
                text.AppendLine("| (the app is not running)");
            }
            else
            {
                text.AppendLine($"| == {top.GetType().Name}: {top.ActionBar.TitleFormatted} ==");
                Describe(top.Window.DecorView, 0, text);
            }
            if (Device.Dialog is AlertDialog dialog)
            {
                text.AppendLine($"| dialog: {dialog.Title} / {dialog.Message} [{dialog.Positive?.Text}] [{dialog.Negative?.Text}]");
            }
            foreach (var notification in Device.Notifications.Values.Select(n => n.Notification))
            {
                text.AppendLine($"| notification: {notification.Title} / {notification.Text} [{string.Join("] [", notification.Actions.Select(a => a.Title))}]");
            }
            foreach (var outside in Device.OpenedOutside)
            {
                text.AppendLine($"| opened outside the app: {outside}");
            }
            if (Device.PendingOutsideResult != null)
            {
                text.AppendLine("| (waiting for a result from outside the app)");
            }
            return text.ToString();
        }

        private static void Describe(View view, int depth, StringBuilder text)
        {
            var line = new StringBuilder("| " + new string(' ', depth * 2));
            if (view.Parent is RecyclerView recycler)
            {
                line.Append($"#{Enumerable.Range(0, recycler.ChildCount).First(i => recycler.GetChildAt(i) == view)} ");
            }
            line.Append(view.Id != 0 ? $"{Device.ResourceName(view.Id, "id")} " : "").Append(view.GetType().Name);
            if (view is TextView textView)
            {
                line.Append($" \"{textView.Text.Replace("\n", " / ")}\"");
            }
            if (view is ImageView image && image.Image != null)
            {
                line.Append($" image={image.Image}");
            }
            if (view is CompoundButton compound)
            {
                line.Append(compound.Checked ? " on" : " off");
            }
            if (view.Visibility != ViewStates.Visible)
            {
                line.Append($" ({view.Visibility.ToString().ToLowerInvariant()})");
            }
            if (!view.Enabled)
            {
                line.Append(" (disabled)");
            }
            if (view.IsFocused)
            {
                line.Append(" (focused)");
            }
            text.AppendLine(line.ToString());
            if (view is ViewGroup group)
            {
                foreach (var child in group.Children)
                {
                    Describe(child, depth + 1, text);
                }
            }
        }

        private static void Backup()
        {
            var registration = Device.App.GetCustomAttribute<ApplicationAttribute>();
            var agent = (BackupAgentHelper)Activator.CreateInstance(registration.BackupAgent);
            agent.OnCreate();
            foreach (var helper in agent.Helpers)
            {
                foreach (var group in ((SharedPreferencesBackupHelper)helper.Value).PrefGroups)
                {
                    var values = Device.Preferences(group).All;
                    Console.WriteLine($"| backup {helper.Key}: preferences \"{group}\": {values.Count} keys");
                    foreach (var value in values)
                    {
                        Console.WriteLine($"|   {value.Key} = {value.Value}");
                    }
                }
            }
        }
    }
}
