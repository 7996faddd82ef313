/*
 * A Xamarin.Forms view that carries an ad unit id as a bindable property, so the id can be set in
 * XAML or through data binding like any other view property.
 */
using Xamarin.Forms;

namespace ValroLia.CustomRenderers
{
    /// <summary>
    /// ALBannerView
    /// </summary>
    public class ALBannerView : View
    {
        /// <summary>
        /// Backing store for AdUnitId; its default value is an empty string, so an unset view
        /// reports "" rather than null.
        /// </summary>
        public static readonly BindableProperty AdUnitIdProperty =
            BindableProperty.Create(nameof(AdUnitId), typeof(string), typeof(ALBannerView), "");

        /// <summary>
        /// Constructor
        /// </summary>
        public ALBannerView()
        {
        }

        public string AdUnitId
        {
            get { return (string)GetValue(AdUnitIdProperty); }
            set { SetValue(AdUnitIdProperty, value); }
        }
    }
}
