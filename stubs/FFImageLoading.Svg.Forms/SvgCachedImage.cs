// Stand-in for FFImageLoading.Svg.Forms (SVG image loader): keeps its Source, loads and draws nothing.
using FFImageLoading.Forms;

namespace FFImageLoading.Svg.Forms
{
    public class SvgCachedImage : CachedImage
    {
    }
}
