/*
 * Holds the views of one service row in a RecyclerView. The constructor applies the shared
 * background, looks up the layout, image, name and button once by id, and forces white name text.
 * Button clicks are re-raised as ButtonWasTapped with the holder as sender, so a subscriber can
 * map the tap back to this holder's current position.
 */
using Android.App;
using Android.Views;
using Android.Widget;
using DorneLio.Droid.Interactor;
using System;
using Android.Support.V7.Widget;
using Android.Graphics;

namespace DorneLio.Droid.Adapters
{
    public class ServiceItemViewHolder : RecyclerView.ViewHolder
    {
        public ServiceItemViewHolder(Activity context, View serviceItemView) : base(serviceItemView)
        {
            ViewUtilitiesInteractor.ApplyBackgroundToView(context, serviceItemView);

            OuterLayout = serviceItemView.FindViewById<LinearLayout>(Resource.Id.radiolayout);
            ServiceItemImage = serviceItemView.FindViewById<ImageView>(Resource.Id.serviceArmInd);
            ServiceItemText = serviceItemView.FindViewById<TextView>(Resource.Id.serviceName);
            ServiceItemButton = serviceItemView.FindViewById<Button>(Resource.Id.serviceItemSelected);

            ServiceItemText.SetTextColor(ViewUtilitiesInteractor.GetColourFromDescription("#ffffff"));

            // The handler is attached once per holder. Because holders are reused for different
            // rows, subscribers receive the holder rather than a fixed item.
            ServiceItemButton.Click += (sender, e) =>
            {
                // call subscribers
                ButtonWasTapped?.Invoke(this, EventArgs.Empty);
            };
        }

        public LinearLayout OuterLayout { get; private set; }
        public ImageView ServiceItemImage { get; private set; }
        public TextView ServiceItemText { get; private set; }
        public Button ServiceItemButton { get; private set; }

        /// <summary>
        /// This is a plain public delegate field, not an event, so assigning to it replaces every
        /// subscriber. The null-conditional invoke makes taps do nothing until something is
        /// attached.
        /// </summary>
        public EventHandler<EventArgs> ButtonWasTapped;
    }
}
