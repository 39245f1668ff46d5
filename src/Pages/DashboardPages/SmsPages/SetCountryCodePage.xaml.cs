namespace CalvaLio.Pages.DashboardPages.SmsPages {
    
    
    public partial class SetCountryCodePage : global::Xamarin.Forms.ContentPage {
        private global::CalvaLio.Models.CountryModel _selectedCountry;
        
        private bool _isBusy;
        
        private bool _isModal;
        
        private global::CalvaLio.Models.CountryModel _defaultCountry = global::System.Linq.Enumerable.FirstOrDefault<global::CalvaLio.Models.CountryModel>(global::CalvaLio.Constants.Countries, ((global::System.Func<global::CalvaLio.Models.CountryModel, bool>)((c) => (c.IsoCode == global::System.Globalization.RegionInfo.CurrentRegion.TwoLetterISORegionName.ToLower()))));
        
        public SetCountryCodePage(bool isModal = false) {
            this.InitializeComponent();
            _isModal = isModal;
            if (_isModal) {
                this.TitleViewLabel.Style = ((global::Xamarin.Forms.Style)(((global::Xamarin.Forms.Application)(global::Xamarin.Forms.Application.Current)).Resources["TitleViewLabel"]));
            }
            this.CountryListView.ItemsSource = global::CalvaLio.Constants.Countries;
            if (!string.IsNullOrWhiteSpace(global::CalvaLio.App.CountryIsoCode)) {
                _defaultCountry = global::System.Linq.Enumerable.FirstOrDefault<global::CalvaLio.Models.CountryModel>(global::CalvaLio.Constants.Countries, ((global::System.Func<global::CalvaLio.Models.CountryModel, bool>)((c) => (c.IsoCode == global::CalvaLio.App.CountryIsoCode))));
            }
            else {
                if ((_defaultCountry == null)) {
                    _defaultCountry = global::System.Linq.Enumerable.First<global::CalvaLio.Models.CountryModel>(global::CalvaLio.Constants.Countries);
                }
            }
            CountryListView.SelectedItem = _defaultCountry;
            CountryListView.ScrollTo(_defaultCountry, global::Xamarin.Forms.ScrollToPosition.MakeVisible, false);
        }
        
        protected override void OnDisappearing() {
            base.OnDisappearing();
            global::System.Linq.Enumerable.All(global::CalvaLio.Constants.Countries, delegate (global::CalvaLio.Models.CountryModel c) {
                c.IsSelected = false;
                return true;
            });
        }
        
        private void CountryListView_ItemSelected(object sender, global::Xamarin.Forms.SelectedItemChangedEventArgs e) {
            global::System.Linq.Enumerable.All(global::CalvaLio.Constants.Countries, delegate (global::CalvaLio.Models.CountryModel c) {
                c.IsSelected = false;
                return true;
            });
            this._selectedCountry = e.SelectedItem as global::CalvaLio.Models.CountryModel;
            this._selectedCountry.IsSelected = true;
        }
        
        private bool Validate() {
            ToggleError();
            if ((_selectedCountry == null)) {
                ToggleError(CalvaLio.CustomClasses.Utility.Translate("CountryMustBeSelected"));
                return false;
            }
            return true;
        }
        
        private async void Save_Clicked(object sender, global::System.EventArgs e) {
            if ((Validate() && !_isBusy)) {
                this.SaveButton.Text = CalvaLio.CustomClasses.Utility.Translate("Busy");
                await Update(true);
                this.SaveButton.Text = CalvaLio.CustomClasses.Utility.Translate("Save");
            }
        }
        
        private async void CantFindCountry_Clicked(object sender, global::System.EventArgs e) {
            await global::Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new global::CalvaLio.Controls.ConfirmationPopup(async () => {
                this._selectedCountry = new global::CalvaLio.Models.CountryModel {
                    PhoneCode = "0",
                    IsoCode = string.Empty,
                    PhoneFormatExample = _defaultCountry.PhoneFormatExample,
                };
                await Update(false);
            }) {
                Header = CalvaLio.CustomClasses.Utility.Translate("CantFindCountry"),
                Message = CalvaLio.CustomClasses.Utility.Translate("SmsNotEnabledWarning"),
                SubmitButtonText = CalvaLio.CustomClasses.Utility.Translate("Confirm"),
                SubmitButtonStyle = ((global::Xamarin.Forms.Style)(((global::Xamarin.Forms.Application)(global::Xamarin.Forms.Application.Current)).Resources["PrimaryButtonSmall"])),
            }, true);
        }
        
        private async global::System.Threading.Tasks.Task Update(bool isSet) {
            _isBusy = true;
            global::System.Collections.Generic.Dictionary<string, string> props = new global::System.Collections.Generic.Dictionary<string, string>();
            props.Add("countryCode", this._selectedCountry.PhoneCode);
            props.Add("countryIsoCode", this._selectedCountry.IsoCode);
            CalvaLio.Models.ServiceResponse apiResult = await CalvaLio.Services.CompanyServices.Update(props);
            if ((apiResult.Code == 0)) {
                global::Xamarin.Forms.Application.Current.Properties["PhoneFormatExample"] = this._selectedCountry.PhoneFormatExample;
                await ((global::Xamarin.Forms.Application)(global::Xamarin.Forms.Application.Current)).SavePropertiesAsync();
                global::Xamarin.Forms.MessagingCenter.Send("app", "PhoneMaskUpdated");
                if (isSet) {
                    App.CountryIsoCode = this._selectedCountry.IsoCode;
                }
                else {
                    global::CalvaLio.App.CountryIsoCode = null;
                }
                global::Xamarin.Forms.Application.Current.Properties["IsSendWelcomeText"] = isSet;
                await ((global::Xamarin.Forms.Application)(global::Xamarin.Forms.Application.Current)).SavePropertiesAsync();
                global::Xamarin.Forms.MessagingCenter.Send("app", "CountryUpdated");
                if (_isModal) {
                    global::Xamarin.Forms.Page modalPage = global::System.Linq.Enumerable.LastOrDefault<global::Xamarin.Forms.Page>(this.Navigation.ModalStack);
                    if ((!(modalPage == null) 
                                && global::System.Linq.Enumerable.Contains<global::Xamarin.Forms.Page>(modalPage.Navigation.NavigationStack, this))) {
                        await Navigation.PopModalAsync();
                    }
                }
                else {
                    if (global::System.Linq.Enumerable.Contains<global::Xamarin.Forms.Page>(this.Navigation.NavigationStack, this)) {
                        Navigation.RemovePage(this);
                    }
                }
            }
            else {
                await global::Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new global::CalvaLio.Controls.MessagePopup {
                    Header = CalvaLio.CustomClasses.Utility.Translate("AnErrorOccured"),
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
