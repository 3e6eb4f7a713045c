using System;
using System.IO;
using System.Linq;
using DorneLio.Tests.Helpers;
using Xunit;

namespace DorneLio.Tests.App
{
    // Scans are throttled by the app to one start in six seconds, hence the long waits.
    [Collection("host")]
    public class DoorJobTests
    {
        // A look at the screen every 2.5 s for 10 s: a door's answer stays on the card for 5 s.
        private static readonly string[] Watch = { "wait 2500", "screen", "wait 2500", "screen", "wait 2500", "screen", "wait 2500", "screen" };

        [Fact]
        public void ReaderOpensTheDoorThenTheCardIsReadyAgain()
        {
            using (var phone = new Phone())
            {
                phone.Register();
                var output = phone.Run(new[] { "launch", "wait 300", $"reader -60 0 {phone.Credential}" }.Concat(Watch).Concat(new[] { "reader off", "wait 5500", "screen" }).ToArray());
                var granted = Phone.Screens(output).First(s => s.Contains("Access granted"));
                Assert.Contains("serviceName TextView \"Access granted / The door is open.\"", granted);
                Assert.Contains("image=ic_whitetick", granted);
                var after = Phone.Screens(output).SkipWhile(s => !s.Contains("Access granted"));
                Assert.Contains(after, s => s.Contains("serviceName TextView \"Ready"));
            }
        }

        [Fact]
        public void BluetoothOffThenOnByTheCardAndAReaderThatRefuses()
        {
            using (var phone = new Phone())
            {
                var first = phone.Register();
                Assert.Contains("permission asked: android.permission.ACCESS_FINE_LOCATION -> allowed", first);
                // Off while the first scan runs (the radio drops it), then on by the card's button.
                var output = phone.Run(new[] { "launch", "wait 8000", "bluetooth off", "wait 300", "screen", "tap serviceItemSelected#0", "wait 300", "screen",
                    $"reader -60 0 {Guid.NewGuid()}" }.Concat(Watch).Concat(new[] { "reader off", $"reader -60 0 {phone.Credential}" }).Concat(Watch).ToArray());
                Assert.Contains("serviceItemSelected Button \"Turn on Bluetooth\"", Phone.Screen(output, 0));
                Assert.Contains("image=key_prob_hand_wind_greyed", Phone.Screen(output, 0));
                Assert.Contains("serviceName TextView \"Ready", Phone.Screen(output, 1));
                var denied = Phone.Screens(output).First(s => s.Contains("Access denied"));
                Assert.Contains("serviceName TextView \"Access denied / The reader refused your credential.\" (invisible)", denied);
                Assert.Contains("image=key_prob_hand_wind_red", denied);
                Assert.Contains(Phone.Screens(output).SkipWhile(s => !s.Contains("Access denied")), s => s.Contains("Access granted"));

                // Home opened while Bluetooth is off, then Bluetooth on from outside the app.
                var offAtStart = phone.Run(new[] { "bluetooth off", "launch", "wait 1000", "bluetooth on", $"reader -60 0 {phone.Credential}" }.Concat(Watch).ToArray());
                Assert.Contains(Phone.Screens(offAtStart), s => s.Contains("Access granted"));

                // Home opened again in one run: the permission is not asked again, yet home still follows Bluetooth.
                var again = phone.Run(new[] { "launch", "wait 2000", "back", "wait 500", "launch", "wait 8000", "bluetooth off", "wait 500", "screen",
                    "bluetooth on", "wait 500", $"reader -60 0 {phone.Credential}" }.Concat(Watch).ToArray());
                Assert.Contains("serviceItemSelected Button \"Turn on Bluetooth\"", Phone.Screen(again, 0));
                Assert.Contains(Phone.Screens(again), s => s.Contains("Access granted"));
            }
        }

        [Fact]
        public void VerificationRefusedDropsTheAttemptAndConfirmedOpens()
        {
            using (var phone = new Phone())
            {
                phone.Register();
                var output = phone.Run("launch", "wait 300", $"reader -60 1 {phone.Credential}", "wait 9000", "screen",
                    "result cancel", "wait 9000", "screen", "result ok", "wait 500", "screen");
                Assert.Contains("opened outside the app: android.app.action.CONFIRM_DEVICE_CREDENTIAL", Phone.Screen(output, 0));
                Assert.Contains("(waiting for a result from outside the app)", Phone.Screen(output, 0));
                Assert.Contains("serviceName TextView \"Ready", Phone.Screen(output, 1));
                Assert.Contains("(waiting for a result from outside the app)", Phone.Screen(output, 1));
                Assert.Contains("serviceName TextView \"Access granted", Phone.Screen(output, 2));
            }
        }

        [Fact]
        public void BackgroundServiceOpensDoorsRelaysVerificationAndStops()
        {
            using (var phone = new Phone())
            {
                var output = phone.Run("service DorneLio_Droid.action.START_SERVICE Zalleren10Credential=" + phone.Credential, "wait 300", "screen",
                    $"reader -60 0 {phone.Credential}", "wait 9000", "notification Stop", "wait 300", "screen");
                Assert.Contains("notification: Zalleren Key / Opening doors in the background [Stop] [Restart]", Phone.Screen(output, 0));
                Assert.Contains("BleAccessResultNotified Debug Access was Permitted", output);
                Assert.DoesNotContain("notification:", Phone.Screen(output, 1));

                // Once it has run in the background, home hands the credential to the service and relays verification.
                phone.Register();
                var prefs = Path.Combine(phone.Data, "shared_prefs", "DorneLio.xml");
                File.WriteAllText(prefs, File.ReadAllText(prefs).Replace("</map>", "<string name=\"BleInBackground\">Running</string></map>"));
                var background = phone.Run("boot", "wait 300", "screen", "launch", "wait 300", $"reader -60 1 {phone.Credential}", "wait 9000", "screen",
                    "result ok", "wait 500", "screen", "bluetooth off", "wait 300", "screen");
                Assert.Contains("notification: Zalleren Key", Phone.Screen(background, 0));
                Assert.Contains("(waiting for a result from outside the app)", Phone.Screen(background, 1));
                Assert.Contains("serviceName TextView \"Access granted", Phone.Screen(background, 2));
                Assert.DoesNotContain("notification:", Phone.Screen(background, 3));
                Assert.Contains("BleInBackground = Stopped", phone.Run("backup"));

                // Started first with no credential, then with one: the second start sets up the doors.
                var late = phone.Run("service DorneLio_Droid.action.START_SERVICE", "service DorneLio_Droid.action.START_SERVICE Zalleren10Credential=" + phone.Credential,
                    "wait 300", $"reader -60 0 {phone.Credential}", "wait 9000");
                Assert.Contains("BleAccessResultNotified Debug Access was Permitted", late);
            }
        }
    }
}
