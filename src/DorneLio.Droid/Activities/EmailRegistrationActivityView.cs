using Android.App;
using Android.Content;
using Android.InputMethodServices;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using DorneLio.Core.Presenter;
using DorneLio.Core.Router;
using DorneLio.Droid.Interactor;
using System;
using System.Linq;
using static Android.InputMethodServices.KeyboardView;

namespace DorneLio.Droid
{
    [Activity(Label = "@string/registration_menu_title")]
    public class EmailRegistrationActivityView : Activity, IOnKeyboardActionListener, Android.Views.View.IOnTouchListener
    {
        // Views
        private readonly int[] _fieldIds = new int[]
        {
            Resource.Id.hexInput1,
            Resource.Id.hexInput2,
            Resource.Id.hexInput3,
            Resource.Id.hexInput4,
            Resource.Id.hexInput5
        };

        private bool _nextViewCalled;
        private bool _isAutoPopulating;
        private EditText[] _hexFields;
        private Button _registerButton;
        private EmailCredPresenter _presenter;
        private Guid _credential;

        // hex keyboard
        private KeyboardView hexKeypadView;
        private LinearLayout hexKeypadParentView;
        private Android.Views.InputMethods.InputMethodManager inputManager;

        // Start methods ---------------------------------------


        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            ViewUtilitiesInteractor.SetActionBarColour(this, GetText(Resource.String.actionbar_entercredential));
            ViewUtilitiesInteractor.ColourStatusBar(Window);
            RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;

            SetContentView(Resource.Layout.emailentrylayout);

            _isAutoPopulating = false;
            _presenter = new EmailCredPresenter();

            // background.
            var longPrompt = FindViewById<LinearLayout>(Resource.Id.regPromptLayout);
            ViewUtilitiesInteractor.ApplyBackgroundToView(this, longPrompt);

            // prompts.
            var textCtrl = FindViewById<TextView>(Resource.Id.longPrompt);
            ViewUtilitiesInteractor.NormaliseTextColouring(textCtrl);
            textCtrl.Text = GetText(Resource.String.longPrompt);

            // server and hex boxes...
            _hexFields = new EditText[_fieldIds.Length];
            for (int loop = 0; loop < _fieldIds.Length; loop++)
            {
                _hexFields[loop] = FindViewById<EditText>(_fieldIds[loop]);
            }

            // all boxes...
            var backToNormalColour = ViewUtilitiesInteractor.GetColourFromDescription(ViewUtilitiesInteractor.LowKeyColour);
            foreach (var hexBox in _hexFields)
            {
                ViewUtilitiesInteractor.NormaliseTextColouringWithBackground(hexBox, this);
                hexBox.SetHintTextColor(backToNormalColour);
            }

            // hex keypad...
            var keypad = new Android.InputMethodServices.Keyboard(this, Resource.Xml.keypad);

            hexKeypadParentView = FindViewById<LinearLayout>(Resource.Id.hexKeypadPanel);
            hexKeypadView = FindViewById<KeyboardView>(Resource.Id.hexKeypadView);
            hexKeypadView.Keyboard = keypad;
            hexKeypadView.PreviewEnabled = false;
            hexKeypadView.OnKeyboardActionListener = this;

            inputManager = (Android.Views.InputMethods.InputMethodManager)GetSystemService(Context.InputMethodService);

            // buttons.
            _registerButton = FindViewById<Button>(Resource.Id.submitbutton);
            _registerButton.Click += (sender, e) =>
            {
                var factory = new DependencyFactory();

                ViewRouter router = factory.CreateViewRouter();
                ViewScene destinationView = router.DeriveDestination(ViewScene.EmailRegistrationScene);

                switch (destinationView)
                {
                    case ViewScene.RegistrationInProgressScene:
                        LaunchRegistrationProcessingView();
                        break;
                }

            };
            _registerButton.Enabled = false;
            _credential = Guid.Empty;

            foreach (EditText box in _hexFields)
            {
                box.TextChanged += TextPart_TextChanged;

                // make sure keyboard hides when box is tapped.
                box.SetOnTouchListener(this);

                box.FocusChange += (object sender, View.FocusChangeEventArgs e) =>
                {
                    if (!e.HasFocus)
                    {
                        HideHexKeypad();
                    }
                    else
                    {
                        ShowHexKeypad();
                    }
                };
                box.Click += (sender, e) => ShowHexKeypad();
            }

            // ..on a fresh view creation, there is never a URI at start of view creation but the check is done just for robustness..
            _nextViewCalled = false;

            if (Intent.Data != null)
            {
                var guid = EmailCredInteractor.ExtractGuid(Intent.Data);

                PopulateFieldsFromPastedText(guid);
                var parsed = EmailCredInteractor.GuidToArray(guid);

                var result = _presenter.ValidateCredInput(parsed, -1);

                for (int loop = 0; loop < parsed.Length; loop++)
                {
                    result = _presenter.ValidateCredInput(parsed, loop);
                }

                _credential = result.Credential;
                _registerButton.Enabled = result.IsValid;
            }

            void LaunchRegistrationProcessingView()
            {
                Intent intent = new Intent(this, typeof(RegistrationProgressActivityView));
                intent.PutExtra(RegistrationProgressActivityView.CredentialGuidExtra, _credential.ToString());
                this.StartActivity(intent);

                // to stop user pressing back by accident back to this layout again rather than first point of entry,
                // set a boolean to true and then 'close' the activity by returning to previous one (passing result that that we have
                // carried out our operation of entering and validating credentials) which will also, in the OnResume, close this view..
                _nextViewCalled = true;
            }
        }

        protected override void OnResume()
        {
            base.OnResume();

            // see comment in OnCreate for details on boolean switch...
            if (_nextViewCalled)
            {
                SetResult(Result.FirstUser);
                Finish();
            }
        }


        // form behaviour -------------------------------

        private void TextPart_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_isAutoPopulating)
            {
                return;
            }

            // Was it a hex box?
            // if the edittext box just changed was not from the predefined list, the field index stays at -1 and nothing more is done.
            int fieldIdx = -1;
            TextView hitField = sender as TextView;

            if (hitField != null)
            {
                fieldIdx = Array.FindIndex(_fieldIds, row => row == hitField.Id);
            }

            if (fieldIdx < 0)
            {
                return;
            }

            string editedText = hitField.Text.Trim();

            // process the text for validity and potential auto-population...
            var validate = _presenter.ValidateCredInput(_hexFields.Select((hf, index) => (index == fieldIdx) ? editedText : hf.Text).ToArray(), fieldIdx);

            if (validate.CanMoveToNextfield)
            {
                if (fieldIdx < (_hexFields.Length - 1))
                {
                    _hexFields[fieldIdx + 1].RequestFocus();
                }
            }

            _registerButton.Enabled = validate.IsValid;
            _credential = validate.Credential;

            // .. if valid and the appopriate length of string, it has been manually pasted, so auto-population needs to be triggered..
            if (validate.IsValid && editedText.Length == EmailCredPresenter.FullCredStringLength)
            {
                PopulateFieldsFromPastedText(editedText);
            }
        }

        private void PopulateFieldsFromPastedText(string pasted)
        {
            RunOnUiThread(() =>
            {
                var parsedCredStrings = pasted.Split('-');

                if (parsedCredStrings.Length > _hexFields.Length)
                {
                    return;
                }

                _isAutoPopulating = true;

                for (int loop = 0; loop < parsedCredStrings.Length; loop++)
                {
                    _hexFields[loop].Text = parsedCredStrings[loop];
                }

                _isAutoPopulating = false;
            });
        }


        // ---------- hex keypad code ----------------------------


        private void ShowHexKeypad()
        {
            hexKeypadParentView.Visibility = ViewStates.Visible;
            hexKeypadView.Enabled = true;
        }

        private void HideHexKeypad()
        {
            hexKeypadParentView.Visibility = ViewStates.Gone;
            hexKeypadView.Enabled = false;
        }

        private bool IsHexKeypadVisible()
        {
            return hexKeypadParentView.Visibility == ViewStates.Visible;
        }

        public void OnKey([GeneratedEnum] Keycode primaryCode, [GeneratedEnum] Keycode[] keyCodes)
        {
            if (!(Window.CurrentFocus is EditText))
            {
                return;
            }

            EditText box = Window.CurrentFocus as EditText;
            IEditable text = box.EditableText;
            int cursorPosition = box.SelectionStart;

            // first we need to clean up the known special values or single hex characters to deal with...
            string key = primaryCode.ToString();

            switch (key)
            {
                case "A":
                case "B":
                case "C":
                case "D":
                case "E":
                case "F":

                    if (box.Text.Length < 12)
                    {
                        text.Insert(cursorPosition, key);
                    }
                    break;

                case "Enter":
                    {
                        HideHexKeypad();
                        break;
                    }

                case "Del":
                    {
                        if (text != null && cursorPosition > 0)
                        {
                            text.Delete(cursorPosition - 1, cursorPosition);
                        }
                        break;
                    }

                default:
                    {
                        // digit keys are named "NumX", so drop the prefix.
                        if (box.Text.Length < 12)
                        {
                            text.Insert(cursorPosition, key.Substring(3));
                        }
                        break;
                    }
            }
        }

        public void OnPress([GeneratedEnum] Keycode primaryCode)
        {
            // need to override as interface but unused.
        }

        public void OnRelease([GeneratedEnum] Keycode primaryCode)
        {
            // need to override as interface but unused.
        }

        public void OnText(Java.Lang.ICharSequence text)
        {
            // need to override as interface but unused.
        }

        public void SwipeDown()
        {
            // need to override as interface but unused.
        }

        public void SwipeLeft()
        {
            // need to override as interface but unused.
        }

        public void SwipeRight()
        {
            // need to override as interface but unused.
        }

        public void SwipeUp()
        {
            // need to override as interface but unused.
        }

        public bool OnTouch(View v, MotionEvent e)
        {
            // this is a call to touch for a view.
            v.OnTouchEvent(e);

            // if any box is actually tapped, then hide the keyboard.
            inputManager.HideSoftInputFromWindow(v.WindowToken, Android.Views.InputMethods.HideSoftInputFlags.None);
            return true;
        }
    }
}
