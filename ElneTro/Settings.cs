/*
 * Persists user profile fields, ordering URLs, location data and review-prompt counters as
 * key/value pairs in the cross-platform settings store from Plugin.Settings. Every property reads
 * and writes straight through CrossSettings.Current on each access, using the property's own name
 * as the key, so nothing is cached here and renaming a property changes which stored value it
 * sees. When a key has never been written, getters fall back to an empty string, false, 0 or a
 * fixed date. ClearEverything wipes a subset of these keys by literal name.
 */
using System;
using System.Collections.Generic;
using Plugin.Settings.Abstractions;
using Plugin.Settings;
using ElneTro.Views;

namespace ElneTro
{
    /// <summary>
    /// This is the Settings static class that can be used in your Core solution or in any
    /// of your client applications. All settings are laid out the same exact way with getters
    /// and setters. 
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// This is resolved again on every access rather than stored in a field, and each getter
        /// and setter below goes through it.
        /// </summary>
        private static ISettings AppSettings
        {
            get
            {
                return CrossSettings.Current;
            }
        }

        #region Setting Constants

        public static string Name
        {
            get
            {
                // nameof(Name) yields the key "Name", which ClearEverything removes by the same
                // literal. An unset key reads as an empty string.
                return AppSettings.GetValueOrDefault(nameof(Name), string.Empty);
            }
            set
            {
                // No save step follows in this class; the store call is the whole write.
                AppSettings.AddOrUpdateValue(nameof(Name), value);
            }
        }

        public static string Email
        {
            get
            {
                return AppSettings.GetValueOrDefault(nameof(Email), string.Empty);
            }
            set
            {
                AppSettings.AddOrUpdateValue(nameof(Email), value);
            }
        }

        public static string Phone
        {
            get
            {
                return AppSettings.GetValueOrDefault(nameof(Phone), string.Empty);
            }
            set
            {
                AppSettings.AddOrUpdateValue(nameof(Phone), value);
            }
        }


        public static string OrgUrl
        {
            get
            {
                return AppSettings.GetValueOrDefault(nameof(OrgUrl), string.Empty);
            }
            set
            {
                AppSettings.AddOrUpdateValue(nameof(OrgUrl), value);
            }
        }

        public static string Location
        {
            get
            {
                return AppSettings.GetValueOrDefault(nameof(Location), string.Empty);
            }
            set
            {
                AppSettings.AddOrUpdateValue(nameof(Location), value);
            }
        }

        public static string GeoLocation
        {
            get
            {
                return AppSettings.GetValueOrDefault(nameof(GeoLocation), string.Empty);
            }
            set
            {
                AppSettings.AddOrUpdateValue(nameof(GeoLocation), value);
            }
        }

        /// <summary>
        /// The JSON payload is held as a plain string that this class neither parses nor checks.
        /// Because an unset value is an empty string, which is not valid JSON, readers must test
        /// for empty before deserializing.
        /// </summary>
        public static string SavedJson
        {
            get
            {
                return AppSettings.GetValueOrDefault(nameof(SavedJson), string.Empty);
            }
            set
            {
                AppSettings.AddOrUpdateValue(nameof(SavedJson), value);
            }
        }

        public static string PreferredLocation
        {
            get
            {
                return AppSettings.GetValueOrDefault(nameof(PreferredLocation), string.Empty);
            }
            set
            {
                AppSettings.AddOrUpdateValue(nameof(PreferredLocation), value);
            }
        }

        public static string MenuUrl
        {
            get
            {
                return AppSettings.GetValueOrDefault(nameof(MenuUrl), string.Empty);
            }
            set
            {
                AppSettings.AddOrUpdateValue(nameof(MenuUrl), value);
            }
        }

        /// <summary>
        /// This is kept under its own key, separate from MenuUrl. ClearEverything removes MenuUrl
        /// and OrderUrl but leaves this key and TMPOrderUrl in place.
        /// </summary>
        public static string TMPMenuUrl
        {
            get
            {
                return AppSettings.GetValueOrDefault(nameof(TMPMenuUrl), string.Empty);
            }
            set
            {
                AppSettings.AddOrUpdateValue(nameof(TMPMenuUrl), value);
            }
        }

        public static string OrderUrl
        {
            get
            {
                return AppSettings.GetValueOrDefault(nameof(OrderUrl), string.Empty);
            }
            set
            {
            AppSettings.AddOrUpdateValue(nameof(OrderUrl), value);
             }
        }

        public static string TMPOrderUrl
        {
            get
            {
                return AppSettings.GetValueOrDefault(nameof(TMPOrderUrl), string.Empty);
            }
            set
            {
                AppSettings.AddOrUpdateValue(nameof(TMPOrderUrl), value);
            }
        }
        public static bool SubscribedToLocation
        {
            get
            {
                // An unset key reads as false.
                return AppSettings.GetValueOrDefault(nameof(SubscribedToLocation), false);
            }
            set
            {
                AppSettings.AddOrUpdateValue(nameof(SubscribedToLocation), value);
            }
        }

        public static bool HasRun
        {
            get
            {
                // This value survives ClearEverything, because that method does not remove this
                // key.
                return AppSettings.GetValueOrDefault(nameof(HasRun), false);
            }
            set
            {
                AppSettings.AddOrUpdateValue(nameof(HasRun), value);
            }
        }
        //plugin.StoreReview
        public static int NotificationsOpened
        {
            get
            {
                // This counter starts at 0. Incrementing it is a read followed by a separate write
                // through the store.
                return AppSettings.GetValueOrDefault(nameof(NotificationsOpened), 0);
            }
            set
            {
                AppSettings.AddOrUpdateValue(nameof(NotificationsOpened), value);
            }
        }

        public static DateTime NextReviewDate
        {
            get
            {
                // A new DateTime with Unspecified kind is built on every read and is returned only
                // when the key is absent. Code that compares against the default must therefore
                // use this same value.
                var defaultValue = new DateTime(1983, 7, 4, 0, 0, 0);
                return AppSettings.GetValueOrDefault(nameof(NextReviewDate), defaultValue);
            }
            set
            {
                AppSettings.AddOrUpdateValue(nameof(NextReviewDate), value);
            }
        }
        public static int LaunchNumTimes
        {
            get
            {
                return AppSettings.GetValueOrDefault(nameof(LaunchNumTimes), 0);
            }
            set
            {
                AppSettings.AddOrUpdateValue(nameof(LaunchNumTimes), value);
            }
        }

        public static DateTime FirstRunDate
        {
            get
            {
                // This uses the same fallback date as NextReviewDate, so an unset FirstRunDate and
                // an unset NextReviewDate read as equal.
                var defaultValue = new DateTime(1983, 7, 4, 0, 0, 0);
                return AppSettings.GetValueOrDefault(nameof(FirstRunDate), defaultValue);
            }
            set
            {
                AppSettings.AddOrUpdateValue(nameof(FirstRunDate), value);
            }
        }
        public static int ReviewAsked
        {
            get
            {
                // An unset key reads as 0.
                return AppSettings.GetValueOrDefault(nameof(ReviewAsked), 0);
            }
            set
            {
                AppSettings.AddOrUpdateValue(nameof(ReviewAsked), value);
            }
        }

        /// <summary>
        /// The GUID is stored as a string. This class never generates one, so it stays empty until
        /// a caller assigns it, and ClearEverything keeps it.
        /// </summary>
        public static string GUID
        {
            get
            {
                return AppSettings.GetValueOrDefault(nameof(GUID), string.Empty);
            }
            set
            {
                AppSettings.AddOrUpdateValue(nameof(GUID), value);
            }
        }
        

        /// <summary>
        /// Removes exactly six keys: Name, Email, Phone, OrderUrl, MenuUrl and PreferredLocation.
        /// Their getters then return empty strings again. The location, review, run-tracking, GUID,
        /// SavedJson and TMP keys keep their values. These literals must match the nameof keys the
        /// properties use.
        /// </summary>
        public static void ClearEverything()
        {
            AppSettings.Remove("Name");
            AppSettings.Remove("Email");
            AppSettings.Remove("Phone");
            AppSettings.Remove("OrderUrl");
            AppSettings.Remove("MenuUrl");
            AppSettings.Remove("PreferredLocation");
        }

        #endregion


    }
}
