/*
 * Pixel routines on byte[,] grayscale images indexed [row, column], plus conversions between such
 * arrays and 8bpp indexed bitmaps through LockBits. The window-sum routines feed
 * FractalCompressor's caches and range sums, and the transform matrices tie FindBestDomain's
 * orientation index to ApplyTransform. The copy, scale, transform and brightness routines together
 * replay a stored mapping for decoding and for the previews.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace FractalImageCompression
{
    static class ImageProcessor
    {
        /// <summary>
        /// Each matrix maps a destination pixel (dstX, dstY) of a square of side size + 1 to its
        /// source: column = m0·dstX + m1·dstY + m2·size, row = m3·dstX + m4·dstY + m5·size. E.g.
        /// Rotate90Cw with size 7 takes destination (0, 0) from row 7, column 0.
        /// </summary>
        public static readonly int[] IdentityMatrix =       { 1, 0, 0, 0, 1, 0 };
        public static readonly int[] Rotate90CwMatrix =     { 0, 1, 0, -1, 0, 1 };
        public static readonly int[] Rotate90CcwMatrix =    { 0, -1, 1, 1, 0, 0 };
        public static readonly int[] Rotate180Matrix =      { -1, 0, 1, 0, -1, 1 };
        public static readonly int[] FlipHorizMatrix =      { -1, 0, 1, 0, 1, 0 };
        public static readonly int[] FlipVertMatrix =       { 1, 0, 0, 0, -1, 1 };
        public static readonly int[] SymetryPrimaryDiagMatrix = { 0, 1, 0, 1, 0, 0 };
        public static readonly int[] SymetrySecondaryDiagMatrix = { 0, -1, 1, -1, 0, 1 };
        /// <summary>
        /// The order must match TransformType and FindBestDomain's xySums indices.
        /// </summary>
        public static readonly int[][] Transforms = new int[][]
        {
            IdentityMatrix, Rotate90CwMatrix,           Rotate90CcwMatrix,
            Rotate180Matrix, FlipHorizMatrix,           FlipVertMatrix,
            SymetryPrimaryDiagMatrix, SymetrySecondaryDiagMatrix
        };
        public static readonly int TransformCount = Transforms.Length;


        /// <summary>
        /// Returns, for each top-left (x, y), the sum of the windowSize×windowSize window there, in
        /// a (height − w + 1)×(width − w + 1) array. It uses two sliding passes, first row sums of
        /// width windowSize and then column sums of those, so each step adds the entering value and
        /// subtracts the leaving one. E.g. window 2 over the row 1 2 3 gives row sums 3 and 5.
        /// </summary>
        public static uint[,] CountWindowSums(byte[,] source, int windowSize)
        {
            int sourceWidth = source.GetLength(1), sourceHeight = source.GetLength(0);
            int resultWidth = sourceWidth - windowSize + 1, resultHeight = sourceHeight - windowSize + 1;

            // prepare first sums
            ushort[,] firstSums = new ushort[sourceHeight,resultWidth];

            for (int y = 0; y < sourceHeight; y++)
            {
                ushort sum = 0;
                for (int i = 0; i < windowSize; i++)
                {
                    sum += source[y,i];
                }

                firstSums[y,0] = sum;

                for (int i = 1, iRight = windowSize, iLeft = 0; iRight < sourceWidth; i++, iRight++, iLeft++)
                {
                    // The difference may be negative; the cast wraps it modulo 65536 and the
                    // addition wraps back. The sum stays exact as long as it fits ushort, which
                    // holds for windowSize up to 257 (257·255 = 65535).
                    sum += (ushort)(source[y,iRight] - source[y,iLeft]);

                    firstSums[y,i] = sum;
                }
            }

            // count real area sums
            uint[,] result = new uint[resultHeight,resultWidth];
            for (int x = 0; x < resultWidth; x++)
            {
                uint sum = 0;

                for (int i = 0; i < windowSize; i++)
                {
                    sum += firstSums[i,x];
                }

                result[0,x] = sum;

                for (int y = 1, yBottom = windowSize, yTop = 0; yBottom < sourceHeight; y++, yBottom++, yTop++)
                {
                    sum += (uint)firstSums[yBottom,x] - (uint)firstSums[yTop,x];

                    result[y,x] = sum;
                }
            }

            return result;
        }


        /// <summary>
        /// Same two passes over squared pixels, in uint. Window sums reach windowSize²·255², which
        /// fits uint for windowSize up to 257.
        /// </summary>
        public static uint[,] CountWindowPowSums(byte[,] source, int windowSize)
        {
            int sourceWidth = source.GetLength(1), sourceHeight = source.GetLength(0);
            int resultWidth = sourceWidth - windowSize + 1, resultHeight = sourceHeight - windowSize + 1;

            // prepare first sums
            uint[,] firstSums = new uint[sourceHeight,resultWidth];

            for (int y = 0; y < sourceHeight; y++)
            {
                uint sum = 0;
                for (int i = 0; i < windowSize; i++)
                {
                    sum += (uint)source[y,i] * (uint)source[y,i];
                }

                firstSums[y,0] = sum;

                for (int i = 1, iRight = windowSize, iLeft = 0; iRight < sourceWidth; i++, iRight++, iLeft++)
                {
                    // Unsigned subtraction wraps as above and cancels out in the running sum.
                    sum += (uint)source[y,iRight] * (uint)source[y,iRight] - (uint)source[y,iLeft] * (uint)source[y,iLeft];
                    firstSums[y,i] = sum;
                }
            }

            // count real area sums
            uint[,] result = new uint[resultHeight,resultWidth];
            for (int x = 0; x < resultWidth; x++)
            {
                uint sum = 0;

                for (int i = 0; i < windowSize; i++)
                {
                    sum += firstSums[i,x];
                }

                result[0,x] = sum;

                for (int y = 1, yBottom = windowSize, yTop = 0; yBottom < sourceHeight; y++, yBottom++, yTop++)
                {
                    sum += firstSums[yBottom,x] - firstSums[yTop,x];

                    result[y,x] = sum;
                }
            }

            return result;
        }


        /// <summary>
        /// Halves both sides by averaging each 2×2 block with truncation, dropping an odd last row
        /// or column; e.g. 10, 11, 12, 13 → 46/4 = 11.
        /// </summary>
        public static byte[,] ScaleDown(byte[,] source)
        {
            int width = source.GetLength(1) / 2, height = source.GetLength(0) / 2;
            byte[,] result = new byte[height,width];

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int sx = x * 2, sy = y * 2;
                    result[y,x] = (byte)(
                        (source[sy,sx] + source[sy,sx + 1] +
                        source[sy + 1,sx] + source[sy + 1,sx + 1]) / 4);
                }
            }

            return result;
        }


        /// <summary>
        /// Sums one window directly, for blocks without a cache, such as range blocks in the
        /// full-size image.
        /// </summary>
        public static uint CountWindowSum(byte[,] source, int x, int y, int windowSize)
        {
            uint result = 0;
            for (int dy = 0; dy < windowSize; dy++)
            {
                for (int dx = 0; dx < windowSize; dx++)
                {
                    result += source[y + dy,x + dx];
                }
            }
            return result;
        }

        /// <summary>
        /// Direct sum of squared pixels over one window, the companion of CountWindowSum.
        /// </summary>
        public static uint CountWindowPowSum(byte[,] source, int x, int y, int windowSize)
        {
            uint result = 0;
            for (int dy = 0; dy < windowSize; dy++)
            {
                for (int dx = 0; dx < windowSize; dx++)
                {
                    uint pixel = source[y + dy,x + dx];
                    result += pixel * pixel;
                }
            }
            return result;
        }


        /// <summary>
        /// Nearest-neighbour resample of an 8bpp indexed bitmap to result's size, reading palette
        /// indices as gray levels. E.g. a 100-pixel-wide bitmap into 40 columns steps 2.5, reading
        /// columns 0, 2, 5, 7 and so on.
        /// </summary>
        public unsafe static void ImageToData(Bitmap source8bpp, byte[,] result)
        {
            int resX = result.GetLength(1), resY = result.GetLength(0);

            float xStep = (float)source8bpp.Width / resX;
            float yStep = (float)source8bpp.Height / resY;

            BitmapData sourceData = source8bpp.LockBits(
                new Rectangle(0, 0, source8bpp.Width, source8bpp.Height),
                ImageLockMode.ReadOnly, PixelFormat.Format8bppIndexed);
            byte* row;

            for (int y = 0; y < resY; y++)
            {
                row = (byte*)sourceData.Scan0 + (int)(y * yStep) * sourceData.Stride;
                for (int x = 0; x < resX; x++)
                {
                    result[y,x] = *(row + (int)(x * xStep));
                }
            }

            source8bpp.UnlockBits(sourceData);
        }


        /// <summary>
        /// Copies the target-sized window whose top-left is (x, y) in source; the window must lie
        /// inside source.
        /// </summary>
        public static void CopyData(byte[,] source, byte[,] target, int x, int y)
        {
            int width = target.GetLength(1), height = target.GetLength(0);
            for (int ty = 0; ty < height; ty++)
            {
                for (int tx = 0; tx < width; tx++)
                {
                    target[ty,tx] = source[y + ty,x + tx];
                }
            }
        }


        /// <summary>
        /// Inverse of CopyData: pastes data into target with its top-left at (x, y).
        /// </summary>
        public static void WriteData(byte[,] target, byte[,] data, int x, int y)
        {
            int width = data.GetLength(1), height = data.GetLength(0);
            for (int dy = 0; dy < height; dy++)
            {
                for (int dx = 0; dx < width; dx++)
                {
                    target[y + dy,x + dx] = data[dy,dx];
                }
            }
        }


        /// <summary>
        /// Fills result from the area twice its size at (x, y), averaging each 2×2 group as
        /// ScaleDown does, so one domain is reduced without scaling the whole image.
        /// </summary>
        public static void CopyScaledDownData(byte[,] source, byte[,] result, int x, int y)
        {
            int resX = result.GetLength(1), resY = result.GetLength(0);
            for (int ty = 0; ty < resY; ty++)
            {
                for (int tx = 0; tx < resX; tx++)
                {
                    int sy = y + ty * 2;
                    int sx = x + tx * 2;
                    result[ty,tx] = (byte)((
                        source[sy,sx] + source[sy,sx + 1] +
                        source[sy + 1,sx] + source[sy + 1,sx + 1]) / 4
                    );
                }
            }
        }


        /// <summary>
        /// Sets result[dstY, dstX] from source at the matrix-mapped position. source and result
        /// must be distinct square arrays of the same side, since each destination pixel reads a
        /// different source pixel.
        /// </summary>
        public static void ApplyTransform(byte[,] source, byte[,] result, TransformType transform)
        {
            int size = source.GetLength(0) - 1;
            int[] matrix = Transforms[(int)transform];

            for (int dstY = 0; dstY <= size; dstY++)
            {
                for (int dstX = 0; dstX <= size; dstX++)
                {
                    result[dstY,dstX] = source[matrix[3] * dstX + matrix[4] * dstY + matrix[5] * size,
                        matrix[0] * dstX + matrix[1] * dstY + matrix[2] * size];
                }
            }
        }


        /// <summary>
        /// Sets each pixel to contrast·p + brightness, adding 0.5 and truncating, then clamps to
        /// 0–255. It works per pixel, so source and result may be the same array. E.g. p = 200,
        /// contrast −0.5 and brightness 150 give 50.5 → 50.
        /// </summary>
        public static void ApplyContrastBrightness(byte[,] source, byte[,] result, float contrast, int brightness)
        {
            int size = result.GetLength(0);
            float brightnessAddition = brightness + 0.5f;
            
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    int addition = (int)(source[y,x] * contrast + brightnessAddition);
                    
                    if (addition < 0)
                    {
                        result[y,x] = 0;
                    }
                    else if (addition > 255)
                    {
                        result[y,x] = 255;
                    }
                    else
                    {
                        result[y,x] = (byte)addition;
                    }
                }
            }
        }


        /// <summary>
        /// Maps src1 − src2 to 127 + difference, clamped, so equal pixels give mid-gray; e.g. 10 −
        /// 200 → −63 → 0. It works per pixel, so result may be one of the inputs.
        /// </summary>
        public static void CountDifferenceImage(byte[,] src1, byte[,] src2, byte[,] result)
        {
            int size = src1.GetLength(0);
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    result[y,x] = (byte)Math.Max(0, Math.Min(255,
                        127 + (src1[y,x] - src2[y,x])));
                }
            }
        }


        /// <summary>
        /// Fills the whole bitmap by nearest-neighbour sampling of the width×height area at (x, y)
        /// in source, stretching or shrinking as needed. E.g. a 16-pixel domain drawn into a
        /// 191-pixel preview repeats each source pixel about 12 times.
        /// </summary>
        public unsafe static void DrawDataToImage(byte[,] source, int x, int y, int width, 
            int height, Bitmap target8bpp)
        {
            int resX = target8bpp.Width, resY = target8bpp.Height;

            float xStep = (float)width / resX;
            float yStep = (float)height / resY;

            BitmapData targetData = target8bpp.LockBits(
                new Rectangle(0, 0, resX, resY), ImageLockMode.WriteOnly,
                PixelFormat.Format8bppIndexed);
            byte* row;

            for (int dy = 0; dy < resY; dy++)
            {
                row = (byte*)targetData.Scan0 + dy * targetData.Stride;
                for (int dx = 0; dx < resX; dx++)
                {
                    *(row++) = source[y + (int)(dy * yStep), x + (int)(dx * xStep)];
                }
            }

            target8bpp.UnlockBits(targetData);
        }


        /// <summary>
        /// Writes palette index 0 to every pixel.
        /// </summary>
        public unsafe static void ClearImage(Bitmap image)
        {
            int width = image.Width, height = image.Height;

            BitmapData data = image.LockBits(
                new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.WriteOnly,
                PixelFormat.Format8bppIndexed);
            byte* row;

            for (int dy = 0; dy < height; dy++)
            {
                row = (byte*)data.Scan0 + dy * data.Stride;
                for (int dx = 0; dx < width; dx++)
                {
                    *(row++) = 0;
                }
            }

            image.UnlockBits(data);
        }


        /// <summary>
        /// Weights red 0.3, green 0.59 and blue 0.11; 24bpp rows store blue, green, red, so s + 2
        /// is red. The weights sum to 1, keeping results within 0–255.
        /// </summary>
        public unsafe static Bitmap To8bppGrayscale(Bitmap source24bppRgb)
        {
            int width = source24bppRgb.Width, height = source24bppRgb.Height;

            Bitmap result = new Bitmap(width, height, PixelFormat.Format8bppIndexed);
            BitmapData sourceData = source24bppRgb.LockBits(
                new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly,
                PixelFormat.Format24bppRgb);
            BitmapData targetData = result.LockBits(
                new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly,
                PixelFormat.Format8bppIndexed);
            byte *s, t;
            
            for (int y = 0; y < height; y++)
            {
                s = (byte*)sourceData.Scan0 + y * sourceData.Stride;
                t = (byte*)targetData.Scan0 + y * targetData.Stride;

                for (int x = 0; x < width; x++)
                {
                    *t = (byte)(*(s + 2) * 0.3f + *(s + 1) * 0.59f + *(s + 0) * 0.11f);
                    s += 3;
                    t++;
                }
            }

            source24bppRgb.UnlockBits(sourceData);
            result.UnlockBits(targetData);
            // Sets the palette after unlocking so each index displays as its gray level.
            SetGrayscalePalette(result);

            return result;
        }


        /// <summary>
        /// Palette returns a copy, so the changed palette must be assigned back. Entries 0 to 254
        /// become grays equal to their index.
        /// </summary>
        public static void SetGrayscalePalette(Bitmap bmp8bppIndexed)
        {
            ColorPalette palette = bmp8bppIndexed.Palette;
            Color[] entries = palette.Entries;

            for (int i = 0; i < 255; i++)
            {
                entries[i] = Color.FromArgb(i, i, i);
            }

            bmp8bppIndexed.Palette = palette;
        }
    }
}
