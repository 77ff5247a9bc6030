#pragma warning disable RECS0145

namespace Wms.View
{
	using System.CodeDom.Compiler;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;

	[XamlFilePath("Wms\\View\\MainPage.xaml")]
	public partial class MainPage : MainPageXaml
	{
		public MainPage()
		{
			InitializeComponent();
		}
	}
}
