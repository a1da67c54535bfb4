/*
 * Names the form's four modes; Locked marks a running compression.
 */
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace FractalImageCompression
{
    enum GuiState
    {
        None,
        Locked,
        Compress,
        Decompress,
    }
}
