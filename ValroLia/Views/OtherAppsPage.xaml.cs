/*
 * Code-behind for a Xamarin.Forms page; its constructor only loads the compiled XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValroLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OtherAppsPage : ContentPage
    {
        public OtherAppsPage()
        {
            InitializeComponent();
        }
    }
}
