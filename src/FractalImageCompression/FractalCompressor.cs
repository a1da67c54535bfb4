/*
 * Encodes a grayscale image as a fractal block code, and reads, writes and decodes that code. The
 * source is cut into square range blocks of rangeSize pixels. For each one, FindBestDomain scans
 * blocks of a half-size copy of the image under all eight orientations, fits a contrast S and a
 * brightness O by least squares, and keeps the pairing with the smallest mean squared error.
 * Compress runs that search for every block in parallel, the static save and load methods move the
 * result to and from a binary or text file, and RenderIteration applies the stored mapping once to
 * any image. Callers must run initCaches after construction and before any search.
 */
using System;
using System.IO;
using System.Drawing.Imaging;
using System.Threading.Tasks;
using System.Threading;

namespace FractalImageCompression
{
    /// <summary>
    /// Holds one source image and its precomputed domain data; Compress reads it from several
    /// threads at once.
    /// </summary>
    class FractalCompressor
    {
        private int rangeSize;
        /// <summary>
        /// Full-resolution pixels indexed [row, column]; range blocks are read from here.
        /// </summary>
        private byte[,] sourceImage;
        /// <summary>
        /// The 2:1 average of sourceImage, built by initCaches; a domain block of side 2*rangeSize
        /// in the source is a rangeSize block here.
        /// </summary>
        private byte[,] scaledDownImage;
        /// <summary>
        /// For each top-left (x, y) in scaledDownImage, the pixel sum of the rangeSize window
        /// there, indexed [y, x].
        /// </summary>
        private uint[,] domainSumCache;
        /// <summary>
        /// Same layout as domainSumCache, holding sums of squared pixels.
        /// </summary>
        private uint[,] domainPowCache;


        public byte[,] SourceImage { get { return sourceImage; } }
        public byte[,] ScaledDownImage { get { return scaledDownImage; } }


        /// <summary>
        /// Mean squared error of the last winner found. Compress calls FindBestDomain from many
        /// threads, so this is only meaningful right after a single-threaded call such as the
        /// form's preview.
        /// </summary>
        public double LastWinnerBadness { get; private set; }


        /// <summary>
        /// Does not build the caches; initCaches must follow before FindBestDomain or Compress is
        /// used.
        /// </summary>
        public FractalCompressor(byte[,] image, int rangeSize)
        {
            this.rangeSize = rangeSize;
            this.sourceImage = image;            
        }


        /// <summary>
        /// Both caches index windows of the scaled image, so they belong to this source and block
        /// size.
        /// </summary>
        public void initCaches()
        {
            scaledDownImage = ImageProcessor.ScaleDown(sourceImage);

            // prepare sums for scaled down image
            domainSumCache = ImageProcessor.CountWindowSums(scaledDownImage, rangeSize);
            domainPowCache = ImageProcessor.CountWindowPowSums(scaledDownImage, rangeSize);
        }


        /// <summary>
        /// Returns the stored parameters of the best domain for the range block whose top-left
        /// source pixel is (rangeX, rangeY). Here x are domain pixels, y are range pixels and n =
        /// rangeSize². The block sums come from the caches, and only the cross sums Σxy are
        /// computed per candidate. An error below 0.1 ends the search at once. Otherwise every
        /// candidate is tried and only a strictly smaller error replaces the winner, so the first
        /// candidate met wins ties.
        /// </summary>
        public RangeData FindBestDomain(int rangeX, int rangeY, DomainSelection selectionType)
        {
            uint rangeSum = ImageProcessor.CountWindowSum(sourceImage, rangeX, rangeY, rangeSize);
            uint rangePow = ImageProcessor.CountWindowPowSum(sourceImage, rangeX, rangeY, rangeSize);

            // Number of window positions per axis in the scaled image; e.g. a source 256 wide
            // gives a scaled width of 128, and with rangeSize 8 that is 121 positions (0 to 120).
            int domainWidth = scaledDownImage.GetLength(1) - rangeSize + 1;
            int domainHeight = scaledDownImage.GetLength(0) - rangeSize + 1;

            // Starting at infinity lets the first candidate always win; winnerData stays default
            // only if no position is scanned.
            double winnerBadness = double.PositiveInfinity;
            RangeData winnerData = new RangeData();


            // Steps are in scaled pixels, which are doubled when stored. Step 1 visits every even
            // source pixel, rangeSize/2 lands on the range-block grid and rangeSize lands on the
            // domain-block grid; for rangeSize 8 the steps are 1, 4 and 8, i.e. 2, 8 and 16 source
            // pixels.
            int step = selectionType == DomainSelection.EachRangeBlock
                ? rangeSize / 2
                : selectionType == DomainSelection.EachEvenPixel
                    ? 1
                    : rangeSize;


            for (int domainY = 0; domainY < domainHeight; domainY += step)
            {
                for (int domainX = 0; domainX < domainWidth; domainX += step)
                {
                    uint domainSum = domainSumCache[domainY,domainX];
                    uint domainPow = domainPowCache[domainY,domainX];

                    // dot product
                    uint[] xySums = new uint[ImageProcessor.TransformCount];
                    // Each xySums[t] is Σ domain·range with the domain read through orientation t.
                    // The index arithmetic matches ImageProcessor.Transforms[t], with limit as the
                    // matrices' size term, so ApplyTransform can replay the winning t. The largest
                    // possible sum, 128²·255², still fits in uint.
                    int limit = rangeSize - 1;
                    for (int dy = 0; dy < rangeSize; dy++)
                    {
                        for (int dx = 0; dx < rangeSize; dx++)
                        {
                            uint pixel = sourceImage[rangeY + dy,rangeX + dx];
                            
                            xySums[0] += scaledDownImage[domainY + dy,domainX + dx] * pixel;
                            // For t = 1, range pixel (dx, dy) pairs with domain column dy, row
                            // limit − dx; with limit 7, range (0, 0) meets domain row 7, column 0.
                            xySums[1] += scaledDownImage[domainY + limit - dx,domainX + dy] * pixel;
                            xySums[2] += scaledDownImage[domainY + dx,domainX + limit - dy] * pixel;
                            xySums[3] += scaledDownImage[domainY + limit - dy,domainX + limit - dx] * pixel;
                            xySums[4] += scaledDownImage[domainY + dy,domainX + limit - dx] * pixel;
                            xySums[5] += scaledDownImage[domainY + limit - dy,domainX + dx] * pixel;
                            xySums[6] += scaledDownImage[domainY + dx,domainX + dy] * pixel;
                            xySums[7] += scaledDownImage[domainY + limit - dx,domainX + limit - dy] * pixel;
                        }
                    }

                    // local search
                    for (int transform = 0; transform < ImageProcessor.TransformCount; transform++)
                    {
                        // count contrast
                        double denominator = rangeSize * rangeSize;
                        double S;
                        short O;

                        // This is n·Σx² − (Σx)². The cast to double avoids uint overflow, since Σx
                        // alone can reach 128²·255. The value is zero only when all domain pixels
                        // are equal; then S stays 0, so O becomes the range mean.
                        double contrastDenominator = denominator * domainPow - domainSum * (double)domainSum;
                        if (contrastDenominator == 0)
                        {
                            S = 0;
                        }
                        else
                        {
                            // Least-squares slope (nΣxy − ΣxΣy)/(nΣx² − (Σx)²), clamped to [−1,
                            // 1].
                            S = (denominator * xySums[transform] - domainSum * (double)rangeSum) / contrastDenominator;
                            if (S > 1)
                            {
                                S = 1;
                            }
                            else if (S < -1)
                            {
                                S = -1;
                            }
                        }

                        // count brightness
                        double z = ((double)rangeSum - S * domainSum) / denominator;
                        // O is the least-squares offset (Σy − SΣx)/n, computed with the clamped S.
                        // It is limited to ±255 so its magnitude fits the single byte the binary
                        // format stores. Inside that range it adds 0.5 and truncates toward zero,
                        // e.g. 12.6 → 13 and −3.4 → −2.
                        if (z > 255)
                        {
                            O = 255;
                        }
                        else if (z < -255)
                        {
                            O = -255;
                        }
                        else
                        {
                            O = (short)(z + 0.5);
                        }

                        // quadratic difference
                        double badness = (rangePow + S * (S * domainPow - 2.0 * xySums[transform] + 2.0 * O * domainSum)
                            + O * (O * denominator - 2.0 * rangeSum)) / denominator;

                        // The badness above expands Σ(S·x + O − y)²/n with the clamped S and
                        // rounded O, i.e. the per-pixel mean squared error that the stored
                        // parameters actually give.
                        if (badness < winnerBadness)
                        {
                            winnerBadness = badness;
                            // E.g. scaled position (13, 5) is recorded as (26, 10), the top-left
                            // of a 2·rangeSize source block.
                            winnerData.DomainX = (ushort)(domainX * 2);  // multiply by 2 cuz we are comparing with scaled down image
                            winnerData.DomainY = (ushort)(domainY * 2);
                            winnerData.Transform = (byte)transform;
                            winnerData.O = O;
                            winnerData.S = (float)S;

                            // A near-perfect fit ends the search early, so the result depends on
                            // scan order: the first good-enough candidate is kept.
                            if (badness < 0.1)
                            {
                                LastWinnerBadness = winnerBadness;
                                return winnerData;
                            }
                        }
                    }
                }
            }

            // fitness of the best domain
            LastWinnerBadness = winnerBadness;

            return winnerData;
        }


        /// <summary>
        /// Fills one RangeData per whole block, dropping any right or bottom remainder smaller than
        /// rangeSize. Progress's Maximum and CompletedMap are set before the loop starts, because
        /// the form's timer and paint handler read them while it runs.
        /// </summary>
        public FractalCompressedImage Compress(DomainSelection selectionType, Progress progress)
        {
            FractalCompressedImage image = new FractalCompressedImage();
            // E.g. 250×130 with rangeSize 8 gives 31×16 blocks and a stored size of 248×128.
            int width = sourceImage.GetLength(1) / rangeSize, height = sourceImage.GetLength(0) / rangeSize;

            progress.Maximum = width * height;
            progress.CompletedMap = new bool[height, width];

            image.Width = width * rangeSize;
            image.Height = height * rangeSize;
            image.RangeSize = (byte)rangeSize;

            RangeData[,] data = new RangeData[height, width];
            // Each index writes only its own data cell and CompletedMap cell, so neither needs a
            // lock; Value is shared across workers, hence Interlocked. Indexing is row-major: with
            // width 31, i = 40 is block (9, 1).
            Parallel.For(0, width * height, (int i, ParallelLoopState loop) =>
            {
                int x = i % width, y = i / width;
                data[y, x] = FindBestDomain(x * rangeSize, y * rangeSize, selectionType);
                progress.CompletedMap[y, x] = true;
                Interlocked.Add(ref progress.Value, 1);
                return;
            });

            image.Data = data;
            return image;
        }

        /// <summary>
        /// Fixed eight-byte signature, written first and checked by LoadImageFromFile.
        /// </summary>
        private static readonly byte[] header = new byte[] {
                            (byte)'f', (byte)'i', (byte)'c', (byte)' ',
                            (byte)'b', (byte)'y', (byte)'M', (byte)'F'
                        };

        /// <summary>
        /// The binary layout after the signature is the letters b, i, n, then width and height as
        /// little-endian 16-bit values, the block-size byte, and 7 bytes per block in row-major
        /// order. The text layout is a txt line, a "width height size" line, one comment line, then
        /// one "x y transform S O" line per block. After writing, the file is read back and
        /// compared, and any mismatch prints Error! to the console.
        /// </summary>
        public static void SaveImageToFile(string filePath, FractalCompressedImage image, bool binary)
        {
            FileStream file = new FileStream(filePath, FileMode.Create, FileAccess.Write);
            file.Write(header, 0, header.Length);

            int width = image.Width, height = image.Height;

            if (binary)
            {
                file.WriteByte((byte)'b');
                file.WriteByte((byte)'i');
                file.WriteByte((byte)'n');
                file.WriteByte((byte)(width & 0xff));
                file.WriteByte((byte)(width >> 8));
                file.WriteByte((byte)(height & 0xff));
                file.WriteByte((byte)(height >> 8));
                file.WriteByte(image.RangeSize);

                // From here on, width and height count blocks, not pixels; the read-back
                // comparison at the end relies on that.
                width /= image.RangeSize;
                height /= image.RangeSize;

                byte[] rowBlock = new byte[7];
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        RangeData range = image.Data[y, x];
                        rowBlock[0] = (byte)(range.DomainX & 0xff);
                        rowBlock[1] = (byte)(range.DomainX >> 8);
                        rowBlock[2] = (byte)(range.DomainY & 0xff);
                        rowBlock[3] = (byte)(range.DomainY >> 8);
                        // S is scaled to 11 bits of magnitude: byte 4 holds the low 8 bits, bits
                        // 0–2 of byte 5 the high 3, and bit 3 of byte 5 the sign. E.g. S = −0.5
                        // gives −1023, so byte 4 = 0xFF and byte 5 = 0x0B before the other fields
                        // are added.
                        short S = (short)(range.S * 2047);
                        if (S < 0)
                        {
                            rowBlock[5] = 8;
                            S *= -1;
                        }
                        else
                        {
                            rowBlock[5] = 0;
                        }
                        rowBlock[4] = (byte)(S & 0xff);
                        S >>= 8;
                        rowBlock[5] |= (byte)(S & 7);
                        // Bits 4–6 of byte 5 hold the transform index 0–7 and bit 7 holds the sign
                        // of O. Byte 6 holds |O|, which the ±255 clamp in FindBestDomain keeps
                        // within a byte.
                        rowBlock[5] |= (byte)((range.Transform & 7) << 4);
                        if (range.O < 0)
                        {
                            rowBlock[5] |= 0x80;
                            rowBlock[6] = (byte)((-range.O) & 0xff);
                        }
                        else
                        {
                            rowBlock[6] = (byte)(range.O & 0xff);
                        }
                        file.Write(rowBlock, 0, 7);
                    }
                }
            }
            else
            {
                TextWriter text = new StreamWriter(file);
                text.WriteLine("txt");
                text.Write(width);
                text.Write(" ");
                text.Write(height);
                text.Write(" ");
                text.WriteLine(image.RangeSize);

                width /= image.RangeSize;
                height /= image.RangeSize;
                text.WriteLine("// x y transform mult shift");
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        RangeData range = image.Data[y, x];
                        text.WriteLine("{0} {1} {2} {3} {4}",
                            range.DomainX, range.DomainY, range.Transform, range.S, range.O);
                    }
                }

                // Closing the writer flushes the text and also closes the underlying file stream.
                text.Close();
            }

            file.Close();

            // kontrola
            FractalCompressedImage img2 = LoadImageFromFile(filePath);
            // Reloads the file just written and compares the header fields and then every block
            // through IsEqualTo.
            if (img2.Width != image.Width || img2.Height != image.Height || img2.RangeSize != image.RangeSize)
            {
                Console.WriteLine("Error!");
            }
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    RangeData r1 = image.Data[y, x];
                    RangeData r2 = img2.Data[y, x];
                    if (!r1.IsEqualTo(r2)) Console.WriteLine("Error!");
                }
            }
            // konec kontroly
        }


        /// <summary>
        /// Reads either layout written by SaveImageToFile, choosing by the three tag letters after
        /// the signature. A short read, a wrong signature, an unknown tag or an unparsable line
        /// throws. The block grid is the file's width and height divided by its block size.
        /// </summary>
        public static FractalCompressedImage LoadImageFromFile(string filePath)
        {
            FileStream file = new FileStream(filePath, FileMode.Open, FileAccess.Read);

            byte[] data = new byte[8];

            if (file.Read(data, 0, header.Length) != header.Length)
            {
                throw new Exception("Invalid file format.");
            }
            for (int i = 0; i < header.Length; i++)
            {
                if (data[i] != header[i])
                {
                    throw new Exception("Invalid file format.");
                }
            }

            // Reuses the 8-byte buffer; the next three bytes select the layout.
            if (file.Read(data, 0, 3) != 3)
            {
                throw new Exception("Invalid file format.");
            }

            FractalCompressedImage image = new FractalCompressedImage();
            RangeData[,] ranges;

            if (data[0] == 'b' && data[1] == 'i' && data[2] == 'n')
            {
                if (file.Read(data, 0, 5) != 5)
                {
                    throw new Exception("Invalid file format.");
                }
                // Rebuilds the little-endian 16-bit values, the inverse of the writer's byte
                // split.
                int width = data[0] | (((int)data[1]) << 8);
                int height = data[2] | (((int)data[3]) << 8);
                image.RangeSize = data[4];
                image.Width = (ushort)width;
                image.Height = (ushort)height;
                width /= image.RangeSize;
                height /= image.RangeSize;

                ranges = new RangeData[height, width];

                for (int y = 0; y < height; ++y)
                {
                    for (int x = 0; x < width; ++x)
                    {
                        if (file.Read(data, 0, 7) != 7)
                        {
                            throw new Exception("Excpected more data in file.");
                        }
                        ranges[y, x].DomainX = (ushort)(data[0] | (((int)data[1]) << 8));
                        ranges[y, x].DomainY = (ushort)(data[2] | (((int)data[3]) << 8));
                        // Rebuilds S as ±magnitude/2047 from the 11 magnitude bits and the sign
                        // bit; e.g. byte 4 = 0xFF and byte 5 = 0x0B give −1023/2047 ≈ −0.49976.
                        ranges[y, x].S = (float)(data[4] | ((int)(data[5] & 7) << 8)) * (((int)data[5] & 8) == 0 ? 1 : -1) / 2047;
                        ranges[y, x].Transform = (byte)((data[5] >> 4) & 7);
                        // data[5] >> 7 is the top bit, the sign of O.
                        ranges[y, x].O = (short)(data[6] * (data[5] >> 7 == 0 ? 1 : -1));
                    }
                }
            }
            else if (data[0] == 't' && data[1] == 'x' && data[2] == 't')
            {
                // The reader starts where the stream stands, just after the three tag letters.
                TextReader text = new StreamReader(file);
                // Because those letters were already consumed, this call only reads the rest of
                // the tag line.
                text.ReadLine(); // label "txt" we already know

                // RemoveEmptyEntries tolerates repeated spaces between numbers.
                string[] mainHeader = text.ReadLine().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (mainHeader.Length != 3 ||
                    !int.TryParse(mainHeader[0], out image.Width) ||
                    !int.TryParse(mainHeader[1], out image.Height) ||
                    !byte.TryParse(mainHeader[2], out  image.RangeSize))
                {
                    throw new Exception("Invalid file format. Excpected 3 numbers divided by space.");
                }

                int wRanges = image.Width / image.RangeSize;
                int hRanges = image.Height / image.RangeSize;
                ranges = new RangeData[hRanges, wRanges];

                text.ReadLine(); // comment

                for (int y = 0; y < hRanges; y++)
                {
                    for (int x = 0; x < wRanges; x++)
                    {
                        string[] rangeData = text.ReadLine().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                        if (rangeData.Length != 5 ||
                            !ushort.TryParse(rangeData[0], out ranges[y, x].DomainX) ||
                            !ushort.TryParse(rangeData[1], out ranges[y, x].DomainY) ||
                            !byte.TryParse(rangeData[2], out ranges[y, x].Transform) ||
                            !float.TryParse(rangeData[3], out ranges[y, x].S) ||
                            !short.TryParse(rangeData[4], out ranges[y, x].O))
                        {
                            // The message counts file lines from 1: the tag, sizes and comment
                            // lines come first, so block (0, 0) is on the fourth.
                            throw new Exception("Invalid file format. Excpected 5 numbers divided by space on line " + (y * wRanges + x + 4) + ".");
                        }
                    }
                }

                text.Close();
            }
            else
            {
                throw new Exception("Invalid file format.");
            }
            
            file.Close();

            image.Data = ranges;
            return image;
        }


        /// <summary>
        /// Applies the stored mapping once, reading from source and writing every block of result.
        /// result must be a different array, since other blocks still read from source. Zoom scales
        /// every coordinate: with block size 8 and zoom 1.5, each block is 12 pixels, and a domain
        /// at (20, 16) is read from (30, 24) as a 24-pixel area averaged down to 12.
        /// </summary>
        public static void RenderIteration(byte[,] source, byte[,] result, FractalCompressedImage image, float zoom)
        {
            int wRanges = image.Width / image.RangeSize;
            int hRanges = image.Height / image.RangeSize;
            int rangeSize = image.RangeSize;
            RangeData[,] data = image.Data;

            // Truncated, so a fractional zoom can round the block down, e.g. 6 × 0.75 = 4.5 → 4,
            // shrinking the written area.
            int zoomedRangeSize = (int)(rangeSize * zoom);
            byte[,] zoomedDomain = new byte[zoomedRangeSize, zoomedRangeSize];
            byte[,] zoomedRange = new byte[zoomedRangeSize, zoomedRangeSize];

            for (int y = 0; y < hRanges; y++)
            {
                for (int x = 0; x < wRanges; x++)
                {
                    RangeData range = data[y, x];
                    ImageProcessor.CopyScaledDownData(source, zoomedDomain, 
                        (int)(range.DomainX * zoom), (int)(range.DomainY * zoom));
                    ImageProcessor.ApplyTransform(zoomedDomain, zoomedRange, (TransformType)range.Transform);
                    // Passing the same array as source and result works here because the
                    // adjustment is per pixel.
                    ImageProcessor.ApplyContrastBrightness(zoomedRange, zoomedRange, range.S, range.O);
                    ImageProcessor.WriteData(result, zoomedRange, x * zoomedRangeSize, y * zoomedRangeSize);
                }
            }
        }
    }
}
