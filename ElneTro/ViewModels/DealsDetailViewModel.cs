/*
 * Detail view model for one deal, loaded when Shell navigation supplies the ItemId query value.
 * Setting ItemId fetches the deal, then for each coupon entry looks up the names of its
 * comma-separated location ids. Those names fill CouponCodes for the list and a multi-line
 * ValidCombined summary, and rowHeight is set from the entry count and summary length. Tapping a
 * code copies it to the clipboard and shows a short toast.
 */
using ElneTro.Models;
using Xamarin.Forms;
using Xamarin.Essentials;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Acr.UserDialogs;

namespace ElneTro.ViewModels
{
    /// <summary>
    /// One coupon row: the code and the joined names of the locations it applies to.
    /// </summary>
    public class CouponCodes
    {
        public string Code { get; set; }
        public string Location { get; set; }
    }

    /// <summary>
    /// Shell assigns the ItemId query parameter of a route such as DealsDetailPage?ItemId=code to
    /// the ItemId property, which starts the load.
    /// </summary>
    [QueryProperty(nameof(ItemId), nameof(ItemId))]
    public class DealsDetailViewModel : BaseViewModel
    {
        string itemId;
        string name;
        string description;
        string details;
        string howtoredeem;
        string couponcode = null;
        string termsandconditions;
        ObservableCollection<CouponCodes> couponCodes = new ObservableCollection<CouponCodes>();
        string validlocation;
        string title;
        /// <summary>
        /// Starts null; the first append treats null as empty, so the summary's first line begins
        /// with a coupon code.
        /// </summary>
        string validcombined = null;
        public ObservableCollection<CouponCodes> CouponCodes { get => this.couponCodes; }
        int _rowHeight;
        public Command<string> PromoCodeTapped { get; }
        public string Id { get; set; }
        public DealsDetailViewModel()
        {
            PromoCodeTapped = new Command<string>(TappedPromoCode);
        }
        /// <summary>
        /// The clipboard write is started without being awaited, so the toast appears right away.
        /// </summary>
        private void TappedPromoCode(string promoCode)
        {
            Clipboard.SetTextAsync(promoCode);
            var toastConfig = new ToastConfig("Promo code copied to clipboard")
            {
                BackgroundColor = System.Drawing.Color.WhiteSmoke,
                Duration = TimeSpan.FromSeconds(2.0),
                Position = ToastPosition.Bottom,
                MessageTextColor = System.Drawing.Color.Red
            };
            UserDialogs.Instance.Toast(toastConfig);
        }

        public string ItemId
        {
            get
            {
                return itemId;
            }
            // Bypasses SetProperty, so no change notification is raised for ItemId; the load runs
            // on without being waited for.
            set
            {
                itemId = value;
                LoadItemId(value);
            }
        }
        public string Name
        {
            get => name;
            set => SetProperty(ref name, value);
        }
        /// <summary>
        /// Has its own backing field and hides the base Title; the deal name is written here.
        /// </summary>
        public string Title
        {
            get => title;
            set => SetProperty(ref title, value);
        }

        public string Description
        {
            get { return description; }
            set => SetProperty(ref description, value);
        }
        public string Details
        {
            get { return details; }
            set => SetProperty(ref details, value);
        }
        public string HowToRedeem
        {
            get { return howtoredeem; }
            set => SetProperty(ref howtoredeem, value);
        }

        public string CouponCode
        {
            get { return couponcode; }
            set => SetProperty(ref couponcode, value);
        }
        public string TermsAndConditions
        {
            get { return termsandconditions; }
            set => SetProperty(ref termsandconditions, value);
        }

        public string ValidLocation
        {
            get { return validlocation; }
            set => SetProperty(ref validlocation, value);
        }

        public string ValidCombined
        {
            get { return validcombined; }
            set => SetProperty(ref validcombined, value);
        }
        public int rowHeight
        {
            get { return _rowHeight; }
            set => SetProperty(ref _rowHeight, value);
        }
        /// <summary>
        /// Each ValidCombined entry maps a coupon code (Key) to comma-separated location ids
        /// (Value). Example: an entry A1 with ids 5,7 whose names are X and Y adds a row A1 with
        /// "X, Y" and makes the summary "A1: X, Y". Any failure, including a missing deal, is
        /// swallowed and leaves the remaining fields unset.
        /// </summary>
        public async void LoadItemId(string itemId)
        {
            try
            {
                var deal = await RemotePromosDataStore.GetAsync(itemId);
                RemoteJson remJson = new RemoteJson();
                if (deal.ValidCombined.Count > 0)
                {
                    foreach (var vc in deal.ValidCombined)
                    {
                        var locationIds = vc.Value.Split(',');
                        string combined = string.Empty;

                        foreach (var item in locationIds)
                        {
                            // One store lookup per id, awaited in turn.
                            remJson = await RemoteDataStore.GetAsync(item);
                            if (string.IsNullOrEmpty(combined))
                                combined = remJson.LocationName ?? "";
                            else
                                combined += ", " + remJson.LocationName;
                        }
                        CouponCodes cc = new CouponCodes();
                        cc.Location = combined;
                        cc.Code = vc.Key;

                        couponCodes.Add(cc);
                        ValidCombined = ValidCombined + vc.Key + ": " + combined + "\n";
                    }
                    // Example heights: three entries give 3*70-70 = 140; one entry gives 90 when
                    // the summary exceeds 75 characters and 60 otherwise.
                    if (deal.ValidCombined.Count > 1)
                        rowHeight = (deal.ValidCombined.Count * 70) - 70;
                    else
                    {
                        if (ValidCombined.Length > 75)
                            rowHeight = (deal.ValidCombined.Count * 70) + 20;
                        else
                            rowHeight = (deal.ValidCombined.Count * 70) - 10;
                    }
                        
                    // Drops the trailing newline left by the last append.
                    ValidCombined = ValidCombined.Remove(ValidCombined.Length - 1);
                }
                
                Id = deal.Code;
                Name = deal.Name;
                Title = deal.Name;
                Description = deal.Description;
                Details = deal.Details;
                HowToRedeem = deal.HowToRedeem;
                TermsAndConditions = deal.TermsAndConditions;
            }
            catch (Exception)
            {
            }
        }
    }




}
