using System.Drawing;

namespace UserControls.Properties
{
    /// <summary>
    /// The panels' images. The art is missing, so each is a blank placeholder.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap na { get { return new Bitmap(20, 20); } }

        internal static Bitmap speaker { get { return new Bitmap(20, 20); } }

        internal static Bitmap microphone { get { return new Bitmap(20, 20); } }
    }
}
