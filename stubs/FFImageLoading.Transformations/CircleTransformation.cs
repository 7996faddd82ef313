// Stand-in for Xamarin.FFImageLoading.Transformations: the circle crop a CachedImage is given.
using FFImageLoading.Work;

namespace FFImageLoading.Transformations
{
    public class CircleTransformation : ITransformation
    {
    }
}
