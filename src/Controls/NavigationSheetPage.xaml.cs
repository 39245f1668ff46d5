/*
 * Navigation page starting on a given root page.
 */
using Xamarin.Forms;

using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms.Xaml;

namespace CalvaLio.Controls
{
	public partial class NavigationSheetPage : NavigationPage
	{
		public NavigationSheetPage(Page root) : base(root)
		{
			// Loads this page's XAML after the base constructor runs.
			InitializeComponent();
		}
	}
}
