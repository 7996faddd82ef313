/*
 * Popup pushed by the splash page; its constructor only loads the compiled XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValroLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SplashPopup 
    {
        public SplashPopup()
        {
            InitializeComponent();
        }
    }
}
