/*
 * Applies the app's light or dark colour scheme to activities, windows, text, menus and status
 * images. Every helper asks UsesLightTheme, which builds a new PreferencesInteractor and reads the
 * stored theme setting on each call. Nothing is cached, so a changed setting takes effect on the
 * next call. Colours are kept as hex strings and converted through GetColourFromDescription.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Text;
using Android.Text.Style;
using Android.Widget;
using Java.Lang;
using DorneLio.Core.Contracts;
using DorneLio.Core.Entity;
using String = Java.Lang.String;

namespace DorneLio.Droid.Interactor
{
	public static class ViewUtilitiesInteractor
	{
        
        public const string DarkThemeColour = "#585756";
        public const string LightThemeColour = "#ffffff";
        public const string LightActionBarColour = "#E1E1E1";
        public const string DarkActionBarColour = "#585756";
        const string AppTitle = "Zalleren Key";
        public const string LowKeyColour = "#7a7a7a";

		/// <summary>
		/// Eight-digit codes carry an alpha byte first, so these shading colours are partly
		/// transparent.
		/// </summary>
		public const string LightShadingColour = "#80EDEDED";
		public const string DarkShadingColour = "#80707070";
		
		/// <summary>
		/// Colours the action bar background and title for the current theme; every ActionBar use
		/// is guarded because the activity may not have one.
		/// </summary>
		public static void SetActionBarColour(Activity context, string title)
		{
		    Color bgColour = Color.ParseColor(UsesLightTheme() ? LightActionBarColour : DarkActionBarColour);
		    context.ActionBar?.SetBackgroundDrawable(new ColorDrawable(bgColour));
		    context.ActionBar?.SetDisplayShowHomeEnabled(false);	
            SpannableString actionBarTitle = new SpannableString(title);
            // The span covers the whole title, from 0 to its length, so every character takes the
            // theme's text colour.
            actionBarTitle.SetSpan(new ForegroundColorSpan(GetCurrentTextColour()), 0, title.Length,
                SpanTypes.ExclusiveExclusive);
		    if (context.ActionBar != null) context.ActionBar.TitleFormatted = actionBarTitle;
		}

		/// <summary>
		/// Accepts Android "#" codes or "0x" codes; for example, "0x80EDEDED" becomes "#80EDEDED"
		/// before parsing.
		/// </summary>
		public static Color GetColourFromDescription(string colourDesc)
		{
			string updatedColourCode = colourDesc.Replace("0x", "#");
			return Color.ParseColor(updatedColourCode);
		}
		
		public static void ApplyBackgroundToView(Activity context, View targetView)
		{
            targetView.Background = SelectCurrentBackgroundPattern(context);
		}

        public static void NormaliseTextColouring(TextView targetText)
        {
            targetText.SetTextColor(GetCurrentTextColour());
        }

        public static void NormaliseTextColouringWithBackground(TextView targetText, Activity ctx)
        {
            targetText.SetTextColor(GetCurrentTextColour());
            int backgroundId = UsesLightTheme() ? Resource.Drawable.rounded_text_wrapper_light : Resource.Drawable.rounded_text_wrapper_dark;
            targetText.Background = ctx.GetDrawable(backgroundId);
        }

        /// <summary>
        /// The light theme gets the dark hamburger icon and the dark theme the light one; the menu
        /// must have at least one item, since the icon goes on item 0.
        /// </summary>
        public static void ApplyMenuColour(Activity context, IMenu menu) {
			Drawable colouredIcon = context.GetDrawable(UsesLightTheme() ? Resource.Drawable.ic_hamburger_menu_dark : Resource.Drawable.ic_hamburger_menu_light);
            menu.GetItem(0).SetIcon(colouredIcon);
		}

		/// <summary>
		/// Text uses the opposite of the background scheme, so in the light theme it takes
		/// DarkThemeColour against a LightThemeColour background.
		/// </summary>
		public static Color GetCurrentTextColour()
		{
			string colourCode = UsesLightTheme() ? DarkThemeColour : LightThemeColour;
			return GetColourFromDescription(colourCode);
		}
		
		public static Color GetStandardBackColour()
		{
			string colourCode = UsesLightTheme() ? LightThemeColour : DarkThemeColour;
			return GetColourFromDescription(colourCode);
		}

		/// <summary>
		/// True only when the stored value equals "True", as produced by bool.ToString; a missing
		/// key yields an empty string and therefore the dark theme.
		/// </summary>
		public static bool UsesLightTheme()
		{
			var prefStore = new PreferencesInteractor();
			return (prefStore.RetrievePreference(SettingsKeys.LightColourTheme.ToString()).Equals(true.ToString()));
		}

		static Drawable SelectCurrentBackgroundPattern(Activity context)
		{
		    return context.GetDrawable(UsesLightTheme() ? Resource.Drawable.zalleren_universal_pattern_lightest : Resource.Drawable.zalleren_universal_pattern_full);
		}

		public static Color GetStatusBarColour() {
			string colourCode = UsesLightTheme() ? LightActionBarColour : DarkActionBarColour;
			return GetColourFromDescription(colourCode);
		}
		
		public static void ColourStatusBar(Android.Views.Window window)
		{
            window.SetStatusBarColor(GetStatusBarColour());
            // LightStatusBar asks for dark status-bar icons over the light bar colour; the dark
            // theme leaves the visibility flags untouched.
            if (UsesLightTheme()) {
                window.DecorView.SystemUiVisibility = (StatusBarVisibility)Android.Views.SystemUiFlags.LightStatusBar;
			}
		}
		
		public static Color GetShadingColour()
		{
			string colourCode = UsesLightTheme() ? LightShadingColour : DarkShadingColour;
			return GetColourFromDescription(colourCode);
		}
		
        /// <summary>
        /// Every state has a light and a dark variant; Ready, AccessGranted and any state not
        /// listed share the skin-coloured image.
        /// </summary>
        public static int GetHandImage(Zalleren10ServiceState serviceState)
        {
			switch (serviceState) {
				case Zalleren10ServiceState.Ready:
                    return UsesLightTheme() ? Resource.Drawable.key_prob_hand_wind_skin_light : Resource.Drawable.key_prob_hand_wind_skin;
				case Zalleren10ServiceState.AuthenticationRequired:
                    return UsesLightTheme() ? Resource.Drawable.key_prob_hand_wind_green_light : Resource.Drawable.key_prob_hand_wind_green;
                case Zalleren10ServiceState.AccessGranted:
                    return UsesLightTheme() ? Resource.Drawable.key_prob_hand_wind_skin_light : Resource.Drawable.key_prob_hand_wind_skin;
                case Zalleren10ServiceState.Connecting:
                    return UsesLightTheme() ? Resource.Drawable.key_prob_hand_wind_blue_light : Resource.Drawable.key_prob_hand_wind_blue;
                case Zalleren10ServiceState.BluetoothOff:
                    return UsesLightTheme() ? Resource.Drawable.key_prob_hand_wind_greyed_light : Resource.Drawable.key_prob_hand_wind_greyed;
                case Zalleren10ServiceState.AccessDenied:
                    return UsesLightTheme() ? Resource.Drawable.key_prob_hand_wind_red_light : Resource.Drawable.key_prob_hand_wind_red;
				default:
                    return UsesLightTheme() ? Resource.Drawable.key_prob_hand_wind_skin_light : Resource.Drawable.key_prob_hand_wind_skin;
			}
		}
    }

}
