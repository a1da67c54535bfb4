using System.Drawing.Imaging;
using System.Windows.Forms;

namespace FractalImageCompression
{
    enum InitialImage
    {
        Custom,
        Black,
        White,
        BlackWhiteRaster,
        BlackDots2,
        BlackWhiteRaster4,
        BlackWhiteStripes4,
    }

    enum GuiState
    {
        None,
        Locked,
        Compress,
        Decompress,
    }
}
