/*
 * A page for adding or editing a reward, which has a description and a point cost, shown either
 * modally or pushed onto a navigation stack. The constructor picks the mode: a reward id switches
 * it to editing, with the fields filled in and a delete button shown. Submitting validates the
 * form, then either adds the reward through RewardServices and inserts it into App.Rewards, or
 * sends separate description and cost updates and changes the local entry to match. Each edit of
 * the cost text is normalized, and the result also enables or disables the decrement button.
 * Deleting goes through a confirmation popup and then an entry popup that asks for a confirm code
 * before the service is called.
 */
using Rg.Plugins.Popup.Services;
using CalvaLio.Controls;
using CalvaLio.CustomClasses;
using CalvaLio.CustomRenderers;
using CalvaLio.Extensions;
using CalvaLio.Models;
using CalvaLio.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CalvaLio.Pages.DashboardPages.ProgramPages
{
	public partial class DefineRewardPage : ContentPage
	{
		/// <summary>
		/// Null means the page adds a new reward; a value means it edits that reward, and
		/// Delete_Clicked uses the same id.
		/// </summary>
		private int? _rewardId = null;
		private Func<Task> _onFinish = null;

		public DefineRewardPage(bool isModal, Func<Task> onFinish = null, int? rewardId = null, string description = null, ulong? cost = null)
		{
			InitializeComponent();

			if (rewardId != null)
			{
				_rewardId = rewardId;
				PageTitle.Text = Utility.Translate("EditReward");
				DescriptionEntry.Text = description;
				// For a null cost, Nullable ToString gives an empty string, so the field starts
				// blank.
				CostEntry.Text = cost.ToString();
				SubmitButton.Text = Utility.Translate("Update");
				DeleteButton.IsVisible = true;
			}

			if (onFinish != null)
			{
				_onFinish = onFinish;
			}

			// When pushed rather than shown modally, the back arrow replaces the close button, so
			// the title takes the indented style.
			if (!isModal)
			{
				CloseButton.IsVisible = false;
				PageTitle.Style = (Style)Application.Current.Resources["TitleViewWithBackIdentLabel"];
			}
		}

		protected override async void OnAppearing()
		{
			base.OnAppearing();

			if (Device.RuntimePlatform == Device.Android)
			{
				// On Android, changing focus right after page load was acting premature. Must add a slight delay before changing focus.
				await Task.Delay(150);
			}

			DescriptionEntry.Focus();
		}
		/// <summary>
		/// Handler method for form submission
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void Submit_Clicked(object sender, EventArgs e)
		{
			(sender as Button).ShowBusy(true);
			if (Validate())
			{
				if (_rewardId == null)
				{
					// Validate has already confirmed that the text is digits only, so stripping
					// non-numbers leaves the same number.
					ulong cost = ulong.Parse(Utility.StripNonNumbers(CostEntry.Text));

					var response = await RewardServices.AddReward(cost, DescriptionEntry.Text);
					if (response.Code == 0)
					{
						// The reward goes in right after the last entry whose cost is at most the
						// new cost. With costs 10, 20, 30 and a new cost of 20, it goes in at
						// index 2. If no entry qualifies, IndexOf(null) returns -1, so it goes in
						// at index 0.
						App.Rewards.Insert(App.Rewards.IndexOf(App.Rewards.LastOrDefault(r => r.Cost <= cost)) + 1, new RewardModel
						{
							Id = response.Id,
							Description = DescriptionEntry.Text,
							Cost = cost
						});
						// The caller's callback is awaited before the page closes.
						if (_onFinish != null)
						{
							await _onFinish();
						}
						var modalPage = Navigation.ModalStack.LastOrDefault();
						// The page pops a modal only when it sits inside the top modal's own
						// stack, so a pushed instance never closes some other modal.
						if(modalPage != null && modalPage.Navigation.NavigationStack.Contains(this))
						{
							await Navigation.PopModalAsync();
						}
					}
					else
					{
						ToggleError(response.GetMessage());
					}
				}
				else
				{
					// Two separate calls are made and the cost is sent as raw text. The local copy
					// changes only when both calls return code 0.
					var updateDescriptionResponse = await RewardServices.UpdateReward<string>((int)_rewardId, "description", DescriptionEntry.Text);
					var updateCostResponse = await RewardServices.UpdateReward<string>((int)_rewardId, "cost", CostEntry.Text);
					if (updateDescriptionResponse.Code == 0 && updateCostResponse.Code == 0)
					{
						// Identify the reward, update its values locally
						var reward = App.Rewards.FirstOrDefault(r => r.Id == _rewardId);
						if (reward != null)
						{
							reward.Description = DescriptionEntry.Text;
							reward.Cost = ulong.Parse(CostEntry.Text);
						}

						// In edit mode the page is removed from the navigation stack rather than
						// popped as a modal.
						if (Navigation.NavigationStack.Contains(this))
						{
							Navigation.RemovePage(this);
						}
					}
					else
					{
						// When both updates fail, the description error is the one shown.
						await PopupNavigation.Instance.PushAsync(new MessagePopup()
						{
							Header = Utility.Translate("AnErrorOccured"),
							Message = updateDescriptionResponse.Code != 0 ? updateDescriptionResponse.GetMessage() : updateCostResponse.GetMessage(),
						}, true);
					}
				}
			}
			(sender as Button).HideBusy(true);
		}
		/// <summary>
		/// Form validation method
		/// </summary>
		/// <returns></returns>
		private bool Validate()
		{
			// Any message left from an earlier submit is cleared first.
			ToggleError();

			if (string.IsNullOrWhiteSpace(CostEntry.Text) || string.IsNullOrWhiteSpace(DescriptionEntry.Text))
			{
				ToggleError(Utility.Translate("FieldCannotBeEmpty"));
				return false;
			}

			if(DescriptionEntry.Text.Length > 40)
			{
				ToggleError(Utility.Translate("RewardDescriptionTooLong"));
				return false;
			}

			// Only digits pass this check, so signs, decimal points and spaces are rejected. Empty
			// text was already rejected above.
			if (CostEntry.Text.All(c => char.IsDigit(c)) == false)
			{
				ToggleError("EnterOnlyDigitsForCost");
				return false;
			}

			// A ulong can never be negative, so this check rejects exactly zero.
			if (ulong.Parse(CostEntry.Text) <= 0)
			{
				ToggleError("AmountMustBeAtLeast1");
				return false;
			}
			return true;
		}
		/// <summary>
		/// Decrement button handler
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Decrement_Clicked(object sender, EventArgs e)
		{
			// Text that can't be parsed leaves current at 0, and the value never goes below 0.
			ulong.TryParse(Utility.StripNonNumbers(CostEntry.Text), out ulong current);
			if (current > 0)
			{
				current--;
			}
			CostEntry.Text = current.ToString();
		}
		/// <summary>
		/// Increment button handler
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Increment_Clicked(object sender, EventArgs e)
		{
			ulong.TryParse(Utility.StripNonNumbers(CostEntry.Text), out ulong current);
			// Text that can't be parsed counts as 0, so the first increment gives 1.
			current++;
			CostEntry.Text = current.ToString();
		}
		/// <summary>
		/// Cost SnapEntry TextChanged event handler
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CostEntry_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Examples: "12.6" rounds to 13, "0" becomes empty, "-5" becomes "0" through Math.Max,
			// and values above Constants.MaxPoints are clamped to it. Text that isn't numeric is
			// cleared.
			if (double.TryParse(CostEntry.Text, out double results))
			{
				ulong roundedResults = (ulong)Math.Max(0, Math.Round(results));
				if (results == 0)
				{
					CostEntry.Text = string.Empty;
				}
				else if (roundedResults > Constants.MaxPoints)
				{
					CostEntry.Text = Constants.MaxPoints.ToString();
				}
				else
				{
					CostEntry.Text = roundedResults.ToString();
				}
			}
			else
			{
				CostEntry.Text = string.Empty;
			}

			// After normalization, both empty text and zero parse to 0. At 0 the decrement button
			// is greyed out and stops taking input.
			_ = ulong.TryParse(CostEntry.Text, out ulong cost);
			if (cost == 0)
			{
				DecrementButton.TextColor = DecrementButton.BorderColor = (Color)Application.Current.Resources["LightGray"];
				DecrementButton.InputTransparent = true;
			}
			else
			{
				DecrementButton.TextColor = DecrementButton.BorderColor = (Color)Application.Current.Resources["SnapGreen"];
				DecrementButton.InputTransparent = false;
			}
		}
		/// <summary>
		/// Toggles error label
		/// </summary>
		public void ToggleError()
		{
			// This overload hides the error label; the overload that takes a string shows it with
			// that message.
			ErrorLabel.IsVisible = false;
		}
		/// <summary>
		/// Toggles error label
		/// </summary>
		/// <param name="errorMessage"></param>
		public void ToggleError(string errorMessage)
		{
			ErrorLabel.IsVisible = true;
			ErrorLabel.Text = errorMessage;
		}
		/// <summary>
		/// Handler method for close view
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void Cancel_Clicked(object sender, EventArgs e)
		{
			// This uses the same guard as submit, so only a modal that holds this page gets
			// popped.
			var modalPage = Navigation.ModalStack.LastOrDefault();
			if (modalPage != null && modalPage.Navigation.NavigationStack.Contains(this))
			{
				await Navigation.PopModalAsync();
			}
		}
		/// <summary>
		/// Handler method for deleting a reward
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void Delete_Clicked(object sender, EventArgs e)
		{
			(sender as Button).ShowBusy(false);
			// The busy state ends once the first popup is pushed. Deletion runs later, only after
			// the user continues and then confirms with the code "DELETE" in the entry popup.
			await PopupNavigation.Instance.PushAsync(new ConfirmationPopup(async () =>
			{
				await PopupNavigation.Instance.PushAsync(new EntryPopup(async confirmCode =>
				{
					var serviceResponse = await RewardServices.DeleteReward((int)_rewardId);
					if (serviceResponse.Code == 0)
					{
						// Update Rewards catalogue
						var reward = App.Rewards.First(r => r.Id == _rewardId);
						App.Rewards.Remove(reward);

						// Deleting removes the page from the stack the same way a successful edit
						// does.
						if (Navigation.NavigationStack.Contains(this))
						{
							Navigation.RemovePage(this);
						}
					}
					else
					{
						await PopupNavigation.Instance.PushAsync(new MessagePopup
						{
							Header = Utility.Translate("AnErrorOccured"),
							Message = serviceResponse.GetMessage()
						}, true);
					}
				})
				{
					Header = Utility.Translate("DeleteReward"),
					Message = Utility.Translate("ConfirmDeleteInstruction"),
					SubmitButtonText = Utility.Translate("Confirm"),
					SubmitButtonStyle = (Style)Application.Current.Resources["DangerButtonSmall"],
					ConfirmCode = "DELETE"
				}, true);
			})
			{
				Header = Utility.Translate("DeleteReward"),
				Message = Utility.Translate("DeleteRewardConfirmation"),
				SubmitButtonText = Utility.Translate("Continue"),
				SubmitButtonStyle = (Style)Application.Current.Resources["DangerButtonSmall"],
			}, true);
			(sender as Button).HideBusy(false);
		}
	}
}
