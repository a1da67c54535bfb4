/*
 * Checks the compressor and image helpers on small synthetic gray pictures kept as byte arrays
 * indexed [y, x]. Pictures are compressed by a shared helper that builds a FractalCompressor,
 * calls initCaches and then Compress, and the result is checked through block search, saving and
 * loading, iterated decoding and refused files. Each test gets a fresh temporary path from SetUp,
 * and TearDown deletes it together with every file named after it.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Threading;
using NUnit.Framework;

namespace FractalImageCompression.Tests
{
    [TestFixture]
    public class CompressorTests
    {
        // a smooth gray picture, the kind fractal compression reproduces well
        internal static byte[,] Picture(int width, int height)
        {
            // Rows come first, so image[y, x] addresses column x of row y, the order every helper
            // and assertion below uses.
            byte[,] image = new byte[height, width];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    image[y, x] = (byte)(120 + 60 * Math.Sin(x / 9.0) + 50 * Math.Cos((x + 2 * y) / 13.0));
            return image;
        }

        /// <summary>
        /// Shared with FrmMainTests; the tests in both files call initCaches between construction
        /// and compression.
        /// </summary>
        internal static FractalCompressedImage Compress(byte[,] image, int rangeSize, Progress progress)
        {
            FractalCompressor compressor = new FractalCompressor(image, rangeSize);
            compressor.initCaches();
            return compressor.Compress(DomainSelection.EachRangeBlock, progress);
        }

        internal static double MeanDifference(byte[,] a, byte[,] b)
        {
            double sum = 0;
            for (int y = 0; y < a.GetLength(0); y++)
                for (int x = 0; x < a.GetLength(1); x++)
                    sum += Math.Abs(a[y, x] - b[y, x]);
            // a.Length counts every element of the two-dimensional array, so this is the mean
            // absolute error per pixel; b must be at least as large as a.
            return sum / a.Length;
        }

        private string tempFile;

        [SetUp]
        public void SetUp()
        {
            // Fixes the culture so the text file format and the label strings do not depend on the
            // machine's number settings.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            tempFile = Path.GetTempFileName();
        }

        [TearDown]
        public void TearDown()
        {
            // The prefix match also removes the extra files a test names after the temp file, such
            // as the .fci and .txt copies in BadFilesAreRefusedWithTheirOwnMessage.
            foreach (string file in Directory.GetFiles(Path.GetDirectoryName(tempFile), Path.GetFileName(tempFile) + "*"))
                File.Delete(file);
        }

        [Test]
        public void LoadedPictureIsConvertedToGrayLevels()
        {
            Bitmap bmp = new Bitmap(4, 1, PixelFormat.Format24bppRgb);
            bmp.SetPixel(0, 0, Color.FromArgb(255, 0, 0));
            bmp.SetPixel(1, 0, Color.FromArgb(0, 255, 0));
            bmp.SetPixel(2, 0, Color.FromArgb(0, 0, 255));
            bmp.SetPixel(3, 0, Color.FromArgb(0, 0, 0));

            Bitmap gray = ImageProcessor.To8bppGrayscale(bmp);
            byte[,] data = new byte[1, 4];
            ImageProcessor.ImageToData(gray, data);

            Assert.AreEqual(PixelFormat.Format8bppIndexed, gray.PixelFormat);
            // Pure red, green and blue map to different gray levels, with green counting most and
            // blue least; black stays 0.
            Assert.AreEqual(new byte[,] { { 76, 150, 28, 0 } }, data);
            // Samples entry 100 of the grayscale palette, which must hold gray 100 itself so that
            // a pixel's index is its gray level.
            Assert.AreEqual(Color.FromArgb(100, 100, 100).ToArgb(), gray.Palette.Entries[100].ToArgb());
        }

        [Test]
        public void FindBestDomainFindsTheDomainARangeWasMadeFrom()
        {
            const int rangeSize = 4;
            Random random = new Random(1);
            byte[,] image = new byte[32, 32];
            for (int y = 0; y < 32; y++)
                for (int x = 0; x < 32; x++)
                    image[y, x] = (byte)random.Next(256);

            // range block at (24, 20) := domain at (8, 12), reduced, rotated 90 cw, s = 0.5, o = 20
            byte[,] domain = new byte[2 * rangeSize, 2 * rangeSize];
            // The 8x8 domain covers x 8 to 15 and y 12 to 19, so writing the range block at x 24
            // to 27, y 20 to 23 leaves the source of the match unchanged.
            ImageProcessor.CopyData(image, domain, 8, 12);
            byte[,] range = new byte[rangeSize, rangeSize];
            ImageProcessor.ApplyTransform(ImageProcessor.ScaleDown(domain), range, TransformType.Rotate90Cw);
            ImageProcessor.ApplyContrastBrightness(range, range, 0.5f, 20);
            ImageProcessor.WriteData(image, range, 24, 20);

            FractalCompressor compressor = new FractalCompressor(image, rangeSize);
            compressor.initCaches();
            RangeData rd = compressor.FindBestDomain(24, 20, DomainSelection.EachRangeBlock);

            Assert.AreEqual(8, rd.DomainX);
            Assert.AreEqual(12, rd.DomainY);
            Assert.AreEqual((byte)TransformType.Rotate90Cw, rd.Transform);
            // With random surroundings only the planted domain fits, so the remaining error comes
            // from rounding alone.
            Assert.Less(compressor.LastWinnerBadness, 0.5);

            // what the previews show: reduction, transform, luminance
            ImageProcessor.CopyData(compressor.SourceImage, domain, rd.DomainX, rd.DomainY);
            byte[,] reduced = ImageProcessor.ScaleDown(domain);
            byte[,] transformed = new byte[rangeSize, rangeSize];
            ImageProcessor.ApplyTransform(reduced, transformed, (TransformType)rd.Transform);
            // Reuses reduced as the output buffer; a tolerance of 1 allows for rounding, since s =
            // 0.5 turns odd gray levels into halves.
            ImageProcessor.ApplyContrastBrightness(transformed, reduced, rd.S, rd.O);
            for (int y = 0; y < rangeSize; y++)
                for (int x = 0; x < rangeSize; x++)
                    Assert.LessOrEqual(Math.Abs(reduced[y, x] - range[y, x]), 1);
        }

        [Test]
        public void FlatDomainsGetZeroContrastAndTheRangeMean()
        {
            byte[,] image = new byte[16, 16];
            for (int y = 0; y < 16; y++)
                for (int x = 0; x < 16; x++)
                    image[y, x] = 77;

            FractalCompressor compressor = new FractalCompressor(image, 4);
            compressor.initCaches();
            // Every domain in a flat image has zero variance, so no contrast can be fitted and the
            // offset alone must carry the range mean of 77, leaving no error.
            RangeData rd = compressor.FindBestDomain(4, 8, DomainSelection.EachEvenPixel);

            Assert.AreEqual(0f, rd.S);
            Assert.AreEqual(77, rd.O);
            Assert.AreEqual(0.0, compressor.LastWinnerBadness, 1e-9);
        }

        [Test]
        public void CompressedImageSurvivesSavingAndLoadingInBothFormats()
        {
            byte[,] image = Picture(64, 48);
            Progress progress = new Progress();
            FractalCompressedImage compressed = Compress(image, 8, progress);

            // 64x48 pixels in 8-pixel blocks make 8 columns by 6 rows, so 48 range blocks, each
            // counted once and marked done in CompletedMap.
            Assert.AreEqual(48, progress.Maximum);
            Assert.AreEqual(48, progress.Value);
            foreach (bool done in progress.CompletedMap)
                Assert.IsTrue(done);

            foreach (bool binary in new bool[] { true, false })
            {
                FractalCompressor.SaveImageToFile(tempFile, compressed, binary);
                FractalCompressedImage loaded = FractalCompressor.LoadImageFromFile(tempFile);

                Assert.AreEqual(64, loaded.Width);
                Assert.AreEqual(48, loaded.Height);
                Assert.AreEqual(8, loaded.RangeSize);
                // Data is indexed [row, column], so y runs over the 6 block rows and x over the 8
                // block columns.
                for (int y = 0; y < 6; y++)
                    for (int x = 0; x < 8; x++)
                        Assert.IsTrue(compressed.Data[y, x].IsEqualTo(loaded.Data[y, x]), "binary " + binary + " at " + x + "," + y);
            }
        }

        [Test]
        public void BinaryFormatKeepsSignsAndEveryTransform()
        {
            FractalCompressedImage image = new FractalCompressedImage();
            image.Width = 16;
            image.Height = 8;
            image.RangeSize = 4;
            image.Data = new RangeData[2, 4];
            for (int i = 0; i < 8; i++)
            {
                RangeData rd = new RangeData();
                // DomainX goes past 255 to show coordinates are not cut to a byte, and Transform
                // runs 0 to 7.
                rd.DomainX = (ushort)(300 + i);
                rd.DomainY = (ushort)(2 * i);
                rd.Transform = (byte)i;
                rd.S = (i % 2 == 0) ? -0.75f : 1f;
                // Blocks 0, 3 and 6 get the offset -255, the others 200 - i; S alternates between
                // -0.75 and 1.
                rd.O = (short)((i % 3 == 0) ? -255 : 200 - i);
                image.Data[i / 4, i % 4] = rd;
            }

            FractalCompressor.SaveImageToFile(tempFile, image, true);
            FractalCompressedImage loaded = FractalCompressor.LoadImageFromFile(tempFile);

            // The expected size is 16 bytes before the blocks plus 7 bytes for each of the 8
            // blocks, 72 in all.
            Assert.AreEqual(16 + 8 * 7, new FileInfo(tempFile).Length);
            for (int i = 0; i < 8; i++)
                Assert.IsTrue(image.Data[i / 4, i % 4].IsEqualTo(loaded.Data[i / 4, i % 4]), "block " + i);
        }

        [Test]
        public void IterationsComeCloseToTheCompressedPicture()
        {
            byte[,] image = Picture(64, 48);
            FractalCompressedImage compressed = Compress(image, 4, new Progress());

            foreach (int zoom in new int[] { 1, 2 })
            {
                // The compressed data describes a 64x48 picture; at zoom 2 the buffers are 128x96.
                byte[,] current = new byte[48 * zoom, 64 * zoom];
                byte[,] next = new byte[48 * zoom, 64 * zoom];
                for (int i = 0; i < 12; i++)
                {
                    // Each pass reads current and writes next, and the swap makes the new picture
                    // the input of the following pass, so 12 passes start from an all-zero
                    // picture.
                    FractalCompressor.RenderIteration(current, next, compressed, zoom);
                    byte[,] tmp = next;
                    next = current;
                    current = tmp;
                }

                // The zoomed result is halved back to 64x48 so it can be compared pixel by pixel
                // with the original.
                byte[,] rendered = zoom == 1 ? current : ImageProcessor.ScaleDown(current);
                Assert.Less(MeanDifference(image, rendered), 4.0, "zoom " + zoom);
            }
        }

        [Test]
        public void ContrastAndBrightnessAreClampedToGrayLevels()
        {
            byte[,] source = { { 200, 10 }, { 0, 255 } };
            byte[,] result = new byte[2, 2];

            // With s = 1 and o = 100: 200 and 255 would become 300 and 355 and are clamped to 255,
            // while 10 and 0 become 110 and 100.
            ImageProcessor.ApplyContrastBrightness(source, result, 1f, 100);
            Assert.AreEqual(new byte[,] { { 255, 110 }, { 100, 255 } }, result);

            // With s = -1 and o = 20: 200 and 255 would give -180 and -235 and are clamped to 0,
            // while 10 gives 10 and 0 gives 20.
            ImageProcessor.ApplyContrastBrightness(source, result, -1f, 20);
            Assert.AreEqual(new byte[,] { { 0, 10 }, { 20, 0 } }, result);
        }

        [Test]
        public void BadFilesAreRefusedWithTheirOwnMessage()
        {
            File.WriteAllText(tempFile, "not a fractal image");
            Assert.AreEqual("Invalid file format.",
                Assert.Throws<Exception>(() => FractalCompressor.LoadImageFromFile(tempFile)).Message);

            FractalCompressedImage compressed = Compress(Picture(32, 16), 8, new Progress());
            // LoadImageFromFile leaves a refused file open: each case has a file of its own
            string truncated = tempFile + ".fci";
            FractalCompressor.SaveImageToFile(truncated, compressed, true);
            byte[] bytes = File.ReadAllBytes(truncated);
            // Cutting 3 bytes leaves the last block incomplete while the header still promises it.
            Array.Resize(ref bytes, bytes.Length - 3);
            File.WriteAllBytes(truncated, bytes);
            Assert.AreEqual("Excpected more data in file.",
                Assert.Throws<Exception>(() => FractalCompressor.LoadImageFromFile(truncated)).Message);

            string text = tempFile + ".txt";
            FractalCompressor.SaveImageToFile(text, compressed, false);
            string[] lines = File.ReadAllLines(text);
            // lines[4] is the fifth line, which the message counts from one; its fourth field is
            // not a number.
            lines[4] = "1 2 3 x 5";
            File.WriteAllLines(text, lines);
            Assert.AreEqual("Invalid file format. Excpected 5 numbers divided by space on line 5.",
                Assert.Throws<Exception>(() => FractalCompressor.LoadImageFromFile(text)).Message);
        }
    }
}
