/*
 * Code-behind for a Xamarin.Forms view that builds its XAML, publishes itself statically, and
 * requests an oversized layout.
 */
using Xamarin.Forms;
using ClockWithPhoto;
using ClockWithPhoto.Views;
using Xamarin.Forms.Xaml;

namespace ClockWithPhoto.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class homeview : ContentView
	{
		/// <summary>
		/// Holds the most recently constructed instance, because each constructor call overwrites
		/// it.
		/// </summary>
		public static homeview hv;
		public homeview()
		{
			InitializeComponent();
			// メインビューのインスタンスをグローバル変数に入れる
			hv = this;

			this.HeightRequest = 10000;
			this.WidthRequest = 10000;
		}
	}
}
