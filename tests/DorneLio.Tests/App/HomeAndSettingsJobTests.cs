using DorneLio.Tests.Helpers;
using Xunit;

namespace DorneLio.Tests.App
{
    [Collection("host")]
    public class HomeAndSettingsJobTests
    {
        [Fact]
        public void NoScreenLockCardOpensSecuritySettings()
        {
            using (var phone = new Phone())
            {
                phone.Register();
                // Home checks the lock each time it comes back to the front.
                var output = phone.Run("lock off", "launch", "wait 300", "menu AboutBarButton", "back", "wait 300", "screen",
                    "tap serviceItemSelected#0", "screen");
                Assert.Contains("serviceItemSelected Button \"Open security settings\"", Phone.Screen(output, 0));
                Assert.Contains("opened outside the app: android.settings.SECURITY_SETTINGS", Phone.Screen(output, 1));

                // A home opened again in one run asks for the lock without the detour through settings.
                var again = phone.Run("launch", "wait 2000", "back", "wait 500", "lock off", "launch", "wait 3000", "screen",
                    "tap serviceItemSelected#0", "screen");
                Assert.Contains("serviceItemSelected Button \"Open security settings\"", Phone.Screen(again, 0));
                Assert.Contains("opened outside the app: android.settings.SECURITY_SETTINGS", Phone.Screen(again, 1));
            }
        }

        [Fact]
        public void SettingsShowVersionThemeTransferAndPrivacy()
        {
            using (var phone = new Phone())
            {
                phone.Register();
                var output = phone.Run("launch", "menu AboutBarButton", "screen",
                    "switch settings_item_action_switch#4 on", "wait 200", "screen",
                    "tap settings_item_action_button#5", "tap settings_item_description#7", "backup");
                var settings = Phone.Screen(output, 0);
                Assert.Contains("ManualVersionTextView TextView \"Zalleren Key: 1.4.2 (42)\"", settings);
                Assert.Contains("\"Open doors in the background\"\n|           settings_item_action_switch Switch \"\" off (disabled)", settings);
                Assert.Contains("image=baseline_add_white_48", settings);
                Assert.Contains("image=baseline_add_black_48", Phone.Screen(output, 1));
                Assert.Contains("LightColourTheme = True", output);
                Assert.Matches($"opened outside the app: .* https://keytransfer.example/v2\\?credential={phone.Credential}&device=[0-9a-f-]{{36}}\n", output);
                Assert.Contains("opened outside the app: android.intent.action.VIEW https://info.example/4970", output);
            }
        }

        [Fact]
        public void DeletingTheCredentialReturnsToWelcomeWhoseAddButtonComesBack()
        {
            using (var phone = new Phone())
            {
                phone.Register();
                var output = phone.Run("launch", "menu AboutBarButton", "tap settings_item_action_button#1", "screen", "dialog ok", "screen",
                    "tap settings_item_action_button#0", "wait 200", "screen", "back", "back", "wait 300", "screen");
                Assert.Contains("dialog: Delete credential", Phone.Screen(output, 0));
                Assert.DoesNotContain("Smartphone credential", Phone.Screen(output, 1));
                Assert.Contains("== WelcomeActivityView", Phone.Screen(output, 2));
                Assert.Contains("== WelcomeActivityView", Phone.Screen(output, 3));
                Assert.DoesNotContain("Zalleren10Credential", phone.Run("backup"));
            }
        }
    }
}
