/*
 * Entry screen of the registration flow. It shows a logo picked by theme, a welcome text with a
 * bold intro, and a next button. Both the button and a launch carrying a data URI go through
 * NextScreen, which asks the view router for the welcome scene's destination. For the email
 * registration scene, it starts EmailRegistrationActivityView for a result and forwards the URI.
 * When that child returns Result.FirstUser under request code 17, this activity passes the same
 * code on and finishes, so the chain of screens closes together.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using DorneLio.Core.Presenter;
using DorneLio.Core.Router;
using DorneLio.Droid.Interactor;

namespace DorneLio.Droid
{
    [Activity(Label = "", Theme = "@android:style/Theme.Material.NoActionBar")]
    public class WelcomeActivityView : Activity
    {
        /// <summary>
        /// Ties OnActivityResult back to the launch in LaunchEmailRegistrationEntryView; results
        /// arriving under any other request code are ignored.
        /// </summary>
        private const int EmailRegRequestCode = 17;

        // Start methods -------------------------------------------


        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // present next view immediatly if app has been started via a Data URI (i.e. by tapping on a link for an operations server for a Database Server). 
            if(Intent.Data != null)
            {
                // NextScreen only starts the next activity. OnCreate carries on and still builds
                // this layout, which stays behind the launched view.
                NextScreen();
            }

            ViewUtilitiesInteractor.ColourStatusBar(Window);
            RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;

            SetContentView(Resource.Layout.welcomemainviewlayout);

            // background
            var mainLayout = FindViewById<FrameLayout>(Resource.Id.frameLayout);
            mainLayout.SetBackgroundColor(ViewUtilitiesInteractor.GetStandardBackColour());

            // population of logo marker
            var img = FindViewById<ImageView>(Resource.Id.logoMark);
            // The dark icon is used on a light theme and the white icon otherwise, so the mark
            // contrasts with the background.
            int colourId = ViewUtilitiesInteractor.UsesLightTheme() ? Resource.Drawable.zalleren_icon : Resource.Drawable.zalleren_icon_white;
            img.SetImageResource(colourId);

            var button = FindViewById<Button>(Resource.Id.nextbutton);
            button.Click += (sender, e) => { NextScreen(); };

            // welcome text and embolden over intro section
            var welcomeTextView = FindViewById<TextView>(Resource.Id.welcometext);
            welcomeTextView.Focusable = false;
            PopulateWelcomeText(welcomeTextView);
        }

        void NextScreen()
        {
            var factory = new DependencyFactory();

            ViewRouter router = factory.CreateViewRouter();
            ViewScene destinationView = router.DeriveDestination(ViewScene.WelcomeScene);

            // Only EmailRegistrationScene is handled; any other destination leaves the user on
            // this screen.
            switch (destinationView)
            {
                case ViewScene.EmailRegistrationScene:

                    // Create new Intent with emailview + credseed.

                    LaunchEmailRegistrationEntryView();
                    break;
            }
        }

        // returning from previous view which was EmailRegistrationActivityView...
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            // EmailRegistrationActivityView sets Result.FirstUser in OnResume after it has handed
            // off to the progress view. Any other result, such as backing out, keeps the welcome
            // screen open.
            if (requestCode == EmailRegRequestCode && resultCode == Result.FirstUser)
            {
                SetResult(Result.FirstUser);
                Finish();
            }
        }

        private void LaunchEmailRegistrationEntryView()
        {
            Intent intent = new Intent(this, typeof(EmailRegistrationActivityView));

            if (Intent.Data != null)
            {
                // Forwarding the URI lets the entry screen extract the guid from it and pre-fill
                // its fields.
                intent.SetData(Intent.Data);
            }

            StartActivityForResult(intent, EmailRegRequestCode);
        }


        private void PopulateWelcomeText(TextView textCtrl)
        {
            ViewUtilitiesInteractor.NormaliseTextColouring(textCtrl);

            // The newlines count toward intro.Length, so the bold span ends just before the second
            // paragraph.
            string intro = GetText(Resource.String.welcometext1) + "\n\n";
            string info = GetText(Resource.String.welcometext2);
            var welcomeText = new SpannableString(intro + info);
            welcomeText.SetSpan(new StyleSpan(Android.Graphics.TypefaceStyle.Bold), 0, intro.Length, 0);
            textCtrl.SetText(welcomeText, TextView.BufferType.Spannable);
            textCtrl.TextAlignment = TextAlignment.Center;
            textCtrl.Gravity = GravityFlags.Center;
        }
    }
}
