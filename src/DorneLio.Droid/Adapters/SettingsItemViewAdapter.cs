/*
 * Shows a sectioned settings list in a RecyclerView, where each section contributes one header row
 * followed by the rows the settings presenter reports for it. Reading ItemCount rebuilds the map
 * from section index to header position. GetItemViewType, GetSectionIdxForPosition and
 * GetRowIdxWithinSection all read that map, so it must be filled before binding. Binding shows or
 * hides each holder's switch and action button and swaps the button's click handler among add,
 * delete and transfer, recording which one is attached in the holder's flags. The row text is then
 * loaded from a string resource named by the presenter's key. The handlers open the welcome
 * screen, confirm and delete a credential, open a transfer or licence web page, or store the theme
 * and background-service switch choices.
 */
using Android.Support.V7.Widget;
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Text.Method;
using Android.Text.Util;
using Android.Views;
using Android.Widget;
using DorneLio.Core.Contracts;
using DorneLio.Core.Presenter;
using DorneLio.Droid.Interactor;
using Android.Text;
using Android.Graphics;
using DorneLio.Core.Router;

namespace DorneLio.Droid
{
    /// <summary>
    /// Holds the settings data for individual rows
    /// </summary>
    public class SettingsItemViewHolder : RecyclerView.ViewHolder
    {
        public TextView SettingsItemDescription { get; private set; }
        public ImageButton ActionButton { get; private set; }
        public ImageView CredentialIcon { get; private set; }
        public Switch ServiceSwitch { get; private set; }
        /// <summary>
        /// Set once in OnCreateViewHolder from the view type.
        /// </summary>
        public int ViewType { get; set; }
        /// <summary>
        /// Adapter position from the last bind; DeleteCredential uses it to find the section and
        /// row of the tapped button.
        /// </summary>
        public int ButtonIdx { get; set; }
        /// <summary>
        /// These flags record which handlers are attached, so rebinding a recycled holder can
        /// remove a handler before adding another and never doubles one.
        /// </summary>
        public bool AddEventSubscribed { get; set; }
        public bool DeleteEventSubscribed { get; set; }
        public bool SwitchEventSubscribed { get; set; }

        /// <summary>
        /// Hiding uses Gone, so a hidden switch takes no layout space; the getter is true only for
        /// Visible.
        /// </summary>
        public bool IsSwitchVisible
        {
            get { return ServiceSwitch.Visibility == ViewStates.Visible; }
            set { ServiceSwitch.Visibility = value ? ViewStates.Visible : ViewStates.Gone; }
        }

        public bool IsAction
        {
            get { return ActionButton.Visibility == ViewStates.Visible; }
            set { ActionButton.Visibility = value ? ViewStates.Visible : ViewStates.Gone; }
        }
        /// <summary>
        /// Child views are looked up once here, and the standard background colour is applied to
        /// the card, outer layout and switch.
        /// </summary>
        public SettingsItemViewHolder(View settingsItemView) : base(settingsItemView)
        {
            var card = settingsItemView.FindViewById<CardView>(Resource.Id.settings_card_item_view);
            card.SetBackgroundColor(ViewUtilitiesInteractor.GetStandardBackColour());
            var outerLayout = settingsItemView.FindViewById<RelativeLayout>(Resource.Id.settings_outer_layout);
            outerLayout.SetBackgroundColor(ViewUtilitiesInteractor.GetStandardBackColour());

            SettingsItemDescription = settingsItemView.FindViewById<TextView>(Resource.Id.settings_item_description);
            ViewUtilitiesInteractor.NormaliseTextColouring(SettingsItemDescription);
            ActionButton = settingsItemView.FindViewById<ImageButton>(Resource.Id.settings_item_action_button);
            ServiceSwitch = settingsItemView.FindViewById<Switch>(Resource.Id.settings_item_action_switch);
            ServiceSwitch.SetBackgroundColor(ViewUtilitiesInteractor.GetStandardBackColour());
            CredentialIcon = settingsItemView.FindViewById<ImageView>(Resource.Id.settings_item_action_credential);
        }
    }

    /// <summary>
    /// Provides the settings-specific view holders, handles data binding
    /// </summary>
    public class SettingsItemViewAdaptor : RecyclerView.Adapter
    {
        /// <summary>
        /// Headers and data rows share one layout; the view type only chooses how binding
        /// configures it.
        /// </summary>
        const int SectionHeaderViewtype = 1;
        const int RowItemViewtype = 2;
        /// <summary>
        /// Used both as a section index (the switch section) and as a row index within a section
        /// (the transfer row).
        /// </summary>
        private const int ServiceSwitchIdx = 1;
        private const int TransferCredentialIdx = 3;
        /// <summary>
        /// The credential and device placeholders are filled in by StartTransfer.
        /// </summary>
        private const string TransferCredentialBaseUrl = "https://keytransfer.example/v2?credential={credential}&device={device}";

        private readonly SettingsPresenter _settings;
        private readonly ServiceItemsPresenter _services;
        private ViewGroup _parent;
        private Context _context;

        private readonly int _sectionCount;
        /// <summary>
        /// Section index mapped to the adapter position of that section's header row.
        /// </summary>
        private readonly Dictionary<int, int> _sectionHeadIdx = new Dictionary<int, int>();
        public SettingsItemViewAdaptor(Context context, SettingsPresenter settings, ServiceItemsPresenter services)
        {
            _context = context;
            _settings = settings;
            _services = services;

            // Read once, so the number of sections is fixed for the adapter's lifetime.
            _sectionCount = _settings.SettingsSectionCount();
        }

        /// <summary>
        /// Each section adds its header plus its rows. For example, sections with 2, 3 and 1 rows
        /// put headers at 0, 3 and 7 and give a count of 9.
        /// </summary>
        public override int ItemCount
        {
            get
            {
                // Cleared first because the count is read repeatedly, and Dictionary.Add throws on
                // a key it already holds.
                if (_sectionHeadIdx.Any())
                {
                    _sectionHeadIdx.Clear();
                }
                var rowCount = 0;
                var secHdrCount = 0;
                for (var n = 0; n < _sectionCount; n++)
                {
                    _sectionHeadIdx.Add(secHdrCount, rowCount);
                    secHdrCount++;
                    rowCount++;
                    var items = _settings.GetRowCountForSection(n);
                    rowCount += items;
                }
                return rowCount;
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {

            var itemHolder = holder as SettingsItemViewHolder;
            if (itemHolder == null) return;
            // Using the example headers at 0, 3 and 7, position 5 gives section 1 and the
            // within-section row index 2.
            var sectionIdx = GetSectionIdxForPosition(position);
            var viewType = GetItemViewType(position);

            string itemTextKey;

            switch (viewType)
            {
                case SectionHeaderViewtype:
                    itemHolder.IsSwitchVisible = false;
                    itemTextKey = PrepareSectionHeader(itemHolder, sectionIdx);
                    break;
                case RowItemViewtype:
                    var rowIdxWithinSection = GetRowIdxWithinSection(sectionIdx, position);
                    // The header counts as index 0 within its section, so TransferCredentialIdx is
                    // the third data row. Both flags are set here, before PrepareRowDataItem reads
                    // them.
                    itemHolder.IsAction = rowIdxWithinSection == TransferCredentialIdx;
                    itemHolder.IsSwitchVisible = sectionIdx == ServiceSwitchIdx &&
                                                 rowIdxWithinSection != TransferCredentialIdx;
                    itemTextKey = PrepareRowDataItem(position, itemHolder, sectionIdx);
                    break;
                default:
                    itemTextKey = "";
                    break;
            }

            var itemText = GetLanguageTextForKey(itemTextKey);

            //Make the About\Software licence row clickable
            itemHolder.SettingsItemDescription.Click -= LicenceRow_Click;
            // Every row of section 2, its header included, becomes clickable. The removal just
            // above keeps a recycled holder to at most one subscription.
            if (sectionIdx == 2)
            {
                itemHolder.SettingsItemDescription.Clickable = true;
                itemHolder.SettingsItemDescription.Click += LicenceRow_Click;
            }

            if (itemText.Contains("https://")) //show the policy text with clickable web links
            {
                var linkText = new SpannableString(_parent.Context.GetText(Resource.String.policy_section_content));
                Linkify.AddLinks(linkText, MatchOptions.WebUrls);
                itemHolder.SettingsItemDescription.SetText(linkText, TextView.BufferType.Spannable);
                itemHolder.SettingsItemDescription.MovementMethod = LinkMovementMethod.Instance;
            }
            else
            {
                itemHolder.SettingsItemDescription.Text = itemText;
            }

            //Handlers
            itemHolder.ActionButton.Tag = itemHolder;
            itemHolder.ButtonIdx = position;
        }

        public override int GetItemViewType(int position)
        {
            // A position is a header only if it equals a stored header position, so this depends
            // on ItemCount having filled the map.
            if (_sectionHeadIdx.ContainsValue(position))
            {
                return SectionHeaderViewtype;
            }

            return RowItemViewtype;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // Only the first parent is kept. It supplies the context for the handlers and is cast
            // to the RecyclerView when a credential is deleted.
            if (_parent == null)
            {
                _parent = parent;
            }

            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.SettingsCardView, parent, false);

            return new SettingsItemViewHolder(view) {ViewType = viewType};
        }

        // --- Section header ---
        #region SectionHeader

        /// <summary>
        /// Handler for the add button, which allows the user to add a new credential
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddButton_Click(object sender, EventArgs e)
        {
            var factory = new DependencyFactory();
            var router = factory.CreateViewRouter();
            var dest = router.DeriveDestination(ViewScene.SettingsSceneAddButton);
            // The welcome activity is started only when the router resolves the add-button scene
            // to WelcomeScene; otherwise the tap does nothing.
            if (dest != ViewScene.WelcomeScene)
            {
                return;
            }

            var intent = new Intent(_parent.Context, typeof(WelcomeActivityView));
            _parent.Context.StartActivity(intent);
        }

        #endregion

        #region Data Item handlers
        /// <summary>
        /// Handler for the delete button 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeleteItemButton_Click(object sender, EventArgs e)
        {
            // Deletion waits for confirmation. The positive button passes the original sender on
            // so the holder can be found through the button's tag; cancel does nothing.
            var currentActivity = _parent.Context as SettingsActivityView;
            var dlgBuilder = new Android.App.AlertDialog.Builder(currentActivity);
            dlgBuilder.SetTitle(currentActivity.Resources.GetString(Resource.String.settings_delete_title));
            dlgBuilder.SetMessage(currentActivity.Resources.GetString(Resource.String.settings_delete_body));
            dlgBuilder.SetPositiveButton(currentActivity.Resources.GetString(Resource.String.settings_delete_btn_id),
                (dialog, ev) => { DeleteCredential(sender); });
            dlgBuilder.SetNegativeButton(currentActivity.Resources.GetString(Resource.String.settings_delete_cancel_id),
                (dialog, ev) => { });

            dlgBuilder.SetCancelable(true);
            var dlg = dlgBuilder.Create();
            dlg.Show();
        }

        /// <summary>
        /// Start the transfer of the current smart credential (if it exists) to another device.  The actual transfer is handled
        /// by the system.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TransferItemButton_Click(object sender, EventArgs e)
        {
            StartTransfer();
        }

        private void StartTransfer()
        {
            // The stored credential and device id are put into the template as stored, so an empty
            // preference leaves that query value empty.
            var prefsInteractor = new PreferencesInteractor();
            var smartCredentials = prefsInteractor.RetrievePreference(SettingsKeys.Zalleren10Credential.ToString());
            var deviceId = prefsInteractor.RetrievePreference(SettingsKeys.LocalDeviceId.ToString());

            var url = TransferCredentialBaseUrl.Replace("{credential}", smartCredentials);
            url = url.Replace("{device}", deviceId);

            //Start the URL-handler intent
            var intent = new Intent(Intent.ActionView);
            var fullUrl = Android.Net.Uri.Parse(url);
            intent.SetData(fullUrl);
            // NewTask lets the viewer start from the parent's context even when that context is
            // not an Activity.
            intent.AddFlags(ActivityFlags.NewTask);
            intent.AddFlags(ActivityFlags.ClearTop);
            _parent.Context.StartActivity(intent);
        }

        private void LicenceRow_Click(object sender, EventArgs e)
        {
            // Opens a fixed web page through the constructor context, while the other handlers use
            // the parent's context.
            var uri = Android.Net.Uri.Parse("https://info.example/4970");
            var intent = new Intent(Intent.ActionView, uri);
            _context.StartActivity(intent);
        }

        private void ServiceSwitch_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            var sw = sender as Switch;
            if (sw == null) return;
            if (sw.Tag == null) return;
            // The tag holds the row key set by ConfigureSwitchForRow. Only the appearance and BLE
            // background keys act; any other key is ignored.
            var swKey = (string) sw.Tag;
            
            switch (swKey)
            {
                case SettingsInteractor.AppearanceContentKey:
                    ConfigureThemeColours(e.IsChecked);
                    break;
                case SettingsInteractor.BleBackgroundContentKey:
                    ConfigureBackgroundService(e.IsChecked);
                    break;
            }
            
        }
        #endregion

        #region Support methods

        private string PrepareSectionHeader(SettingsItemViewHolder itemHolder, int sectionIdx)
        {
            // A header detaches the transfer and delete handlers and attaches the add handler
            // once.
            var itemCount = _settings.GetRowCountForSection(sectionIdx);

            itemHolder.ActionButton.Click -= TransferItemButton_Click;
            if (itemHolder.DeleteEventSubscribed)
            {
                itemHolder.ActionButton.Click -= DeleteItemButton_Click;
                itemHolder.DeleteEventSubscribed = false;
            }

            if (!itemHolder.AddEventSubscribed)
            {
                itemHolder.ActionButton.Click += AddButton_Click;
                itemHolder.AddEventSubscribed = true;
            }

            itemHolder.ActionButton.SetImageResource(ViewUtilitiesInteractor.UsesLightTheme() ? Resource.Drawable.baseline_add_black_48 : Resource.Drawable.baseline_add_white_48);
            // The add button shows only for an empty section, such as an item count of 0.
            // Invisible keeps its layout space.
            itemHolder.ActionButton.Visibility = itemCount == 0 ? ViewStates.Visible : ViewStates.Invisible;
            itemHolder.CredentialIcon.Visibility = ViewStates.Gone;
            itemHolder.SettingsItemDescription.TextSize = 18f;
            itemHolder.SettingsItemDescription.SetTypeface(itemHolder.SettingsItemDescription.Typeface, TypefaceStyle.Bold);
            itemHolder.ItemView.SetBackgroundColor(ViewUtilitiesInteractor.GetShadingColour());
            // Returns the heading's resource key, which OnBindViewHolder turns into text.
            return _settings.GetSectionHeadingKey(sectionIdx);
        }

        private string PrepareRowDataItem(int position,SettingsItemViewHolder itemHolder, int sectionIdx)
        {
            // The switch handler is removed before ConfigureSwitchForRow sets Checked, so that
            // assignment does not run ServiceSwitch_CheckedChange. The handler is attached again
            // afterwards.
            if (itemHolder.SwitchEventSubscribed)
            {
                itemHolder.ServiceSwitch.CheckedChange -= ServiceSwitch_CheckedChange;
                itemHolder.SwitchEventSubscribed = false;
            }

            if (itemHolder.IsSwitchVisible)
            {
                ConfigureSwitchForRow(sectionIdx, position, itemHolder.ServiceSwitch);
                if (!itemHolder.SwitchEventSubscribed)
                {
                    itemHolder.ServiceSwitch.CheckedChange += ServiceSwitch_CheckedChange;
                    itemHolder.SwitchEventSubscribed = true;
                }
            }
            else if (sectionIdx != SettingsInteractor.AppSectionIdx)
            {
                itemHolder.ActionButton.Click -= TransferItemButton_Click;
                if (itemHolder.AddEventSubscribed)
                {
                    itemHolder.ActionButton.Click -= AddButton_Click;
                    itemHolder.AddEventSubscribed = false;
                }

                if (!itemHolder.DeleteEventSubscribed)
                {
                    itemHolder.ActionButton.Click += DeleteItemButton_Click;
                    itemHolder.DeleteEventSubscribed = true;
                }
            }
            else //Smart Credential transfer section
            {
                // Both flags are cleared because neither add nor delete stays attached. Removing
                // transfer before adding it keeps exactly one transfer subscription.
                itemHolder.ActionButton.Click -= AddButton_Click;
                itemHolder.ActionButton.Click -= DeleteItemButton_Click;
                itemHolder.AddEventSubscribed = itemHolder.DeleteEventSubscribed = false;
                itemHolder.ActionButton.Click -= TransferItemButton_Click;
                itemHolder.ActionButton.Click += TransferItemButton_Click;
            }

            // Final visibility for each section. In the credentials section the delete button and
            // credential icon show only when the switch is hidden. Section 2 hides both.
            switch (sectionIdx)
            {
                case SettingsInteractor.CredentialsSectionIdx: //Credentials
                    itemHolder.ActionButton.SetImageResource(ViewUtilitiesInteractor.UsesLightTheme() ? Resource.Drawable.baseline_delete_outline_black_48 : Resource.Drawable.baseline_delete_outline_white_48);
                    itemHolder.ActionButton.Visibility = itemHolder.IsSwitchVisible ? ViewStates.Gone : ViewStates.Visible;
                    itemHolder.CredentialIcon.Visibility = itemHolder.IsSwitchVisible ? ViewStates.Gone : ViewStates.Visible;
                    break;
                case SettingsInteractor.AppSectionIdx: //Bluetooth
                    itemHolder.CredentialIcon.Visibility = ViewStates.Gone;
                    itemHolder.ActionButton.SetImageResource(Resource.Drawable.baseline_mobile_friendly_48);
                    // In the app section the button shows only on the transfer row, as decided by
                    // IsAction in OnBindViewHolder.
                    itemHolder.ActionButton.Visibility = itemHolder.IsAction ? ViewStates.Visible : ViewStates.Gone;
                    itemHolder.CredentialIcon.Visibility = ViewStates.Gone;
                    break;
                case 2:
                    itemHolder.CredentialIcon.Visibility = ViewStates.Gone;
                    itemHolder.ActionButton.Visibility = ViewStates.Gone;
                    break;
            }

            itemHolder.SettingsItemDescription.TextSize = 16f;
            var rowIdxWithinSection = GetRowIdxWithinSection(sectionIdx, position);
            // The row key uses the within-section index, where the header is 0.
            return _settings.GetRowKeyForSection(sectionIdx, rowIdxWithinSection);
        }
        /// <summary>
        /// An empty key gives empty text. Any other key is resolved by name to a string resource id
        /// at runtime.
        /// </summary>
        private string GetLanguageTextForKey(string resourceName)
        {
            if (resourceName.Length == 0)
            {
                return "";
            }

            var ctx = _parent.Context;
            var textId = ctx.Resources.GetIdentifier(resourceName, "string", ctx.PackageName);
            return ctx.GetText(textId);
        }

        /// <summary>
        /// Find the index of the relevant element in the section head collection and then return it's key
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        private int GetSectionIdxForPosition(int position)
        {
            // Picks the largest section whose header position is not after the position. With
            // headers {0:0, 1:3, 2:7}, position 5 leaves sections 0 and 1 and returns 1. Max
            // throws on an empty sequence, so the map must be filled first.
            return _sectionHeadIdx.Where(kv => position >= kv.Value).Select(kv => kv.Key).Max();
        }

        /// <summary>
        /// Returns the index within a section for a given row
        /// </summary>
        /// <param name="sectionIdx"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        private int GetRowIdxWithinSection(int sectionIdx, int position)
        {
            // Position 5 in section 1, whose header is at 3, gives 2; the header itself gives 0.
            return position - _sectionHeadIdx[sectionIdx];
        }

        /// <summary>
        /// Only rows 1 and 2 of the switch section get a checked state from the stored preference.
        /// An empty stored value counts as false, and only the exact string "True" checks the
        /// switch. The tag is set for every row so the change handler can tell switches apart.
        /// </summary>
        private void ConfigureSwitchForRow(int sectionIdx, int position, Switch targetSwitch)
        {
            var rowIdx = GetRowIdxWithinSection(sectionIdx, position);
            #region Background service switch

            if (sectionIdx == ServiceSwitchIdx)
            {
                switch (rowIdx)
                {
                    case 1: //'Run in background switch
                        var rowCt = _settings.GetRowCountForSection(sectionIdx);
                        // When the section reports three rows, row 1 is forced off and disabled.
                        if (rowCt == 3)
                        {
                            targetSwitch.Checked = false;
                            targetSwitch.Enabled = false;
                        }
                        else
                        {
                            var prefInteractor = new PreferencesInteractor();
                            var prefVal = prefInteractor.RetrievePreference(SettingsKeys.LightColourTheme.ToString());
                            if (prefVal.Length == 0)
                            {
                                prefVal = false.ToString();
                            }

                            targetSwitch.Checked = prefVal.Equals(true.ToString());
                            targetSwitch.Enabled = true;
                        }

                        break;
                    case 2: //'Cache credentials' switch
                        var prefInteractor2 = new PreferencesInteractor();
                        var prefVal2 = prefInteractor2.RetrievePreference(SettingsKeys.LightColourTheme.ToString());
                        if (prefVal2.Length == 0)
                        {
                            prefVal2 = false.ToString();
                        }

                        targetSwitch.Checked = prefVal2.Equals(true.ToString());
                        targetSwitch.Enabled = true;
                        break;
                }
            }
            #endregion

            targetSwitch.Tag = _settings.GetRowKeyForSection(sectionIdx, rowIdx);
        }

        private void ConfigureBackgroundService(bool switchOn)
        {
            bool result;
            // Switching on starts the background service with the stored credential, and only when
            // one is stored; switching off stops the service.
            if(switchOn)
            {
                var preferences = new PreferencesInteractor();
                var stringCredential = preferences.RetrievePreference(SettingsKeys.Zalleren10Credential.ToString());
                if (stringCredential.Length > 0)
                {
                    var kvp = new Dictionary<string, string>
                        {{SettingsKeys.Zalleren10Credential.ToString(), stringCredential}};
                    result = _services.StartBleBackgroundService(kvp);
                }
                else
                {
                    result = false;
                }
            }
            else
            {
                result = _services.StopBleBackgroundService();
            }
            
        }

        private void ConfigureThemeColours(bool switchOn)
        {
            var prefsHandler = new PreferencesInteractor();
            // The choice is stored first, then the activity is recreated so the new theme applies.
            // If the parent's context is not an Activity, the choice is only stored.
            prefsHandler.AddPreference(SettingsKeys.LightColourTheme.ToString(), switchOn.ToString());
            if (!(_parent.Context is Android.App.Activity settingsActivity)) return;

            settingsActivity.Recreate();
        }

        private void DeleteCredential(object sender)
        {
            var senderView = sender as ImageButton;
            if (senderView == null) return;
            var itemHolder = senderView.Tag as SettingsItemViewHolder;
            if (itemHolder == null) return;
            // Only rows in the credentials section lead to a deletion; taps in other sections do
            // nothing.
            var sectionIdx = GetSectionIdxForPosition(itemHolder.ButtonIdx);

            var factory = new DependencyFactory();
            if (sectionIdx == SettingsInteractor.CredentialsSectionIdx) //Credentials
            {
                //Find the credential to delete
                var rowIdx = GetRowIdxWithinSection(sectionIdx, itemHolder.ButtonIdx);
                // A new presenter is created for the parent's context instead of using the one
                // passed to the constructor.
                var servicePresenter = factory.CreateServiceItemsPresenter(_parent.Context);
                // The first data row has within-section index 1, so position 2 under a header at 0
                // gives row 2 and presenter row 1.
                var item = servicePresenter.GetItemAtRow(rowIdx-1); //adjust for the 'None' item
                if(item != null) servicePresenter.RemoveServiceItem(item);

                //Refresh the Credentials section
                if (!(_parent is RecyclerView recycler)) return;

                var adaptor = recycler.GetAdapter();
                // The whole adapter is notified because the rows under every later header shift
                // after a deletion.
                adaptor.NotifyDataSetChanged();
            }
        }

        #endregion
    }
}
