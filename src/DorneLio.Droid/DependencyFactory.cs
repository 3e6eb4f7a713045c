using Android.Content;
using DorneLio.Core.Contracts;
using DorneLio.Core.Interactor;
using DorneLio.Core.Presenter;
using DorneLio.Core.Router;
using DorneLio.Droid.Interactor;

namespace  DorneLio.Droid
{
    public class DependencyFactory
    {
        public RegistrationCellPresenter CreateRegistrationCellPresenter(Context ctx)
        {
            var preferencesInteractor = new PreferencesInteractor();
            var credentialInteractor = new CredentialInteractor(preferencesInteractor);
            var networkInteractor = new NetworkInteractor(ctx);
            var registrationInteractor = new P10CredentialRegInteractor(networkInteractor);
            return new RegistrationCellPresenter(credentialInteractor, preferencesInteractor, registrationInteractor);
        }

        public ViewRouter CreateViewRouter()
        {
            var preferencesInteractor = new PreferencesInteractor();
            return new ViewRouter(preferencesInteractor);
        }

        public ServiceItemsPresenter CreateServiceItemsPresenter(Context context)
        {
            var preferencesInteractor = new PreferencesInteractor();
            var credentialInteractor = new CredentialInteractor(preferencesInteractor);
            var serviceItemsInteractor = new ServiceItemsInteractor(context, preferencesInteractor, credentialInteractor);
            return new ServiceItemsPresenter(serviceItemsInteractor);
        }

        public SettingsPresenter CreateSettingsPresenter(Context context)
        {
            var preferencesInteractor = new PreferencesInteractor();
            var credentialInteractor = new CredentialInteractor(preferencesInteractor);
            var settingsInteractor = new SettingsInteractor(preferencesInteractor, credentialInteractor);
            return new SettingsPresenter(settingsInteractor);
        }

        public BleStatePresenter CreateBlePresenter(IBleViewEvents bleViewDelegate, System.Guid bleCredential, Context ctx)
        {
            BleStatePresenter.UserCredential = bleCredential;
            var reader = new ReaderInteractor(ctx);
            BleStatePresenter.ChildReaderController = reader;
            return BleStatePresenter.Instance();
        }
    }
}
