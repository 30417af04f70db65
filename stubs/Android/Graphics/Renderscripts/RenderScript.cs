// Stand-in for Android.Renderscripts.RenderScript and Element (Android SDK): the compute context and the
// pixel element type; the work itself is done by SkiaSharp, so they only carry what the calls pass.
namespace Android.Renderscripts
{
    public class RenderScript
    {
        RenderScript()
        {
        }

        public static RenderScript Create(Android.Content.Context ctx)
        {
            return new RenderScript();
        }
    }

    public class Element
    {
        Element()
        {
        }

        // Four unsigned 8-bit channels, the layout of an ARGB_8888 pixel.
        public static Element U8_4(RenderScript rs)
        {
            return new Element();
        }
    }
}
