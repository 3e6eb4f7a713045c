using Android.App;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Widget;
using Android.Content.PM;
using DorneLio.Core.Presenter;
using DorneLio.Droid.Interactor;

namespace DorneLio.Droid
{
    [Activity(Label = "@string/SettingsTitle")]
    public class SettingsActivityView : Activity
    {
        private RecyclerView _settingsRecycler;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            RequestedOrientation = ScreenOrientation.Portrait;
            SetContentView(Resource.Layout.SettingsActivityView);

            var factory = new DependencyFactory();
            var settingsPresenter = factory.CreateSettingsPresenter(this);

            _settingsRecycler = FindViewById<RecyclerView>(Resource.Id.SettingsRecyclableList);
            ViewUtilitiesInteractor.SetActionBarColour(this, Resources.GetText(Resource.String.ManualStatusBarColour));
            ViewUtilitiesInteractor.ColourStatusBar(Window);

            var recyclerLayout = new LinearLayoutManager(this);
            _settingsRecycler.SetLayoutManager(recyclerLayout);
            var versionText = FindViewById<TextView>(Resource.Id.ManualVersionTextView);
            versionText.Text = BuildVersionText();
            versionText.SetTextColor(ViewUtilitiesInteractor.GetCurrentTextColour());
            versionText.RootView.SetBackgroundColor(ViewUtilitiesInteractor.GetStandardBackColour());

            var serviceItemsPresenter = factory.CreateServiceItemsPresenter(this);
            var adaptor = new SettingsItemViewAdaptor(this, settingsPresenter, serviceItemsPresenter);
            _settingsRecycler.SetAdapter(adaptor);

            ActionBar.SetDisplayHomeAsUpEnabled(true);
            var drawable = base.GetDrawable(Resource.Drawable.abc_ic_ab_back_material);
            drawable.SetColorFilter(ViewUtilitiesInteractor.UsesLightTheme() ? Android.Graphics.Color.Argb(255, 88, 87, 86): Android.Graphics.Color.White, Android.Graphics.PorterDuff.Mode.Multiply);
            ActionBar.SetHomeAsUpIndicator(drawable);
        }

        public override bool OnNavigateUp()
        {
            OnBackPressed();
            return true;
        }

        protected override void OnResume()
        {
            base.OnResume();
            _settingsRecycler.GetAdapter().NotifyDataSetChanged();
        }

        private string BuildVersionText()
        {
            var appName = this.Resources.GetString(Resource.String.app_name);
            var versionName = ApplicationContext.PackageManager.GetPackageInfo(ApplicationContext.PackageName, 0).VersionName;
            var buildCode = ApplicationContext.PackageManager.GetPackageInfo(ApplicationContext.PackageName, 0).VersionCode;
            return $"{appName}: {versionName} ({buildCode})";
        }
    }
}
