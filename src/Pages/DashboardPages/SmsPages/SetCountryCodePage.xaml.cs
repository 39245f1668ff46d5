using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using CalvaLio.Controls;
using CalvaLio.CustomClasses;
using CalvaLio.Models;
using CalvaLio.Services;
using Xamarin.Forms;

namespace CalvaLio.Pages.DashboardPages.SmsPages {
    
    
    public partial class SetCountryCodePage : ContentPage {
        /// <summary>
        /// This stays null until a row is selected, and Validate blocks saving while it is null.
        /// </summary>
        private CountryModel _selectedCountry;
        
        /// <summary>
        /// Guards Save against a second tap while Update runs. The "can't find country" path does
        /// not check it.
        /// </summary>
        private bool _isBusy;
        
        private bool _isModal;
        
        /// <summary>
        /// Matches the device region in lower case against IsoCode. It is null when no country
        /// matches.
        /// </summary>
        private CountryModel _defaultCountry = Constants.Countries.FirstOrDefault(c => c.IsoCode == RegionInfo.CurrentRegion.TwoLetterISORegionName.ToLower());
        
        public SetCountryCodePage(bool isModal = false) {
            this.InitializeComponent();
            _isModal = isModal;
            if (_isModal) {
                this.TitleViewLabel.Style = (Style)Application.Current.Resources["TitleViewLabel"];
            }
            this.CountryListView.ItemsSource = Constants.Countries;
            // A saved ISO code takes priority over the device region. The first country is used
            // only when there is no saved code and the region matched nothing.
            if (!string.IsNullOrWhiteSpace(App.CountryIsoCode)) {
                _defaultCountry = Constants.Countries.FirstOrDefault(c => c.IsoCode == App.CountryIsoCode);
            }
            else {
                if (_defaultCountry == null) {
                    _defaultCountry = Constants.Countries.First();
                }
            }
            // Setting SelectedItem raises ItemSelected, which marks the country and sets
            // _selectedCountry.
            CountryListView.SelectedItem = _defaultCountry;
            CountryListView.ScrollTo(_defaultCountry, ScrollToPosition.MakeVisible, false);
        }
        
        /// <summary>
        /// IsSelected lives on the shared Constants.Countries models, so the flags are cleared when
        /// this page goes away.
        /// </summary>
        protected override void OnDisappearing() {
            base.OnDisappearing();
            foreach (CountryModel c in Constants.Countries) {
                c.IsSelected = false;
            }
        }
        
        private void CountryListView_ItemSelected(object sender, SelectedItemChangedEventArgs e) {
            // Every flag is cleared first so only one country is ever marked.
            foreach (CountryModel c in Constants.Countries) {
                c.IsSelected = false;
            }
            this._selectedCountry = e.SelectedItem as CountryModel;
            this._selectedCountry.IsSelected = true;
        }
        
        private bool Validate() {
            ToggleError();
            if (_selectedCountry == null) {
                ToggleError(Utility.Translate("CountryMustBeSelected"));
                return false;
            }
            return true;
        }
        
        private async void Save_Clicked(object sender, EventArgs e) {
            if (Validate() && !_isBusy) {
                this.SaveButton.Text = Utility.Translate("Busy");
                await Update(true);
                this.SaveButton.Text = Utility.Translate("Save");
            }
        }
        
        private async void CantFindCountry_Clicked(object sender, EventArgs e) {
            await PopupNavigation.Instance.PushAsync(new ConfirmationPopup(async () => {
                // Sends phone code "0" with an empty ISO code and keeps the default country's
                // phone format. Update(false) then clears App.CountryIsoCode and turns welcome
                // texts off.
                this._selectedCountry = new CountryModel {
                    PhoneCode = "0",
                    IsoCode = string.Empty,
                    PhoneFormatExample = _defaultCountry.PhoneFormatExample,
                };
                await Update(false);
            }) {
                Header = Utility.Translate("CantFindCountry"),
                Message = Utility.Translate("SmsNotEnabledWarning"),
                SubmitButtonText = Utility.Translate("Confirm"),
                SubmitButtonStyle = (Style)Application.Current.Resources["PrimaryButtonSmall"],
            }, true);
        }
        
        /// <summary>
        /// isSet is true only for a country picked from the list. Local properties, messages and
        /// navigation change only after the server accepts the update.
        /// </summary>
        private async Task Update(bool isSet) {
            _isBusy = true;
            Dictionary<string, string> props = new Dictionary<string, string>();
            props.Add("countryCode", this._selectedCountry.PhoneCode);
            props.Add("countryIsoCode", this._selectedCountry.IsoCode);
            ServiceResponse apiResult = await CompanyServices.Update(props);
            if (apiResult.Code == 0) {
                Application.Current.Properties["PhoneFormatExample"] = this._selectedCountry.PhoneFormatExample;
                await Application.Current.SavePropertiesAsync();
                // Sent after the format is saved so that listeners read the new value.
                MessagingCenter.Send("app", "PhoneMaskUpdated");
                if (isSet) {
                    App.CountryIsoCode = this._selectedCountry.IsoCode;
                }
                else {
                    App.CountryIsoCode = null;
                }
                // Welcome texts are enabled only when a real country was set.
                Application.Current.Properties["IsSendWelcomeText"] = isSet;
                await Application.Current.SavePropertiesAsync();
                MessagingCenter.Send("app", "CountryUpdated");
                // A modal page is popped only when it is in the top modal's stack. Otherwise the
                // page is removed from the normal stack.
                if (_isModal) {
                    Page modalPage = this.Navigation.ModalStack.LastOrDefault();
                    if (modalPage != null && modalPage.Navigation.NavigationStack.Contains(this)) {
                        await Navigation.PopModalAsync();
                    }
                }
                else {
                    if (this.Navigation.NavigationStack.Contains(this)) {
                        Navigation.RemovePage(this);
                    }
                }
            }
            else {
                await PopupNavigation.Instance.PushAsync(new MessagePopup {
                    Header = Utility.Translate("AnErrorOccured"),
                    Message = apiResult.GetMessage(),
                }, true);
            }
            _isBusy = false;
        }
        
        public void ToggleError() {
            this.ErrorLabel.IsVisible = false;
        }
        
        public void ToggleError(string errorMessage) {
            this.ErrorLabel.IsVisible = true;
            this.ErrorLabel.Text = errorMessage;
        }
    }
}
