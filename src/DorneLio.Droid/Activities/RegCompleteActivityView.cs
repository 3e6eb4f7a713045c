/*
 * Shows the end-of-registration screen: it applies the shared action bar, status bar and
 * background colouring, fills two text panels, and offers a close button. Tapping close asks the
 * view router where the registration-complete scene leads. Only when the answer is the home scene
 * does the activity set Result.FirstUser and finish. The second panel gets a bold intro paragraph
 * followed by plain guidance text, built in LoadAttributedText.
 */
using Android.App;
using Android.OS;
using Android.Text;
using Android.Text.Style;
using Android.Widget;
using DorneLio.Core.Presenter;
using DorneLio.Core.Router;
using DorneLio.Droid.Interactor;

namespace DorneLio.Droid
{
    [Activity(Label = "@string/registration_menu_title")]
    public class RegCompleteActivityView : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            ViewUtilitiesInteractor.SetActionBarColour(this, GetText(Resource.String.actionbar_entercredential));
            ViewUtilitiesInteractor.ColourStatusBar(Window);
            RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;

            SetContentView(Resource.Layout.registrationcompletelayout);

            // changed for Nougat...
            var mainLayout = FindViewById<LinearLayout>(Resource.Id.regCompleteLayout);
            ViewUtilitiesInteractor.ApplyBackgroundToView(this, mainLayout);

            var scrollerLayout = FindViewById<LinearLayout>(Resource.Id.regCompleteInnerPanel);
            scrollerLayout.SetBackgroundColor(ViewUtilitiesInteractor.GetShadingColour());

            // text...
            var firstPanelTextView = FindViewById<TextView>(Resource.Id.regCompleteFirstPanel);
            firstPanelTextView.Text = GetText(Resource.String.regCompleteMsg);
            ViewUtilitiesInteractor.NormaliseTextColouring(firstPanelTextView);

            var secondTextView = FindViewById<TextView>(Resource.Id.regCompleteSecondPanel);
            ViewUtilitiesInteractor.NormaliseTextColouring(secondTextView);

            // buttons...
            var regCompleteButton = FindViewById<Button>(Resource.Id.closebutton);
            // A fresh DependencyFactory and router are built on every tap. Any destination other
            // than HomeScene leaves this screen open with nothing else happening.
            regCompleteButton.Click += (sender, e) =>
            {
                var factory = new DependencyFactory();

                ViewRouter router = factory.CreateViewRouter();
                ViewScene destinationView = router.DeriveDestination(ViewScene.RegistrationCompleteScene);

                switch (destinationView)
                {
                    case ViewScene.HomeScene:
                        // Result.FirstUser is the same code the welcome and entry screens pass
                        // back to each other to signal a finished step.
                        SetResult(Result.FirstUser);
                        Finish();
                        break;
                }

            };

            LoadAttributedText(secondTextView);
        }

        private void LoadAttributedText(TextView textView)
        {
            // The two newlines are counted in intro, so the bold span covers the heading and its
            // blank line and stops exactly where the guidance starts. For example, a 10-character
            // heading gives a span from 0 to 12.
            string intro = GetText(Resource.String.regCompleteSecondPanelIntro) + "\n\n";
            string info = GetText(Resource.String.regCompleteSecondPanelGuidance);
            var introText = new SpannableString(intro + info);
            introText.SetSpan(new StyleSpan(Android.Graphics.TypefaceStyle.Bold), 0, intro.Length, 0);
            // BufferType.Spannable keeps the span styling when the text is set.
            textView.SetText(introText, TextView.BufferType.Spannable);
        }
    }
}
