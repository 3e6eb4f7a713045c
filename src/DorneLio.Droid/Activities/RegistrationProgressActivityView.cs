using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using DorneLio.Core.Presenter;
using DorneLio.Core.Router;
using DorneLio.Droid.Animations;
using DorneLio.Droid.Interactor;
using System.Collections.Generic;

namespace DorneLio.Droid
{
    [Activity(Label = "@string/registration_menu_title")]
    public class RegistrationProgressActivityView : Activity
    {
        public const string CredentialGuidExtra = "CredentialGuid";

        private const int RegistrationCompleteRequestCode = 19;
        private string _credential;
        private bool _registrationStarted;
        int defaultSpeed = 750;

        // Animating images...
        private RegistrationCellPresenter _presenter;
        private List<ImageView> images;  //list of imageview (if we add more images, this list will automatically manage them)
        private AnimationController animationController; //the controller that will handle all the animation
        private AnimationListener animationListener; // a listener that will listen to every animation and notify the controller
        private float width; //the screen with at runtime



        // Start methods -------------------------------------------


        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            ViewUtilitiesInteractor.SetActionBarColour(this, GetText(Resource.String.actionbar_entercredential));
            ViewUtilitiesInteractor.ColourStatusBar(Window);
            RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;

            SetContentView(Resource.Layout.registrationinprogresslayout);

            // changed for Nougat...
            var mainLayout = FindViewById<LinearLayout>(Resource.Id.regProgressLayout);
            ViewUtilitiesInteractor.ApplyBackgroundToView(this, mainLayout);

            var textCtrl = FindViewById<TextView>(Resource.Id.progUpdate);
            ViewUtilitiesInteractor.NormaliseTextColouring(textCtrl);
            textCtrl.Text = GetText(Resource.String.progupdatetext);


            if (Intent.Extras.ContainsKey(CredentialGuidExtra))
            {
                _credential = Intent.Extras.GetString(CredentialGuidExtra);
            }
            else
            {
                _credential = "";
            }

            var factory = new DependencyFactory();
            _presenter = factory.CreateRegistrationCellPresenter(this);
            _presenter.CredentialRegistrationEnded += (sender, e) =>
            {
                if (e.CompletedOk)
                {
                    ViewRouter router = factory.CreateViewRouter();
                    ViewScene destinationView = router.DeriveDestination(ViewScene.RegistrationInProgressScene);

                    switch (destinationView)
                    {
                        case ViewScene.RegistrationCompleteScene:
                            Intent intent = new Intent(this, typeof(RegCompleteActivityView));
                            StartActivityForResult(intent, RegistrationCompleteRequestCode);
                            Finish();
                            break;
                    }
                }
                else
                {
                    DisplayRegistrationError(e.ErrorMesgKey);
                }
            };

            //prepare all the animations
            animationController = new AnimationController();
            animationListener = new AnimationListener(animationController);

            Point size = new Point();
            Window.WindowManager.DefaultDisplay.GetSize(size);
            width = size.X;

            //initialize and fill the image list
            images = new List<ImageView>();
            images.Add((ImageView)FindViewById(Resource.Id.imageview1));
            images.Add((ImageView)FindViewById(Resource.Id.imageview2));
            images.Add((ImageView)FindViewById(Resource.Id.imageview3));
            images.Add((ImageView)FindViewById(Resource.Id.imageview4));
            images.Add((ImageView)FindViewById(Resource.Id.imageview5));

            //for every image, prepare the animation
            for (int i = 0; i < images.Count; i++)
            {
                SetupAnimations(i);
            }

            //start all the animations
            StartAnimations();
        }

        protected override void OnResume()
        {
            base.OnResume();

            if (!_registrationStarted)
            {
                _registrationStarted = true;
                CarryOutRegistration();
            }
        }

        private void CarryOutRegistration()
        {
            // pass credential to presenter for reg cell. That will in turn pass the credential to the cell if it
            // passes validation (in presenter) and the presenter will then react depending the cell's response.
            _presenter.AddZalleren10Credential(_credential);
        }

        private void DisplayRegistrationError(string errorMessageKey)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(this);
            builder.SetTitle(Resource.String.error_generic);

            var idOfMesg = Resources.GetIdentifier(errorMessageKey, "string", PackageName);
            builder.SetMessage(idOfMesg);
            builder.SetCancelable(false);
            builder.SetPositiveButton(Resource.String.ok, (sender, e) =>
            {
                Finish();
            });

            AlertDialog errorDialog = builder.Create();
            errorDialog.Show();
        }

        private void SetupAnimations(int imgLocation)
        {
            //this define the first part of the animation (from right to center)
            TranslateAnimation animation1 = new TranslateAnimation(width / 2, width + 500, 0, 0);
            animation1.RepeatCount = 0;
            animation1.Interpolator = new AccelerateInterpolator();

            //this define the second part of the animation (from center to left)
            TranslateAnimation animation2 = new TranslateAnimation(-500, width / 2, 0, 0);
            animation2.RepeatCount = 0;
            animation2.Interpolator = new AccelerateInterpolator();
            //add listeners to animations
            animation1.SetAnimationListener(animationListener);
            animation2.SetAnimationListener(animationListener);

            animation1.FillAfter = true;
            animation2.FillAfter = true;

            switch (imgLocation)
            {
                case 0:
                    animation1.Duration = defaultSpeed;
                    animation2.Duration = defaultSpeed;
                    break;

                case 1:
                    animation1.Duration = defaultSpeed - 50;
                    animation2.Duration = defaultSpeed - 50;
                    break;

                case 2:
                    animation1.Duration = defaultSpeed - 100;
                    animation2.Duration = defaultSpeed - 100;
                    break;

                case 3:
                    animation1.Duration = defaultSpeed + 50;
                    animation2.Duration = defaultSpeed + 50;
                    break;

                case 4:
                    animation1.Duration = defaultSpeed + 100;
                    animation2.Duration = defaultSpeed + 100;
                    break;
            }

            //prepare an instance of the class containing the animation and the image.
            ImageAnimation imageAnimation = new ImageAnimation(images[imgLocation], animation1, animation2);
            //add the imageAnimation to the controller
            animationController.registerAnimation(imageAnimation);
        }

        private void StartAnimations()
        {
            //starts all the animations
            animationController.startAnimations();
        }
    }
}
