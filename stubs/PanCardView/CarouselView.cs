// Stand-in for CardsView (PanCardView): a carousel that shows its ItemTemplate for the item at
// SelectedIndex, with that item as BindingContext, and keeps its IndicatorView in step.
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace PanCardView
{
    /// <summary>
    /// Each change of items, index or indicator rebuilds the content from the template for the
    /// selected item only, with no swiping, unlike PanCardView. Setting ItemTemplate by itself
    /// redraws nothing.
    /// </summary>
    public class CarouselView : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CarouselView), null, propertyChanged: Update);
        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(CarouselView), 0, propertyChanged: Update);
        public static readonly BindableProperty IndicatorViewProperty =
            BindableProperty.Create(nameof(IndicatorView), typeof(IndicatorView), typeof(CarouselView), null, propertyChanged: Update);

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        public IndicatorView IndicatorView
        {
            get { return (IndicatorView)GetValue(IndicatorViewProperty); }
            set { SetValue(IndicatorViewProperty, value); }
        }

        public DataTemplate ItemTemplate { get; set; }

        static void Update(BindableObject bindable, object oldValue, object newValue)
        {
            var carousel = (CarouselView)bindable;
            var items = carousel.ItemsSource?.Cast<object>().ToList();
            if (items == null || items.Count == 0 || carousel.ItemTemplate == null)
            {
                carousel.Content = null;
                return;
            }
            var item = items[carousel.SelectedIndex];
            var view = (View)carousel.ItemTemplate.CreateContent();
            view.BindingContext = item;
            carousel.Content = view;
            if (carousel.IndicatorView != null)
            {
                carousel.IndicatorView.Count = items.Count;
                carousel.IndicatorView.Position = carousel.SelectedIndex;
            }
        }
    }
}
