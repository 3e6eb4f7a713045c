/*
 * Binds the presenter's service items into RecyclerView cards and passes card activity to
 * subscribers through three public event handlers. Binding a credential row raises
 * DidFindBleService when a subscriber exists. A button tap may act on the row's state, or reset
 * it, before raising DidTapButton. Local authentication happens in two steps:
 * StartLocalAuthentication records the pending row, and the presenter's LocalAuthenticationResult
 * callback later turns that row into DidReceiveLocalAuthenticationResult and clears it. The
 * remaining public methods pass lock-screen, settings and background BLE service requests straight
 * to the presenter.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using NLog;
using DorneLio.Core.Contracts;
using DorneLio.Core.EvtArgs;
using DorneLio.Core.Presenter;
using DorneLio.Droid.Interactor;
using DorneLio.Core.Entity;
using DorneLio.Droid.Adapters;

namespace DorneLio.Droid
{
    public class ServiceItemViewAdapter : RecyclerView.Adapter
    {
        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        private readonly ServiceItemsPresenter _presenter;
        /// <summary>
        /// Row waiting for a local authentication result, with -1 meaning none is pending.
        /// StartLocalAuthentication sets it, and the result callback in the constructor resets it
        /// after each result.
        /// </summary>
        private int _authenticationPendingIdx = -1;

        /// <summary>
        /// Captured from the parent in OnCreateViewHolder, so the drawable lookups during binding
        /// need at least one holder created under an Activity context.
        /// </summary>
        private Activity _context;

        public EventHandler<Zalleren10ServiceEventArgs> DidFindBleService;
        public EventHandler<Zalleren10ServiceEventArgs> DidTapButton;
        public EventHandler<Zalleren10ServiceEventArgs> DidReceiveLocalAuthenticationResult;

        public ServiceItemViewAdapter(ServiceItemsPresenter presenter)
        {
            _presenter = presenter;
            // Subscribed once per adapter instance. The handler reads the pending row, so a result
            // that arrives with no row pending looks up row -1.
            _presenter.LocalAuthenticationResult += (sender, e) =>
            {
                var newState = e.CompletedOk
                    ? Zalleren10ServiceState.AuthenticationSucceeded
                    : Zalleren10ServiceState.AuthenticationFailed;
                // If the lookup gives null or a non-Zalleren10 item, an Unassigned placeholder
                // stands in. The event then carries index -1, an empty credential and Unassigned
                // instead of the pass or fail state.
                var updatedItem = _presenter.GetItemAtRow(_authenticationPendingIdx) 
                                                   as Zalleren10ServiceItem ?? 
                                           new Zalleren10ServiceItem(
                                               Zalleren10ServiceState.Unassigned, "","","",Guid.Empty);
                var args = updatedItem.ServiceState == Zalleren10ServiceState.Unassigned
                    ? new Zalleren10ServiceEventArgs(-1, Guid.Empty, Zalleren10ServiceState.Unassigned)
                    : new Zalleren10ServiceEventArgs(_authenticationPendingIdx, updatedItem.SmartCredential, newState);
                DidReceiveLocalAuthenticationResult?.Invoke(this, args);
                // Cleared after every result, so a later callback is not credited to the same row.
                _authenticationPendingIdx = -1;
            };
            
        }

        /// <summary>
        /// Read from the presenter on every query, so the list only shows data changes after the
        /// adapter is notified.
        /// </summary>
        public override int ItemCount => _presenter.GetServiceItemCount();

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            _context = parent.Context as Activity; 

            var view = LayoutInflater.From(_context).Inflate(Resource.Layout.ServiceItemsCardView, parent, false);
            var vh = new ServiceItemViewHolder(_context,view);
            // The tap handler is attached once, at creation, and recycled holders keep that single
            // subscription.
            vh.ButtonWasTapped += ViewHolder_ButtonWasTapped;
            return vh;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var item = _presenter.GetItemAtRow(position);

            var vh = holder as ServiceItemViewHolder;
            if (vh == null) return;

            ApplyAttributedText(vh.ServiceItemText,item);
            // A non-empty button title shows the button and hides the text; otherwise the reverse.
            // Invisible keeps both views in the layout.
            if (item.ButtonTitle.Length > 0)
            {
                vh.ServiceItemButton.Visibility = ViewStates.Visible;
                vh.ServiceItemButton.Text = item.ButtonTitle;
                vh.ServiceItemText.Visibility = ViewStates.Invisible;
            }
            else
            {
                vh.ServiceItemButton.Visibility = ViewStates.Invisible;
                vh.ServiceItemText.Visibility = ViewStates.Visible;
            }


            if (item.ServiceItemType == ServiceType.Zalleren10Credential)
            {
                // Icon, colours and the discovery event are applied only while a DidFindBleService
                // subscriber exists. Without one, the image and colours of a recycled holder are
                // left as they were.
                if (DidFindBleService != null)
                {
                    var p10 = (Zalleren10ServiceItem) item;
                    var presentationData = _presenter.GetPresentationForP10ServiceState(p10.ServiceState);
                    // The icon name from the presentation data is resolved by name to a drawable
                    // id at runtime; an unknown name resolves to 0.
                    var imgResourceId = _context.Resources.GetIdentifier(presentationData[ServiceItemsPresenter.AndroidIconIdx], "drawable",
                        _context.PackageName);
                    vh.ServiceItemImage.SetImageResource(imgResourceId);
                    var descr = presentationData[ServiceItemsPresenter.InkColourLightScheme];
                    var clr = ViewUtilitiesInteractor.GetColourFromDescription(descr);
                    vh.ServiceItemImage.SetBackgroundColor(clr);
                    vh.OuterLayout.SetBackgroundColor(clr);

                    var eventArgs =
                        new Zalleren10ServiceEventArgs(position, p10.SmartCredential, p10.ServiceState);
                    // Raised on every bind, so a credential row that scrolls back into view raises
                    // it again.
                    DidFindBleService.Invoke(this, eventArgs);
                }
            }
            
        }

        private void ViewHolder_ButtonWasTapped(object sender, EventArgs e)
        {
            var itemHolder = sender as ServiceItemViewHolder;
            if (itemHolder == null) return;

            // AdapterPosition is -1 while the holder has no current position, and that value is
            // passed on to the presenter lookup unchanged.
            var rowIdx = itemHolder.AdapterPosition;
            var item = _presenter.GetItemAtRow(rowIdx);

            if (item == null) return;
            if (item.ServiceItemType != ServiceType.Zalleren10Credential) return;
            var p10Item = item as Zalleren10ServiceItem;
            if (p10Item == null) return;
            var curState = p10Item.ServiceState;

            // BluetoothOff asks the presenter to turn Bluetooth on. AccessTimedOut and
            // AccessDenied are reset to Ready, both on the item and through the presenter. Any
            // other state passes through unchanged.
            switch (curState)
            {
                case Zalleren10ServiceState.BluetoothOff:
                    _presenter.EnableBluetooth();
                    break;
                case Zalleren10ServiceState.AccessTimedOut:
                case Zalleren10ServiceState.AccessDenied:

                    p10Item.ServiceState = Zalleren10ServiceState.Ready;
                    UpdateZalleren10ServiceState(rowIdx, p10Item.ServiceState);
                    break;
            }

            // Raised for every credential tap, with the state as it stands after the switch and
            // the item's own CellIdx rather than the adapter position.
            DidTapButton?.Invoke(
                this,
                new Zalleren10ServiceEventArgs(p10Item.CellIdx, p10Item.SmartCredential, p10Item.ServiceState));
        }

        /// <summary>
        /// Negative rows are ignored. A failed presenter update is only logged, and nothing here
        /// tells the RecyclerView to redraw.
        /// </summary>
        public void UpdateZalleren10ServiceState(int rowIdx, Zalleren10ServiceState newState)
        {
            if (rowIdx < 0) return;
            var item = _presenter.GetItemAtRow(rowIdx);
            if (item.ServiceItemType != ServiceType.Zalleren10Credential) return;

            var wasUpdated = _presenter.UpdateP10ServiceState(item, newState);
            if (wasUpdated == false)
            {
                _logger.Error("Failed to update Zalleren10 service item state");
            }
        }

        public bool CheckLockScreen()
        {
            return _presenter.HasScreenLock();
        }

        public void RequestSettings()
        {
            _presenter.RequestScreenLock();
        }

        public bool IsBleServiceInBackground()
        {
            return _presenter.IsBleBackgroundServiceRunning();
        }

        public void SignalVerificationResultToBackgroundService(bool accessPermitted)
        {
            // The result is sent as the bool's string form, "True" or "False", under the
            // verification-result key passed to the presenter's service start.
            var intentKVPs = new Dictionary<string, string>
            {
                {BleServiceInteractor.SignalServiceVerificationResultAction, accessPermitted.ToString()}
            };
            var wasStarted = _presenter.StartBleBackgroundService(intentKVPs);
            if (wasStarted == false)
            {
                _logger.Error("Could not signal verification result.");
            }
        }

        public void StartLocalAuthentication(int rowIdx)
        {
            if (rowIdx < 0) return;

            // Recorded before the prompt is requested, so the presenter's later result callback
            // can find the row.
            _authenticationPendingIdx = rowIdx;

            var wasStarted = _presenter.RequestSecureAccess();
            if (wasStarted == false)
            {
                // The prompt (lock screen) failed to appear, so report the authentication as failed.
                var updatedItem = _presenter.GetItemAtRow(rowIdx) as Zalleren10ServiceItem ?? new Zalleren10ServiceItem(Zalleren10ServiceState.Unassigned,"","","",Guid.Empty);
                // On this failure path AuthenticationFailed is reported at once, and the pending
                // row stays set.
                var args = new Zalleren10ServiceEventArgs(rowIdx, updatedItem.SmartCredential, Zalleren10ServiceState.AuthenticationFailed);
                DidReceiveLocalAuthenticationResult?.Invoke(this, args);
            }
        }

        /// <summary>
        /// The header gets bold at 20 dip, and the body follows on a new line in default style. For
        /// example, header "Door" and body "Ready" give "Door\nReady" with both spans covering
        /// characters 0 to 4.
        /// </summary>
        private void ApplyAttributedText(TextView textView, IServiceItem item)
        {
            var headerText = item.MessageHeader;
            var bodyText = "\n"+item.MessageBody;
            var sp = new SpannableString(headerText+bodyText);
            sp.SetSpan(new StyleSpan(TypefaceStyle.Bold), 0, headerText.Length, 0);
            sp.SetSpan(new AbsoluteSizeSpan(20, true), 0, headerText.Length, 0);

            textView.SetText(sp, TextView.BufferType.Spannable);
        }
    }
}
