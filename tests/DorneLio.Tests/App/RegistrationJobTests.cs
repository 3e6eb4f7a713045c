using DorneLio.Tests.Helpers;
using Xunit;

namespace DorneLio.Tests.App
{
    [Collection("host")]
    public class RegistrationJobTests
    {
        [Fact]
        public void FirstStartShowsWelcomeWhoseButtonOpensCredentialEntry()
        {
            using (var phone = new Phone())
            {
                var output = phone.Run("launch", "screen", "tap nextbutton", "screen");
                Assert.Contains("== WelcomeActivityView", Phone.Screen(output, 0));
                Assert.Contains("== EmailRegistrationActivityView", Phone.Screen(output, 1));
            }
        }

        [Fact]
        public void CredentialEntryByKeypadAndPaste()
        {
            using (var phone = new Phone())
            {
                var output = phone.Run("launch", "tap nextbutton",
                    "key 3", "key F", "key 2", "key 5", "key 0", "key 4", "key E", "key 0", "screen",
                    "type hexInput2 4f8", "screen",
                    $"type hexInput2 {phone.Credential}", "screen");
                var keyed = Phone.Screen(output, 0);
                Assert.Contains("hexInput1 EditText \"3F2504E0\"", keyed);
                Assert.Contains("hexInput2 EditText \"\" (focused)", keyed);
                Assert.Contains("submitbutton Button \"Register\" (disabled)", Phone.Screen(output, 1));
                var pasted = Phone.Screen(output, 2);
                var parts = phone.Credential.ToString().Split('-');
                for (int i = 0; i < 5; i++)
                {
                    Assert.Contains($"hexInput{i + 1} EditText \"{parts[i]}\"", pasted);
                }
                Assert.Contains("submitbutton Button \"Register\"\n", pasted);
            }
        }

        [Fact]
        public void RegistrationLinkFillsTheBoxes()
        {
            using (var phone = new Phone())
            {
                var screen = Phone.Screen(phone.Run($"launch https://updates.doorkey.example/paxtonkey?{phone.Credential}", "screen"));
                Assert.Contains("== EmailRegistrationActivityView", screen);
                Assert.Contains($"hexInput5 EditText \"{phone.Credential.ToString().Split('-')[4]}\"", screen);
                Assert.Contains("submitbutton Button \"Register\"\n", screen);
            }
        }

        [Fact]
        public void RegistrationEndsHomeWithTheCardAndIsKept()
        {
            using (var phone = new Phone())
            {
                var output = phone.Run($"launch paxtonkey://register?{phone.Credential}", "tap submitbutton", "screen",
                    "wait 2000", "screen", "tap closebutton", "wait 300", "screen");
                Assert.Contains("== RegistrationProgressActivityView", Phone.Screen(output, 0));
                Assert.Contains("== RegCompleteActivityView", Phone.Screen(output, 1));
                var home = Phone.Screen(output, 2);
                Assert.Contains("== HomeActivityView", home);
                Assert.Contains("serviceName TextView \"Ready / Hold your phone near a reader to open the door.\"", home);
                Assert.Contains("serviceArmInd ImageView image=ic_key", home);

                var again = phone.Run("launch", "wait 300", "screen", "backup");
                Assert.Contains("== HomeActivityView", Phone.Screen(again));
                Assert.Contains($"Zalleren10Credential = {phone.Credential}", again);
                Assert.Matches("LocalDeviceId = [0-9a-f-]{36}", again);
            }
        }

        [Fact]
        public void RefusalsShowTheirTextAndEndAtWelcome()
        {
            using (var phone = new Phone())
            {
                phone.Register();
                using (var other = new Phone())
                {
                    var duplicate = other.Run($"launch paxtonkey://register?{phone.Credential}", "tap submitbutton", "wait 2000", "screen",
                        "dialog ok", "wait 300", "screen", "backup");
                    Assert.Contains("dialog: Registration failed / This credential is already registered. [OK]", Phone.Screen(duplicate, 0));
                    Assert.DoesNotContain("Zalleren10Credential =", duplicate);

                    var offline = other.Run("network off", "launch", "tap nextbutton", $"type hexInput1 {other.Credential}", "tap submitbutton",
                        "screen", "dialog ok", "wait 300", "screen");
                    Assert.Contains("No network connection. Connect and try again.", Phone.Screen(offline, 0));
                    Assert.Contains("== WelcomeActivityView", Phone.Screen(offline, 1));
                }
            }
        }
    }
}
