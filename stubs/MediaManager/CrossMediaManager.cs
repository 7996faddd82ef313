// Stand-in for Plugin.MediaManager (assembly MediaManager): the app plays its lessons in a WebView,
// so this media player never holds anything to play, and stopping it has nothing to stop.
using System.Threading.Tasks;

namespace MediaManager
{
    public static class CrossMediaManager
    {
        public static MediaManagerImplementation Current { get; } = new MediaManagerImplementation();
    }

    public class MediaManagerImplementation
    {
        public MediaPlayer MediaPlayer { get; } = new MediaPlayer();
    }

    public class MediaPlayer
    {
        public Task Stop() => Task.CompletedTask;
    }
}
