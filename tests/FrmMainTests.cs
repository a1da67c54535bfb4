/*
 * Drives FrmMain through its private fields and handlers by reflection, replaying what its
 * buttons, combo boxes and mouse handlers would do once a file dialog has returned. Helpers read
 * and write private instance fields, invoke private methods, and simulate a left click on the
 * picture box. Tests cover loading and cropping a bitmap, aborting compression on a worker thread,
 * and iterating, zooming and inspecting an opened compressed file.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using NUnit.Framework;

namespace FractalImageCompression.Tests
{
    // drives FrmMain as its event handlers do, past the file dialogs
    [TestFixture]
    public class FrmMainTests
    {
        /// <summary>
        /// Only private instance members are looked up; a misspelled name makes GetField or
        /// GetMethod return null, and the following call then throws.
        /// </summary>
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        private FrmMain form;
        private string tempFile;

        private object Get(string field)
        {
            return typeof(FrmMain).GetField(field, Private).GetValue(form);
        }

        private void Set(string field, object value)
        {
            typeof(FrmMain).GetField(field, Private).SetValue(form, value);
        }

        private object Call(string method, params object[] args)
        {
            return typeof(FrmMain).GetMethod(method, Private).Invoke(form, args);
        }

        private void Click(int x, int y)
        {
            // Handlers get a null sender and a single left click at the given picture box
            // coordinates.
            Call("pbImage_MouseClick", null, new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
        }

        [SetUp]
        public void SetUp()
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture; // as Program.Main
            form = new FrmMain();
            tempFile = Path.GetTempFileName();
        }

        [TearDown]
        public void TearDown()
        {
            form.Dispose();
            File.Delete(tempFile);
        }

        [Test]
        public void StartsWithItsEmbeddedArrows()
        {
            // The constructor alone must already have set an image on the arrow picture box.
            Assert.IsNotNull(((PictureBox)Get("pbArrow1")).Image);
        }

        [Test]
        public void LoadedPictureIsCroppedToRangeBlocksAndInspected()
        {
            // The colour channels stay in byte range: x * 3 reaches 207, y * 5 reaches 220, and
            // the product is taken modulo 256.
            Bitmap bmp = new Bitmap(70, 45, PixelFormat.Format24bppRgb);
            for (int y = 0; y < 45; y++)
                for (int x = 0; x < 70; x++)
                    bmp.SetPixel(x, y, Color.FromArgb(x * 3, y * 5, (x * y) % 256));
            bmp.Save(tempFile, ImageFormat.Png);

            // a file opened before, with 16 pixel range blocks, while the combo box shows 8
            Set("fractalCompImg", CompressorTests.Compress(CompressorTests.Picture(64, 64), 16, new Progress()));
            Call("prepareDecompress");

            // btnLoadImage_Click after its dialog
            Set("fractalCompImg", null);
            ((OpenFileDialog)Get("ofd")).FileName = tempFile;
            Set("bmpOriginal", Call("loadBitmapFromFile", tempFile));
            Set("state", GuiState.Compress);
            Call("applyGuiState");
            Call("prepareCompress");

            PictureBox pbImage = (PictureBox)Get("pbImage");
            // 70x45 is cropped to whole 8-pixel blocks, 64x40, showing the 16-pixel blocks of the
            // earlier file were not carried over.
            Assert.AreEqual(new Size(64, 40), pbImage.Image.Size);

            ((ComboBox)Get("cbRangeSize")).SelectedIndex = 4;
            ((ComboBox)Get("cbDomainSelection")).SelectedIndex = 0;
            Assert.AreEqual(16, Get("rangeBlockSize"));
            Assert.AreEqual(DomainSelection.EachEvenPixel, Get("domainSelection"));
            Assert.AreEqual(new Size(64, 32), pbImage.Image.Size);

            // With 16-pixel blocks the point (20, 20) lies in the range block whose corner is (16,
            // 16).
            Click(20, 20);
            RangeData rd = ((FractalCompressor)Get("compressor")).FindBestDomain(16, 16, DomainSelection.EachEvenPixel);
            Assert.AreEqual(new Point(rd.DomainX, rd.DomainY), Get("selectedDomain"));
            Assert.AreNotEqual("---", ((Label)Get("lblIsometry")).Text);
            Assert.AreNotEqual("---", ((Label)Get("lblDiff")).Text);
        }

        [Test]
        public void AbortedCompressionLeavesNoImageAndCompressWorksAgain()
        {
            Progress progress = new Progress();
            FractalCompressor compressor = new FractalCompressor(CompressorTests.Picture(128, 128), 4);
            compressor.initCaches();
            Set("compressor", compressor);
            Set("progress", progress);
            Set("domainSelection", DomainSelection.EachEvenPixel);

            // what escapes compress, but the abort itself, ends the program
            Exception escaped = null;
            // Binds the private compress method to this form so the thread runs it as the form
            // would.
            ThreadStart compress = (ThreadStart)Delegate.CreateDelegate(
                typeof(ThreadStart), form, typeof(FrmMain).GetMethod("compress", Private));
            Thread compressThread = new Thread(() =>
            {
                try { compress(); }
                catch (ThreadAbortException) { }
                catch (Exception e) { escaped = e; }
            });
            // A background thread cannot keep the test process alive if it fails to stop.
            compressThread.IsBackground = true;
            compressThread.Start();
            // Waits up to 1000 times 10 ms for the first finished block, so the abort lands in the
            // middle of compression rather than before it starts.
            for (int i = 0; i < 1000 && progress.Value == 0; i++)
                Thread.Sleep(10);
            compressThread.Abort();

            Assert.IsTrue(compressThread.Join(10000));
            Assert.IsNull(escaped);
            Assert.IsNull(Get("fractalCompImg"));

            // The old progress still holds the aborted run's count, so the second run gets a fresh
            // one and runs synchronously on the test thread.
            Set("progress", new Progress());
            Set("domainSelection", DomainSelection.EachDomainBlock);
            Call("compress");
            Assert.AreEqual(128, ((FractalCompressedImage)Get("fractalCompImg")).Width);
        }

        [Test]
        public void OpenedFileIsIteratedZoomedAndInspected()
        {
            byte[,] picture = CompressorTests.Picture(64, 48);
            FractalCompressedImage compressed = CompressorTests.Compress(picture, 8, new Progress());
            FractalCompressor.SaveImageToFile(tempFile, compressed, true);

            // btnLoadImage_Click after its dialog
            Set("fractalCompImg", Call("loadFciFromFile", tempFile));
            Set("state", GuiState.Decompress);
            Call("applyGuiState");
            Call("prepareDecompress");

            ((ComboBox)Get("cbInitialImage")).SelectedItem = InitialImage.White;
            // A white initial image fills the buffer with 255.
            Assert.AreEqual(255, ((byte[,])Get("initialImageBuff"))[5, 7]);

            ((ComboBox)Get("cbZoom")).SelectedIndex = 4;
            PictureBox pbImage = (PictureBox)Get("pbImage");
            Assert.AreEqual(new Size(128, 96), pbImage.Size);

            for (int i = 0; i < 12; i++)
                Call("btnIterate_Click", null, EventArgs.Empty);
            byte[,] shown = (byte[,])Get("initialImageBuff");
            // The buffer is at zoom size, so it is halved before comparing with the source
            // picture.
            Assert.Less(CompressorTests.MeanDifference(picture, ImageProcessor.ScaleDown(shown)), 6.0);

            // range block (3, 2) is at 2 * (24, 16) on the zoomed picture
            Click(49, 33);
            RangeData rd = compressed.Data[2, 3];
            Assert.AreEqual(new Point(rd.DomainX, rd.DomainY), Get("selectedDomain"));
            Assert.AreEqual(String.Format("s = {0:0.000};  o = {1:0}", rd.S, rd.O), ((Label)Get("lblLuminance")).Text);

            Call("pbImage_MouseMove", null, new MouseEventArgs(MouseButtons.None, 0, 49, 33, 0));
            // The cursor label shows the unscaled picture box coordinates followed by the block
            // column and row.
            Assert.AreEqual("[49; 33] [3; 2]", ((Label)Get("lblCursorCoords")).Text);

            // btnSaveCurrent_Click after its dialog
            pbImage.Image.Save(tempFile, ImageFormat.Png);
            using (Bitmap saved = new Bitmap(tempFile))
                Assert.AreEqual(shown[40, 60], saved.GetPixel(60, 40).R);
        }
    }
}
