// Plain stand-in for the host programs, MediaPortal and its Moving Pictures plug-in, which are
// not rebuilt: only the members that TVDBMoviePlugin and the example host call.
namespace MediaPortal.GUI.Library
{
    public interface IPlugin
    {
        void Start();
        void Stop();
    }
}

namespace MediaPortal.Plugins.MovingPictures
{
    public static class MovingPicturesCore
    {
        public static Properties.MovingPicturesSettings Settings = new Properties.MovingPicturesSettings();
    }
}

namespace MediaPortal.Plugins.MovingPictures.Properties
{
    public class MovingPicturesSettings
    {
        // The user's two-letter language code.
        public string DataProviderLanguageCode = "en";
    }
}

namespace MediaPortal.Plugins.MovingPictures.MainUI
{
    // The host's screens are not rebuilt; this only gives the namespace that the plug-in names.
    public class MainUIStandIn
    {
    }
}

namespace MediaPortal.Plugins.MovingPictures.LocalMediaManagement
{
    public class MovieResources
    {
        public enum ImageLoadResults { SUCCESS, FAILED }
    }
}

namespace MediaPortal.Plugins.MovingPictures.SignatureBuilders
{
    public class MovieSignature
    {
        public string Title;
        public int Year; // 0 when unknown
        public string ImdbId;
    }
}
