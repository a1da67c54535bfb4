/*
 * Holds one compressed image: its pixel size, its block side and one RangeData per block.
 */
namespace FractalImageCompression
{
    class FractalCompressedImage
    {
        public int Width;
        public int Height;
        public byte RangeSize;
        public RangeData[,] Data;
    }
}
