/*
 * A main page whose constructor only builds its XAML-declared content through InitializeComponent.
 */
#pragma warning disable RECS0145

namespace Wms.View
{
	using System.CodeDom.Compiler;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;

	public partial class MainPage : MainPageXaml
	{
		public MainPage()
		{
			InitializeComponent();
		}
	}
}
