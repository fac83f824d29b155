/*
 * Exposes the app's named colors as static properties, each looked up by key in the current
 * Application's resource dictionary, throwing when an entry is missing or not a Color.
 */
using System;
using Xamarin.Forms;

namespace Talsalia.Helpers {

    public static class TalsaliaColorHelper {
        private const string TalsaliaPurpleColorKey = "TalsaliaPurpleColor";
        private const string TalsaliaGreenColorKey = "TalsaliaGreenColor";
        private const string TalsaliaRedColorKey = "TalsaliaRedColor";
        private const string TalsaliaOrangeColorKey = "TalsaliaOrangeColor";
        private const string TalsaliaGreyColorKey = "TalsaliaGreyColor";
        private const string TalsaliaWhiteColorKey = "TalsaliaWhiteColor";
        private const string TalsaliaDarkPurpleColorKey = "TalsaliaDarkPurpleColor";
        private const string TalsaliaLightPurpleColorKey = "TalsaliaLightPurpleColor";
        private const string TalsaliaLightGreyColorKey = "TalsaliaLightGreyColor";
        private const string TalsaliaPinGreyColorKey = "TalsaliaPinGreyColor";
        private const string TalsaliaTransparentGreyColor = "TalsaliaTransparentGreyColor";

        private static Color GetColorFromResource(string colorResourceName) {
            // Application.Current must already be set when a property is read, so these colors
            // can't be used before the app object exists.
            if (!Application.Current.Resources.TryGetValue(colorResourceName, out object colorObject)) {
                throw new System.Collections.Generic.KeyNotFoundException("colorResourceName - " + colorResourceName);
            }

            // The is check also rejects null entries, so a key present with a null value throws
            // InvalidCastException instead of giving a default color.
            if (!(colorObject is Color)) {
                throw new InvalidCastException("Given resource with name " + colorResourceName + " is not a Color.");
            }

            return (Color)colorObject;
        }

        /// <summary>
        /// Properties are expression-bodied, so each read repeats the lookup; keep the result in a
        /// local when it is needed several times.
        /// </summary>
        public static Color TalsaliaPurple => GetColorFromResource(TalsaliaPurpleColorKey);
        public static Color TalsaliaGreen => GetColorFromResource(TalsaliaGreenColorKey);
        public static Color TalsaliaRed => GetColorFromResource(TalsaliaRedColorKey);
        public static Color TalsaliaOrange => GetColorFromResource(TalsaliaOrangeColorKey);
        public static Color TalsaliaGrey => GetColorFromResource(TalsaliaGreyColorKey);
        public static Color TalsaliaWhite => GetColorFromResource(TalsaliaWhiteColorKey);

        public static Color TalsaliaDarkPurple => GetColorFromResource(TalsaliaDarkPurpleColorKey);
        public static Color TalsaliaLightPurple => GetColorFromResource(TalsaliaLightPurpleColorKey);
        public static Color TalsaliaLightGrey => GetColorFromResource(TalsaliaLightGreyColorKey);
        public static Color TalsaliaPinGrey => GetColorFromResource(TalsaliaPinGreyColorKey);
        public static Color TalsaliaTransparentGrey => GetColorFromResource(TalsaliaTransparentGreyColor);
    }
}
