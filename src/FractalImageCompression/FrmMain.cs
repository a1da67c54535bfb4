/*
 * Main window that lets a user compress a grayscale image into the fractal code, then inspect or
 * decode such a code step by step. Loading a bitmap crops it to the block grid and builds a
 * FractalCompressor (Compress mode). Loading a .fci or .txt file reads the code and sets up two
 * image buffers for iteration (Decompress mode). The state field decides which panels show, and
 * applyGuiState follows each change of it. Compression runs on a background thread and reports
 * through a shared Progress object that a timer polls; clicking a block shows the domain,
 * reduction, orientation, luminance and difference images for it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Drawing.Imaging;

namespace FractalImageCompression
{
    public class FrmMain : Form
    {
        /// <summary>
        /// Default extension the save dialog uses when compressing.
        /// </summary>
        private const string fciExt = "fci";

        /// <summary>
        /// Uncropped 8bpp grayscale form of the loaded bitmap; null unless a bitmap was loaded.
        /// </summary>
        private Bitmap bmpOriginal;
        /// <summary>
        /// User-loaded bitmap used by the Custom starting image.
        /// </summary>
        private Bitmap bmpDecompressInitial;
        /// <summary>
        /// Byte length of the loaded file, used for the "O" compression ratio.
        /// </summary>
        private long originalSize;
        /// <summary>
        /// Shared with the compressing thread; it exists only between btnCompress_Click and
        /// compressEnded.
        /// </summary>
        private Progress progress;
        private bool drawGrid;
        private bool drawMouse;
        /// <summary>
        /// Block side in source pixels; −1 until a size is read or a code is loaded.
        /// </summary>
        private int rangeBlockSize = -1;
        /// <summary>
        /// Top-left source pixel of the clicked block; X = −1 alone marks nothing selected, which
        /// is all the paint and findDomain checks need.
        /// </summary>
        private Point selectedRange = new Point(-1, -1);
        /// <summary>
        /// Top-left source pixel of the matching domain block, whose side is twice the block side.
        /// </summary>
        private Point selectedDomain = new Point(-1, -1);
        /// <summary>
        /// Last mouse position in display pixels, used for the hover frame.
        /// </summary>
        private Point mousePosition = new Point(-1, -1);
        /// <summary>
        /// Display scale for Decompress mode; applyGuiState resets it to 1.0 in every other mode.
        /// </summary>
        private float decompressZoom = 1.0f;

        /// <summary>
        /// Scratch buffers for the preview pipeline: one block, and one domain of twice its side,
        /// both at display zoom.
        /// </summary>
        private byte[,] rangeSizeBuff;
        private byte[,] domainSizeBuff;
        /// <summary>
        /// The two buffers decoding alternates between: initialImageBuff always holds the image
        /// currently shown, and imageBuff receives the next iteration.
        /// </summary>
        private byte[,] initialImageBuff;
        private byte[,] imageBuff;

        /// <summary>
        /// Cast from the combo index, so the combo's item order must match the enum's.
        /// </summary>
        private DomainSelection domainSelection;
        private FractalCompressor compressor;
        private FractalCompressedImage fractalCompImg;
        private GuiState state;
        private Thread compressThread;

        /// <summary>
        /// Setting SelectedIndex also raises the matching handler; before any image is loaded those
        /// handlers return early. The explicit calls apply the initial state, and prepareCompress
        /// reads the size even without a bitmap, giving rangeBlockSize its first value. The initial
        /// choices are the Black start image, block size 8, "range block" selection and zoom 1.0.
        /// </summary>
        public FrmMain()
        {
            InitializeComponent();

            createPreviewBitmap(pbDomain);
            createPreviewBitmap(pbIsometry);
            createPreviewBitmap(pbLuminance);
            createPreviewBitmap(pbReduction);
            createPreviewBitmap(pbRange);
            createPreviewBitmap(pbDiff);

            foreach (InitialImage ii in Enum.GetValues(typeof(InitialImage)))
                cbInitialImage.Items.Add(ii);
            cbInitialImage.SelectedIndex = 1;

            cbRangeSize.SelectedIndex = 2;
            cbRangeSize_SelectedIndexChanged(null, null);

            cbDomainSelection.SelectedIndex = 1;
            cbDomainSelection_SelectedIndexChanged(null, null);

            chbGrid_CheckedChanged(null, null);

            cbZoom.SelectedIndex = 2;

            pbImage.Visible = false;
            pnlCompress.Visible = false;
            pnlDecompress.Visible = false;
        }

        /// <summary>
        /// Shows the panels for the current state and resets the selection and zoom; in Decompress
        /// mode it reads the zoom from its combo. prepareCompress and prepareDecompress size their
        /// buffers from that zoom, so they run after it.
        /// </summary>
        private void applyGuiState()
        {
            pnlMainControls.Enabled = (state != GuiState.Locked);
            pnlVisual.Visible = (state == GuiState.Compress || state == GuiState.Decompress);
            pnlCompress.Visible = (state == GuiState.Compress);
            pnlDecompress.Visible = (state == GuiState.Decompress);
            btnAbort.Visible = (state == GuiState.Locked);
            pbProgress.Visible = (state == GuiState.Locked);

            selectedRange.X = -1;
            selectedDomain.X = -1;
            decompressZoom = 1.0f;

            switch (state)
            {
                case GuiState.Compress:
                    clearPreviews();
                    clearLabels();
                    pbImage.Visible = true;
                    btnSaveCurrent.Enabled = true;
                    break;
                case GuiState.Decompress:
                    clearPreviews();
                    clearLabels();
                    pbImage.Visible = true;
                    decompressZoom = float.Parse(cbZoom.Text);
                    btnSaveCurrent.Enabled = true;
                    break;
                case GuiState.Locked:
                    pbImage.Visible = true;
                    btnSaveCurrent.Enabled = false;
                    break;
                default:
                    pbImage.Visible = false;
                    btnSaveCurrent.Enabled = false;
                    break;
            }
            pbImage.Invalidate();
        }

        private void clearLabels()
        {
            lblDiff.Text = "---";
            lblIsometry.Text = "---";
            lblLuminance.Text = "---";
        }

        /// <summary>
        /// Returns an 8bpp grayscale copy, or null after showing the error. Any other pixel format
        /// is first drawn onto a white 24bpp canvas, so transparent areas turn white, because
        /// To8bppGrayscale reads exactly three bytes per pixel.
        /// </summary>
        private Bitmap loadBitmapFromFile(string path)
        {
            try
            {
                Image img = Image.FromFile(path);

                if (img == null)
                    throw new Exception("Failed to load image");

                Bitmap bmp = (Bitmap)img;

                if (bmp.PixelFormat != PixelFormat.Format24bppRgb)
                {
                    Bitmap bmp2 = new Bitmap(bmp.Width, bmp.Height, PixelFormat.Format24bppRgb);
                    bmp2.SetResolution(bmp.HorizontalResolution, bmp.VerticalResolution);
                    using (Graphics g = Graphics.FromImage(bmp2))
                    {
                        g.Clear(Color.White);
                        g.DrawImageUnscaled(bmp, 0, 0);
                    }
                    bmp.Dispose();
                    bmp = bmp2;
                }

                return ImageProcessor.To8bppGrayscale(bmp);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Failded to load image from file", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }
        }

        /// <summary>
        /// Turns any format error from LoadImageFromFile into a message box and a null result.
        /// </summary>
        private FractalCompressedImage loadFciFromFile(string path)
        {
            try
            {
                return FractalCompressor.LoadImageFromFile(path);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Failded to load image from file", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }
        }

        /// <summary>
        /// Writes the chosen starting pattern into initialImageBuff and shows it; it does nothing
        /// before a code is loaded. The loops use pbImage's size, which prepareDecompress made
        /// equal to the buffer size.
        /// </summary>
        private void fillInitialImage()
        {
            if (fractalCompImg == null)
                return;

            InitialImage mode = (InitialImage)cbInitialImage.SelectedItem;
            int w = pbImage.Width, h = pbImage.Height;

            switch (mode)
            {
                case InitialImage.Custom:
                    if (bmpDecompressInitial == null)
                        return;
                    ImageProcessor.ImageToData(bmpDecompressInitial, initialImageBuff);
                    break;
                case InitialImage.Black:
                    for (int i = 0; i < h; i++)
                        for (int j = 0; j < w; j++)
                            initialImageBuff[i, j] = 0;
                    break;
                case InitialImage.White:
                    for (int i = 0; i < h; i++)
                        for (int j = 0; j < w; j++)
                            initialImageBuff[i, j] = 255;
                    break;
                // Single-pixel checkerboard, black where row + column is even.
                case InitialImage.BlackWhiteRaster:
                    for (int i = 0; i < h; i++)
                        for (int j = 0; j < w; j++)
                            initialImageBuff[i, j] = ((i + j) % 2 == 0) ? (byte)0 : (byte)255;
                    break;
                // 4×4 checkerboard, black where the row cell and column cell parities differ: (0,
                // 0) and (5, 5) are white, (0, 4) is black.
                case InitialImage.BlackWhiteRaster4:
                    for (int i = 0; i < h; i++)
                        for (int j = 0; j < w; j++)
                            initialImageBuff[i, j] = (((i / 4) % 2 == 0) ^ ((j / 4) % 2 == 0)) ? (byte)0 : (byte)255;
                    break;
                // Diagonal stripes 4 pixels wide along i + j: sums 0–3 are black, 4–7 white, and
                // so on.
                case InitialImage.BlackWhiteStripes4:
                    for (int i = 0; i < h; i++)
                        for (int j = 0; j < w; j++)
                            initialImageBuff[i, j] = (((i + j) / 4) % 2 == 0) ? (byte)0 : (byte)255;
                    break;
                // A 2×2 black dot in the top-left corner of every 4×4 cell, white elsewhere.
                case InitialImage.BlackDots2:
                    for (int i = 0; i < h; i++)
                        for (int j = 0; j < w; j++)
                            initialImageBuff[i, j] = (((j % 4 == 0) || (j % 4 == 1)) && ((i % 4 == 0) || (i % 4 == 1))) ? (byte)0 : (byte)255;
                    break;
            }

            ImageProcessor.DrawDataToImage(initialImageBuff, 0, 0, pbImage.Width, pbImage.Height, (Bitmap)pbImage.Image);
            pbImage.Invalidate();
        }

        /// <summary>
        /// Crops the grayscale original down to whole blocks, shows it, builds the compressor and
        /// its caches, and updates the size estimates. The image needs at least two blocks each
        /// way, since one domain covers 2×2 blocks; otherwise the block size steps down, and that
        /// change event calls this method again. E.g. a 20×30 image at size 16 fails (16 &lt; 32),
        /// then fails at 12 (12 &lt; 24), and succeeds at 8 as 16×24.
        /// </summary>
        private unsafe void prepareCompress()
        {
            rangeBlockSize = int.Parse(cbRangeSize.Text);
            if (bmpOriginal == null)
                return;

            int w = (bmpOriginal.Width / rangeBlockSize) * rangeBlockSize;
            int h = (bmpOriginal.Height / rangeBlockSize) * rangeBlockSize;

            if ((w < 2 * rangeBlockSize) || (h < 2 * rangeBlockSize))
            {
                // At the smallest size there is nothing left to try, so the image is dropped.
                if (cbRangeSize.SelectedIndex == 0)
                {
                    bmpOriginal.Dispose();
                    bmpOriginal = null;
                    state = GuiState.None;
                    applyGuiState();
                    MessageBox.Show(this, "Image is too small", "Image is too small", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                    cbRangeSize.SelectedIndex--;
                return;
            }

            Bitmap bmp = new Bitmap(w, h, PixelFormat.Format8bppIndexed);
            ImageProcessor.SetGrayscalePalette(bmp);

            // Both bitmaps are 8bpp indexed, so each byte is a gray level and can be copied
            // straight across.
            BitmapData data0 = bmpOriginal.LockBits(new Rectangle(0, 0, bmpOriginal.Width, bmpOriginal.Height),
                ImageLockMode.ReadOnly, PixelFormat.Format8bppIndexed);
            BitmapData data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height),
                ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
            byte[,] grayscaleTrun = new byte[h, w];
            for (int i = 0; i < h; i++)
            {
                byte* p0 = (byte*)data0.Scan0 + i * data0.Stride;
                byte* p = (byte*)data.Scan0 + i * data.Stride;
                for (int j = 0; j < w; j++, p0++, p++)
                {
                    *p = *p0;
                    grayscaleTrun[i, j] = *p0;
                }
            }
            bmpOriginal.UnlockBits(data0);
            bmp.UnlockBits(data);

            if (pbImage.Image != null)
                pbImage.Image.Dispose();
            pbImage.Image = bmp;
            pbImage.Size = bmp.Size;
            pbImage.Invalidate();

            compressor = new FractalCompressor(grayscaleTrun, rangeBlockSize);
            // The live search in findDomain needs the caches, so they are built here rather than
            // at compression time.
            compressor.initCaches();

            // Preview buffers at source scale, since zoom is 1.0 in Compress mode.
            rangeSizeBuff = new byte[rangeBlockSize, rangeBlockSize];
            domainSizeBuff = new byte[rangeBlockSize * 2, rangeBlockSize * 2];

            // Estimates the binary payload only, 7 bytes per block, without the 16-byte header;
            // "N" assumes one byte per pixel plus 8. E.g. 256×256 with block 8 gives 1024 blocks,
            // i.e. 7168 bytes against 65544, a ratio of about 9.1.
            long resultSize = ((bmpOriginal.Width / rangeBlockSize) * (bmpOriginal.Height / rangeBlockSize)) * 7;
            long nativeSize = bmpOriginal.Width * bmpOriginal.Height + 8;

            lblResultSize.Text = getSizeString(resultSize);
            lblNativeSize.Text = getSizeString(nativeSize);
            lblRatio.Text = String.Format("O: {0:0.0}\nN: {1:0.0}", originalSize / (float)resultSize, nativeSize / (float)resultSize);
        }

        /// <summary>
        /// Sizes the display and both iteration buffers to the code's pixel size times the zoom,
        /// e.g. 256×256 at zoom 1.5 → 384×384, then restarts decoding from the selected starting
        /// image, discarding earlier iterations.
        /// </summary>
        private void prepareDecompress()
        {
            if (fractalCompImg == null)
                return;

            rangeBlockSize = fractalCompImg.RangeSize;
            rangeSizeBuff = new byte[(int)(rangeBlockSize * decompressZoom), (int)(rangeBlockSize * decompressZoom)];
            domainSizeBuff = new byte[(int)(rangeBlockSize * decompressZoom) * 2, (int)(rangeBlockSize * decompressZoom) * 2];

            pbImage.Width = (int)(fractalCompImg.Width * decompressZoom);
            pbImage.Height = (int)(fractalCompImg.Height * decompressZoom);
            pbImage.Image = new Bitmap(pbImage.Width, pbImage.Height, PixelFormat.Format8bppIndexed);
            ImageProcessor.SetGrayscalePalette((Bitmap)pbImage.Image);

            imageBuff = new byte[pbImage.Height, pbImage.Width];
            initialImageBuff = new byte[pbImage.Height, pbImage.Width];

            fillInitialImage();
        }

        /// <summary>
        /// The bitmap fills only the area inside the padding, so the control's back colour shows as
        /// a frame; the paint handler reuses that colour for the matching selection rectangle.
        /// </summary>
        private void createPreviewBitmap(PictureBox pb)
        {
            if (pb.Image != null)
                pb.Image.Dispose();
            pb.Image = new Bitmap(pb.Width - pb.Padding.Left - pb.Padding.Right, pb.Height - pb.Padding.Top - pb.Padding.Bottom,
                System.Drawing.Imaging.PixelFormat.Format8bppIndexed);
            ImageProcessor.SetGrayscalePalette((Bitmap)pb.Image);
        }

        /// <summary>
        /// Fills the preview pipeline for the selected block. In Decompress mode it shows the
        /// stored mapping against the image currently being iterated, at zoomed coordinates. In
        /// Compress mode it runs a fresh search on the UI thread and shows that search's error.
        /// </summary>
        private void findDomain()
        {
            if (selectedRange.X < 0 || selectedRange.Y < 0)
                return;

            RangeData rd;
            if (state == GuiState.Decompress)
            {
                // selectedRange is in source pixels, so dividing by the block size gives the block
                // index.
                rd = fractalCompImg.Data[selectedRange.Y / rangeBlockSize, selectedRange.X / rangeBlockSize];
                selectedDomain.X = rd.DomainX;
                selectedDomain.Y = rd.DomainY;

                ImageProcessor.CopyData(initialImageBuff, rangeSizeBuff, (int)(selectedRange.X * decompressZoom), (int)(selectedRange.Y * decompressZoom));
                ImageProcessor.CopyData(initialImageBuff, domainSizeBuff, (int)(selectedDomain.X * decompressZoom), (int)(selectedDomain.Y * decompressZoom));

                lblDiff.Text = "---";
            }
            else
            {
                rd = compressor.FindBestDomain(selectedRange.X, selectedRange.Y, domainSelection);
                selectedDomain.X = rd.DomainX;
                selectedDomain.Y = rd.DomainY;

                ImageProcessor.CopyData(compressor.SourceImage, rangeSizeBuff, selectedRange.X, selectedRange.Y);
                ImageProcessor.CopyData(compressor.SourceImage, domainSizeBuff, selectedDomain.X, selectedDomain.Y);

                lblDiff.Text = String.Format("{0:0}", compressor.LastWinnerBadness);
            }

            showRangeDomainVisualizations(rangeSizeBuff, domainSizeBuff, rd);
        }

        private string transformTypeToString(TransformType tt)
        {
            switch (tt)
            {
                case TransformType.Identity:
                    return "identity";
                case TransformType.Rotate90Cw:
                    return "rotation 90 cw";
                case TransformType.Rotate90Ccw:
                    return "rotation 90 ccw";
                case TransformType.Rotate180:
                    return "rotation 180";
                case TransformType.FlipHoriz:
                    return "flip horizontally";
                case TransformType.FlipVert:
                    return "flip vertically";
                case TransformType.SymetryPrimaryDiag:
                    return "primary diag. symetry";
                case TransformType.SymetrySecondaryDiag:
                    return "seconary diag. symetry";
                default:
                    return "??";
            }
        }

        private void clearPreviews()
        {
            ImageProcessor.ClearImage((Bitmap)pbDomain.Image);
            ImageProcessor.ClearImage((Bitmap)pbIsometry.Image);
            ImageProcessor.ClearImage((Bitmap)pbLuminance.Image);
            ImageProcessor.ClearImage((Bitmap)pbReduction.Image);
            ImageProcessor.ClearImage((Bitmap)pbRange.Image);
            ImageProcessor.ClearImage((Bitmap)pbDiff.Image);

            pbDomain.Invalidate();
            pbIsometry.Invalidate();
            pbLuminance.Invalidate();
            pbReduction.Invalidate();
            pbRange.Invalidate();
            pbDiff.Invalidate();
        }

        /// <summary>
        /// Runs on compressThread. Any exception, an abort included, stops before the assignment,
        /// so fractalCompImg stays null and compressEnded saves nothing.
        /// </summary>
        private void compress()
        {
            try
            {
                fractalCompImg = compressor.Compress(domainSelection, progress);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Called from the timer once the thread has ended. state changes before progress is
        /// cleared, so a later paint no longer takes the Locked branch that reads progress.
        /// sfd.FileName still holds the path chosen in btnCompress_Click, because the save button
        /// is disabled while Locked.
        /// </summary>
        private void compressEnded()
        {
            if (fractalCompImg != null)
            {
                FractalCompressor.SaveImageToFile(sfd.FileName, fractalCompImg, !chbSaveAsText.Checked);
            }

            tmrRefreshProgress.Stop();
            state = GuiState.Compress;
            applyGuiState();
            progress = null;
        }

        /// <summary>
        /// Switches unit once the value reaches 1000 but divides by 1024, e.g. 1500 → "1.5 kB" and
        /// 999 → "999.0 b".
        /// </summary>
        private string getSizeString(long size)
        {
            float fsize = size;
            string unit = "b";
            if (fsize >= 1000.0f)
            {
                fsize /= 1024.0f;
                unit = "kB";

                if (fsize >= 1000.0f)
                {
                    fsize /= 1024.0f;
                    unit = "MB";
                }
            }

            return String.Format("{0:0.0} {1}", fsize, unit);
        }

        /// <summary>
        /// Draws the steps for one block into the six previews: the range block, the full domain,
        /// its 2:1 reduction, the reduction under the stored orientation, the result after S and O,
        /// and its difference from the range block, where mid-gray means equal. The domain variable
        /// is reused as scratch after the reduction, so the order of the calls matters.
        /// </summary>
        private void showRangeDomainVisualizations(byte[,] range, byte[,] domain, RangeData rd)
        {
            // The range buffer is square, so its row count gives the side.
            int w = range.GetLength(0);

            ImageProcessor.DrawDataToImage(range, 0, 0, w, w, (Bitmap)pbRange.Image);
            ImageProcessor.DrawDataToImage(domain, 0, 0, w * 2, w * 2, (Bitmap)pbDomain.Image);

            domain = ImageProcessor.ScaleDown(domain);
            ImageProcessor.DrawDataToImage(domain, 0, 0, w, w, (Bitmap)pbReduction.Image);

            byte[,] transformed = new byte[w, w];
            ImageProcessor.ApplyTransform(domain, transformed, (TransformType)rd.Transform);
            ImageProcessor.DrawDataToImage(transformed, 0, 0, w, w, (Bitmap)pbIsometry.Image);

            ImageProcessor.ApplyContrastBrightness(transformed, domain, rd.S, rd.O);
            ImageProcessor.DrawDataToImage(domain, 0, 0, w, w, (Bitmap)pbLuminance.Image);

            ImageProcessor.CountDifferenceImage(range, domain, domain);
            ImageProcessor.DrawDataToImage(domain, 0, 0, w, w, (Bitmap)pbDiff.Image);

            pbRange.Invalidate();
            pbDomain.Invalidate();
            pbReduction.Invalidate();
            pbIsometry.Invalidate();
            lblIsometry.Text = transformTypeToString((TransformType)rd.Transform);
            pbLuminance.Invalidate();
            lblLuminance.Text = String.Format("s = {0:0.000};  o = {1:0}", rd.S, rd.O);
            pbDiff.Invalidate();
        }

        /// <summary>
        /// Drops everything tied to the previous image, then picks the mode by file extension. In
        /// both branches applyGuiState runs before the prepare call, because it resets the zoom and
        /// selection those calls depend on.
        /// </summary>
        private void btnLoadImage_Click(object sender, EventArgs e)
        {
            if (ofd.ShowDialog(this) != DialogResult.OK)
                return;

            imageBuff = null;
            initialImageBuff = null;
            rangeSizeBuff = null;
            domainSizeBuff = null;
            compressor = null;
            fractalCompImg = null;

            if (bmpOriginal != null)
            {
                bmpOriginal.Dispose();
                bmpOriginal = null;
            }

            if (pbImage.Image != null)
            {
                pbImage.Image.Dispose();
                pbImage.Image = null;
            }

            // .fci and .txt files are read as fractal codes; any other extension is read as a
            // bitmap.
            if (ofd.FileName.EndsWith(".fci") || ofd.FileName.EndsWith(".txt"))
            {
                fractalCompImg = loadFciFromFile(ofd.FileName);
                if (fractalCompImg == null)
                {
                    state = GuiState.None;
                    applyGuiState();
                    return;
                }
                state = GuiState.Decompress;
                applyGuiState();

                prepareDecompress();
            }
            else
            {
                bmpOriginal = loadBitmapFromFile(ofd.FileName);

                if (bmpOriginal == null)
                {
                    state = GuiState.None;
                    applyGuiState();
                    return;
                }
                state = GuiState.Compress;

                FileInfo finfo = new FileInfo(ofd.FileName);
                originalSize = finfo.Length;

                applyGuiState();
                prepareCompress();

                lblOriginalSize.Text = getSizeString(originalSize);
            }
        }

        /// <summary>
        /// Rebuilds the compressor for the new block size; prepareCompress returns early when no
        /// bitmap is loaded.
        /// </summary>
        private void cbRangeSize_SelectedIndexChanged(object sender, EventArgs e)
        {
            applyGuiState();
            prepareCompress();
        }

        private void cbDomainSelection_SelectedIndexChanged(object sender, EventArgs e)
        {
            applyGuiState();
            domainSelection = (DomainSelection)cbDomainSelection.SelectedIndex;
        }

        private void chbGrid_CheckedChanged(object sender, EventArgs e)
        {
            drawGrid = chbGrid.Checked;
            pbImage.Invalidate();
        }

        /// <summary>
        /// Snaps the click to the block grid in source pixels; e.g. at zoom 2 with block 8, x = 37
        /// → 18 → 16.
        /// </summary>
        private void pbImage_MouseClick(object sender, MouseEventArgs e)
        {
            if (state == GuiState.Locked)
                return;
            selectedRange.X = ((int)(e.X / decompressZoom)) / rangeBlockSize * rangeBlockSize;
            selectedRange.Y = ((int)(e.Y / decompressZoom)) / rangeBlockSize * rangeBlockSize;
            findDomain();
            pbImage.Invalidate();
        }

        /// <summary>
        /// While Locked, tints each finished block from progress.CompletedMap. Otherwise it draws
        /// the grid, the hover frame, and the selected range and domain frames, converting source
        /// coordinates to display coordinates by the zoom. The Locked branch draws at scale 1,
        /// which holds because compression only starts from Compress mode.
        /// </summary>
        private void pbImage_Paint(object sender, PaintEventArgs e)
        {
            if (pbImage.Image == null)
                return;

            int w = pbImage.Width, h = pbImage.Height;
            Graphics gr = e.Graphics;

            if (state == GuiState.Locked)
            {
                Brush brush = new SolidBrush(Color.FromArgb(64, 0, 0, 255));
                for (int i = progress.CompletedMap.GetLength(0) - 1; i >= 0; i--)
                    for (int j = progress.CompletedMap.GetLength(1) - 1; j >= 0; j--)
                        if (progress.CompletedMap[i, j])
                            gr.FillRectangle(brush, j * rangeBlockSize, i * rangeBlockSize, rangeBlockSize - 1, rangeBlockSize - 1);
                return;
            }

            float zoom = decompressZoom;

            if (drawGrid)
            {
                Pen pen = new Pen(Color.FromArgb(63, 255, 255, 0), 1.0f);
                // Lines fall on every inner block boundary in source units, starting one block in
                // and stopping before the image edge.
                for (int i = rangeBlockSize; i < (int)(w / zoom); i += rangeBlockSize)
                    gr.DrawLine(pen, (int)(i * zoom), 0, (int)(i * zoom), h);
                for (int i = rangeBlockSize; i < (int)(h / zoom); i += rangeBlockSize)
                    gr.DrawLine(pen, 0, (int)(i * zoom), w, (int)(i * zoom));
            }

            if (drawMouse)
            {
                Pen pen = new Pen(Color.FromArgb(192, pbImage.BackColor), 2.0f);
                // The hover frame snaps the mouse to the zoomed block grid and sits 1 pixel
                // outside the block on each side.
                gr.DrawRectangle(pen,
                    (mousePosition.X / (int)(rangeBlockSize * zoom)) * (int)(rangeBlockSize * zoom) - 1,
                    (mousePosition.Y / (int)(rangeBlockSize * zoom)) * (int)(rangeBlockSize * zoom) - 1,
                    (int)(rangeBlockSize * zoom) + 2,
                    (int)(rangeBlockSize * zoom) + 2);
            }

            if (selectedRange.X >= 0 && selectedRange.Y >= 0)
            {
                Pen pen1 = new Pen(Color.FromArgb(192, pbRange.BackColor), 2.0f);
                gr.DrawRectangle(pen1, (int)(selectedRange.X * zoom) - 1, (int)(selectedRange.Y * zoom) - 1, (int)(rangeBlockSize * zoom) + 2, (int)(rangeBlockSize * zoom) + 2);
            }

            if (selectedDomain.X >= 0 && selectedDomain.Y >= 0)
            {
                Pen pen2 = new Pen(Color.FromArgb(192, pbDomain.BackColor), 2.0f);
                // The domain frame spans twice the block side.
                gr.DrawRectangle(pen2, (int)(selectedDomain.X * zoom) - 1, (int)(selectedDomain.Y * zoom) - 1, (int)(rangeBlockSize * 2 * zoom) + 2, (int)(rangeBlockSize * 2 * zoom) + 2);
            }
        }

        private void pbImage_MouseEnter(object sender, EventArgs e)
        {
            drawMouse = true;
        }

        private void pbImage_MouseLeave(object sender, EventArgs e)
        {
            drawMouse = false;
            pbImage.Invalidate();

            lblCursorCoords.Text = "---";
        }

        private void pbImage_MouseMove(object sender, MouseEventArgs e)
        {
            mousePosition.X = e.X;
            mousePosition.Y = e.Y;
            pbImage.Invalidate();

            // Shows display pixels and block indices; e.g. at zoom 2 with block 8, (37, 50) gives
            // blocks 18/8 = 2 and 25/8 = 3.
            lblCursorCoords.Text = String.Format("[{0}; {1}] [{2}; {3}]", e.X, e.Y, (int)(e.X / decompressZoom) / rangeBlockSize, (int)(e.Y / decompressZoom) / rangeBlockSize);
        }

        /// <summary>
        /// Asks for the output path first, then locks the form and starts the search on a
        /// background thread, whose result compressEnded saves. As a background thread it does not
        /// keep the process alive.
        /// </summary>
        private void btnCompress_Click(object sender, EventArgs e)
        {
            sfd.DefaultExt = fciExt;
            sfd.FileName = "";
            sfd.Filter = "Fractal compressed images|*.fci|All files|*";

            if (sfd.ShowDialog(this) != DialogResult.OK)
                return;

            state = GuiState.Locked;
            applyGuiState();

            progress = new Progress();
            progress.Value = 0;
            progress.Maximum = 1;
            pbProgress.Value = 0;

            fractalCompImg = null;
            compressThread = new Thread(compress);
            compressThread.IsBackground = true;
            compressThread.Priority = ThreadPriority.BelowNormal;
            compressThread.Start();

            tmrRefreshProgress.Start();
        }

        private void cbInitialImage_SelectedIndexChanged(object sender, EventArgs e)
        {
            fillInitialImage();
            findDomain();
        }

        /// <summary>
        /// Performs one decoding step: render the current image into the other buffer, then swap so
        /// initialImageBuff again holds what is shown.
        /// </summary>
        private void btnIterate_Click(object sender, EventArgs e)
        {
            if (fractalCompImg == null)
                return;
            FractalCompressor.RenderIteration(initialImageBuff, imageBuff, fractalCompImg, decompressZoom);
            byte[,] tmp = imageBuff;
            imageBuff = initialImageBuff;
            initialImageBuff = tmp;

            ImageProcessor.DrawDataToImage(initialImageBuff, 0, 0, pbImage.Width, pbImage.Height, (Bitmap)pbImage.Image);
            pbImage.Invalidate();

            findDomain();
        }

        /// <summary>
        /// When the combo already shows Custom, setting it raises no change event, so the image is
        /// refilled directly.
        /// </summary>
        private void btnLoadInitImage_Click(object sender, EventArgs e)
        {
            if (ofd.ShowDialog(this) != DialogResult.OK)
                return;
            Bitmap bmp = loadBitmapFromFile(ofd.FileName);
            if (bmp != null)
            {
                if (bmpDecompressInitial != null)
                    bmpDecompressInitial.Dispose();
                bmpDecompressInitial = bmp;
                if ((InitialImage)cbInitialImage.SelectedItem != InitialImage.Custom)
                    cbInitialImage.SelectedItem = InitialImage.Custom;
                else
                    fillInitialImage();
            }
        }

        /// <summary>
        /// Fires every 400 ms while compressing. It copies progress to the bar, repaints the block
        /// overlay, and detects the end of the thread by polling IsAlive.
        /// </summary>
        private void tmrRefreshProgress_Tick(object sender, EventArgs e)
        {
            pbProgress.Maximum = progress.Maximum;
            pbProgress.Value = progress.Value;
            pbImage.Invalidate();

            if (!compressThread.IsAlive)
                compressEnded();
        }

        /// <summary>
        /// Stops the compression thread; the timer then sees it has ended and restores Compress
        /// mode without saving.
        /// </summary>
        private void btnAbort_Click(object sender, EventArgs e)
        {
            try
            {
                if (compressThread.IsAlive)
                    compressThread.Abort();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Saves the displayed bitmap, either the cropped original or the current iteration, as
        /// PNG.
        /// </summary>
        private void btnSaveCurrent_Click(object sender, EventArgs e)
        {
            if (pbImage.Image != null)
            {
                sfd.DefaultExt = "png";
                sfd.FileName = "";
                sfd.Filter = "PNG images|*.png|All files|*";

                if (sfd.ShowDialog(this) != DialogResult.OK)
                    return;
                try
                {
                    pbImage.Image.Save(sfd.FileName, ImageFormat.Png);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, ex.Message, "Failded to save image", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Restarts decoding at the new scale from the starting image.
        /// </summary>
        private void cbZoom_SelectedIndexChanged(object sender, EventArgs e)
        {
            decompressZoom = float.Parse(cbZoom.Text);
            prepareDecompress();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and wires the controls; the block-size list offers even sizes from 4 to 128 and
        /// the zoom list 0.5 to 16.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.pnlScroll = new Panel();
            this.pbImage = new PictureBox();
            this.pnlMenu = new Panel();
            this.pnlVisual = new Panel();
            this.pbDomain = new PictureBox();
            this.pbDiff = new PictureBox();
            this.lblForRange = new Label();
            this.lblForDiff = new Label();
            this.pbRange = new PictureBox();
            this.pbArrow1 = new PictureBox();
            this.lblForReduction = new Label();
            this.pbArrow2 = new PictureBox();
            this.lblForLuminance = new Label();
            this.pbArrow3 = new PictureBox();
            this.lblForIsometry = new Label();
            this.lblIsometry = new Label();
            this.lblDiff = new Label();
            this.lblForDomain = new Label();
            this.lblLuminance = new Label();
            this.pbReduction = new PictureBox();
            this.pbLuminance = new PictureBox();
            this.pbArrow4 = new PictureBox();
            this.lblForCompDiff = new Label();
            this.pbIsometry = new PictureBox();
            this.pnlCompress = new Panel();
            this.chbSaveAsText = new CheckBox();
            this.lblNativeSize = new Label();
            this.lblForNativeSize = new Label();
            this.lblRatio = new Label();
            this.lblForRatio = new Label();
            this.lblOriginalSize = new Label();
            this.lblForOriginalSize = new Label();
            this.lblForCompressedSize = new Label();
            this.lblResultSize = new Label();
            this.btnCompress = new Button();
            this.lblForDomainSelection = new Label();
            this.cbRangeSize = new ComboBox();
            this.cbDomainSelection = new ComboBox();
            this.lblForRangeSize = new Label();
            this.pnlDecompress = new Panel();
            this.lblForZoom = new Label();
            this.cbZoom = new ComboBox();
            this.btnIterate = new Button();
            this.btnLoadInitImage = new Button();
            this.lblForLoadInitImage = new Label();
            this.cbInitialImage = new ComboBox();
            this.btnAbort = new Button();
            this.pbProgress = new ProgressBar();
            this.pnlMainControls = new Panel();
            this.btnSaveCurrent = new Button();
            this.lblCursorCoords = new Label();
            this.lblForCursor = new Label();
            this.btnLoadImage = new Button();
            this.chbGrid = new CheckBox();
            this.ofd = new OpenFileDialog();
            this.sfd = new SaveFileDialog();
            this.tmrRefreshProgress = new System.Windows.Forms.Timer(this.components);
            this.pnlScroll.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbImage)).BeginInit();
            this.pnlMenu.SuspendLayout();
            this.pnlVisual.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbDomain)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbDiff)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbRange)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbArrow1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbArrow2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbArrow3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbReduction)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbLuminance)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbArrow4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbIsometry)).BeginInit();
            this.pnlCompress.SuspendLayout();
            this.pnlDecompress.SuspendLayout();
            this.pnlMainControls.SuspendLayout();
            this.SuspendLayout();
            //
            // pnlScroll
            //
            this.pnlScroll.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right)));
            this.pnlScroll.AutoScroll = true;
            this.pnlScroll.Controls.Add(this.pbImage);
            this.pnlScroll.Location = new Point(13, 12);
            this.pnlScroll.Name = "pnlScroll";
            this.pnlScroll.Size = new Size(662, 706);
            this.pnlScroll.TabIndex = 0;
            //
            // pbImage
            //
            this.pbImage.BackColor = Color.FromArgb(255, 128, 0);
            this.pbImage.Location = new Point(0, 0);
            this.pbImage.Name = "pbImage";
            this.pbImage.Size = new Size(128, 128);
            this.pbImage.TabIndex = 0;
            this.pbImage.TabStop = false;
            this.pbImage.Paint += new PaintEventHandler(this.pbImage_Paint);
            this.pbImage.MouseClick += new MouseEventHandler(this.pbImage_MouseClick);
            this.pbImage.MouseEnter += new EventHandler(this.pbImage_MouseEnter);
            this.pbImage.MouseLeave += new EventHandler(this.pbImage_MouseLeave);
            this.pbImage.MouseMove += new MouseEventHandler(this.pbImage_MouseMove);
            //
            // pnlMenu
            //
            this.pnlMenu.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Right)));
            this.pnlMenu.AutoScroll = true;
            this.pnlMenu.Controls.Add(this.pnlVisual);
            this.pnlMenu.Controls.Add(this.pnlDecompress);
            this.pnlMenu.Controls.Add(this.pnlCompress);
            this.pnlMenu.Controls.Add(this.btnAbort);
            this.pnlMenu.Controls.Add(this.pbProgress);
            this.pnlMenu.Controls.Add(this.pnlMainControls);
            this.pnlMenu.Location = new Point(681, 12);
            this.pnlMenu.Name = "pnlMenu";
            this.pnlMenu.Size = new Size(315, 706);
            this.pnlMenu.TabIndex = 1;
            //
            // pnlVisual
            //
            this.pnlVisual.Controls.Add(this.pbDomain);
            this.pnlVisual.Controls.Add(this.pbDiff);
            this.pnlVisual.Controls.Add(this.lblForRange);
            this.pnlVisual.Controls.Add(this.lblForDiff);
            this.pnlVisual.Controls.Add(this.pbRange);
            this.pnlVisual.Controls.Add(this.pbArrow1);
            this.pnlVisual.Controls.Add(this.lblForReduction);
            this.pnlVisual.Controls.Add(this.pbArrow2);
            this.pnlVisual.Controls.Add(this.lblForLuminance);
            this.pnlVisual.Controls.Add(this.pbArrow3);
            this.pnlVisual.Controls.Add(this.lblForIsometry);
            this.pnlVisual.Controls.Add(this.lblIsometry);
            this.pnlVisual.Controls.Add(this.lblDiff);
            this.pnlVisual.Controls.Add(this.lblForDomain);
            this.pnlVisual.Controls.Add(this.lblLuminance);
            this.pnlVisual.Controls.Add(this.pbReduction);
            this.pnlVisual.Controls.Add(this.pbLuminance);
            this.pnlVisual.Controls.Add(this.pbArrow4);
            this.pnlVisual.Controls.Add(this.lblForCompDiff);
            this.pnlVisual.Controls.Add(this.pbIsometry);
            this.pnlVisual.Dock = DockStyle.Top;
            this.pnlVisual.Location = new Point(0, 315);
            this.pnlVisual.Name = "pnlVisual";
            this.pnlVisual.Size = new Size(298, 713);
            this.pnlVisual.TabIndex = 5;
            //
            // pbDomain
            //
            this.pbDomain.BackColor = Color.FromArgb(192, 0, 0);
            this.pbDomain.Location = new Point(25, 6);
            this.pbDomain.Name = "pbDomain";
            this.pbDomain.Padding = new Padding(2);
            this.pbDomain.Size = new Size(195, 196);
            this.pbDomain.TabIndex = 5;
            this.pbDomain.TabStop = false;
            //
            // pbDiff
            //
            this.pbDiff.BackColor = Color.Gray;
            this.pbDiff.Location = new Point(82, 549);
            this.pbDiff.Name = "pbDiff";
            this.pbDiff.Padding = new Padding(2);
            this.pbDiff.Size = new Size(131, 132);
            this.pbDiff.TabIndex = 17;
            this.pbDiff.TabStop = false;
            //
            // lblForRange
            //
            this.lblForRange.Location = new Point(0, 520);
            this.lblForRange.Name = "lblForRange";
            this.lblForRange.Size = new Size(134, 13);
            this.lblForRange.TabIndex = 4;
            this.lblForRange.Text = "selected range block";
            this.lblForRange.TextAlign = ContentAlignment.TopCenter;
            //
            // lblForDiff
            //
            this.lblForDiff.Location = new Point(79, 684);
            this.lblForDiff.Name = "lblForDiff";
            this.lblForDiff.Size = new Size(134, 13);
            this.lblForDiff.TabIndex = 7;
            this.lblForDiff.Text = "visualized difference";
            this.lblForDiff.TextAlign = ContentAlignment.TopCenter;
            //
            // pbRange
            //
            this.pbRange.BackColor = Color.FromArgb(0, 192, 0);
            this.pbRange.Location = new Point(3, 385);
            this.pbRange.Name = "pbRange";
            this.pbRange.Padding = new Padding(2);
            this.pbRange.Size = new Size(131, 132);
            this.pbRange.TabIndex = 15;
            this.pbRange.TabStop = false;
            //
            // pbArrow1
            //
            this.pbArrow1.Image = global::FractalImageCompression.Properties.Resources.arrow_turn_270_left;
            this.pbArrow1.Location = new Point(3, 199);
            this.pbArrow1.Name = "pbArrow1";
            this.pbArrow1.Size = new Size(15, 16);
            this.pbArrow1.TabIndex = 19;
            this.pbArrow1.TabStop = false;
            //
            // lblForReduction
            //
            this.lblForReduction.Location = new Point(0, 356);
            this.lblForReduction.Name = "lblForReduction";
            this.lblForReduction.Size = new Size(134, 13);
            this.lblForReduction.TabIndex = 1;
            this.lblForReduction.Text = "reduced domain block";
            this.lblForReduction.TextAlign = ContentAlignment.TopCenter;
            //
            // pbArrow2
            //
            this.pbArrow2.Image = global::FractalImageCompression.Properties.Resources.arrow;
            this.pbArrow2.Location = new Point(141, 274);
            this.pbArrow2.Name = "pbArrow2";
            this.pbArrow2.Size = new Size(15, 16);
            this.pbArrow2.TabIndex = 20;
            this.pbArrow2.TabStop = false;
            //
            // lblForLuminance
            //
            this.lblForLuminance.Location = new Point(160, 520);
            this.lblForLuminance.Name = "lblForLuminance";
            this.lblForLuminance.Size = new Size(134, 13);
            this.lblForLuminance.TabIndex = 5;
            this.lblForLuminance.Text = "modified luminance:";
            //
            // pbArrow3
            //
            this.pbArrow3.Image = global::FractalImageCompression.Properties.Resources.arrow_270;
            this.pbArrow3.Location = new Point(277, 361);
            this.pbArrow3.Name = "pbArrow3";
            this.pbArrow3.Size = new Size(15, 16);
            this.pbArrow3.TabIndex = 21;
            this.pbArrow3.TabStop = false;
            //
            // lblForIsometry
            //
            this.lblForIsometry.Location = new Point(160, 356);
            this.lblForIsometry.Name = "lblForIsometry";
            this.lblForIsometry.Size = new Size(112, 13);
            this.lblForIsometry.TabIndex = 2;
            this.lblForIsometry.Text = "applied transform:";
            //
            // lblIsometry
            //
            this.lblIsometry.Location = new Point(160, 369);
            this.lblIsometry.Name = "lblIsometry";
            this.lblIsometry.Size = new Size(117, 13);
            this.lblIsometry.TabIndex = 3;
            this.lblIsometry.Text = "---";
            //
            // lblDiff
            //
            this.lblDiff.Location = new Point(143, 697);
            this.lblDiff.Name = "lblDiff";
            this.lblDiff.Size = new Size(151, 13);
            this.lblDiff.TabIndex = 9;
            this.lblDiff.Text = "---";
            //
            // lblForDomain
            //
            this.lblForDomain.Location = new Point(22, 205);
            this.lblForDomain.Name = "lblForDomain";
            this.lblForDomain.Size = new Size(198, 13);
            this.lblForDomain.TabIndex = 0;
            this.lblForDomain.Text = "found best domain block";
            this.lblForDomain.TextAlign = ContentAlignment.TopCenter;
            //
            // lblLuminance
            //
            this.lblLuminance.Location = new Point(160, 533);
            this.lblLuminance.Name = "lblLuminance";
            this.lblLuminance.Size = new Size(134, 13);
            this.lblLuminance.TabIndex = 6;
            this.lblLuminance.Text = "---";
            //
            // pbReduction
            //
            this.pbReduction.BackColor = Color.Gray;
            this.pbReduction.Location = new Point(3, 221);
            this.pbReduction.Name = "pbReduction";
            this.pbReduction.Padding = new Padding(2);
            this.pbReduction.Size = new Size(131, 132);
            this.pbReduction.TabIndex = 4;
            this.pbReduction.TabStop = false;
            //
            // pbLuminance
            //
            this.pbLuminance.BackColor = Color.Gray;
            this.pbLuminance.Location = new Point(163, 385);
            this.pbLuminance.Name = "pbLuminance";
            this.pbLuminance.Padding = new Padding(2);
            this.pbLuminance.Size = new Size(131, 132);
            this.pbLuminance.TabIndex = 7;
            this.pbLuminance.TabStop = false;
            //
            // pbArrow4
            //
            this.pbArrow4.Image = global::FractalImageCompression.Properties.Resources.arrow_join_270;
            this.pbArrow4.Location = new Point(141, 523);
            this.pbArrow4.Name = "pbArrow4";
            this.pbArrow4.Size = new Size(15, 16);
            this.pbArrow4.TabIndex = 24;
            this.pbArrow4.TabStop = false;
            //
            // lblForCompDiff
            //
            this.lblForCompDiff.Location = new Point(0, 697);
            this.lblForCompDiff.Name = "lblForCompDiff";
            this.lblForCompDiff.Size = new Size(140, 13);
            this.lblForCompDiff.TabIndex = 8;
            this.lblForCompDiff.Text = "computed difference:";
            this.lblForCompDiff.TextAlign = ContentAlignment.TopRight;
            //
            // pbIsometry
            //
            this.pbIsometry.BackColor = Color.Gray;
            this.pbIsometry.Location = new Point(163, 221);
            this.pbIsometry.Name = "pbIsometry";
            this.pbIsometry.Padding = new Padding(2);
            this.pbIsometry.Size = new Size(131, 132);
            this.pbIsometry.TabIndex = 6;
            this.pbIsometry.TabStop = false;
            //
            // pnlCompress
            //
            this.pnlCompress.Controls.Add(this.chbSaveAsText);
            this.pnlCompress.Controls.Add(this.lblNativeSize);
            this.pnlCompress.Controls.Add(this.lblForNativeSize);
            this.pnlCompress.Controls.Add(this.lblRatio);
            this.pnlCompress.Controls.Add(this.lblForRatio);
            this.pnlCompress.Controls.Add(this.lblOriginalSize);
            this.pnlCompress.Controls.Add(this.lblForOriginalSize);
            this.pnlCompress.Controls.Add(this.lblForCompressedSize);
            this.pnlCompress.Controls.Add(this.lblResultSize);
            this.pnlCompress.Controls.Add(this.btnCompress);
            this.pnlCompress.Controls.Add(this.lblForDomainSelection);
            this.pnlCompress.Controls.Add(this.cbRangeSize);
            this.pnlCompress.Controls.Add(this.cbDomainSelection);
            this.pnlCompress.Controls.Add(this.lblForRangeSize);
            this.pnlCompress.Dock = DockStyle.Top;
            this.pnlCompress.Location = new Point(0, 105);
            this.pnlCompress.Name = "pnlCompress";
            this.pnlCompress.Size = new Size(298, 119);
            this.pnlCompress.TabIndex = 3;
            //
            // chbSaveAsText
            //
            this.chbSaveAsText.Location = new Point(8, 96);
            this.chbSaveAsText.Name = "chbSaveAsText";
            this.chbSaveAsText.Size = new Size(213, 17);
            this.chbSaveAsText.TabIndex = 5;
            this.chbSaveAsText.Text = "Save file in text format instead of binary";
            this.chbSaveAsText.UseVisualStyleBackColor = true;
            //
            // lblNativeSize
            //
            this.lblNativeSize.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.lblNativeSize.Location = new Point(224, 65);
            this.lblNativeSize.Name = "lblNativeSize";
            this.lblNativeSize.Size = new Size(70, 13);
            this.lblNativeSize.TabIndex = 11;
            this.lblNativeSize.Text = "---";
            //
            // lblForNativeSize
            //
            this.lblForNativeSize.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.lblForNativeSize.Location = new Point(163, 65);
            this.lblForNativeSize.Name = "lblForNativeSize";
            this.lblForNativeSize.Size = new Size(55, 13);
            this.lblForNativeSize.TabIndex = 10;
            this.lblForNativeSize.Text = "Native:";
            this.lblForNativeSize.TextAlign = ContentAlignment.TopRight;
            //
            // lblRatio
            //
            this.lblRatio.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.lblRatio.Location = new Point(224, 80);
            this.lblRatio.Name = "lblRatio";
            this.lblRatio.Size = new Size(70, 26);
            this.lblRatio.TabIndex = 13;
            this.lblRatio.Text = "---";
            //
            // lblForRatio
            //
            this.lblForRatio.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.lblForRatio.Location = new Point(163, 80);
            this.lblForRatio.Name = "lblForRatio";
            this.lblForRatio.Size = new Size(55, 13);
            this.lblForRatio.TabIndex = 12;
            this.lblForRatio.Text = "Ratio:";
            this.lblForRatio.TextAlign = ContentAlignment.TopRight;
            //
            // lblOriginalSize
            //
            this.lblOriginalSize.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.lblOriginalSize.Location = new Point(224, 50);
            this.lblOriginalSize.Name = "lblOriginalSize";
            this.lblOriginalSize.Size = new Size(70, 13);
            this.lblOriginalSize.TabIndex = 9;
            this.lblOriginalSize.Text = "---";
            //
            // lblForOriginalSize
            //
            this.lblForOriginalSize.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.lblForOriginalSize.Location = new Point(163, 50);
            this.lblForOriginalSize.Name = "lblForOriginalSize";
            this.lblForOriginalSize.Size = new Size(55, 13);
            this.lblForOriginalSize.TabIndex = 8;
            this.lblForOriginalSize.Text = "Original:";
            this.lblForOriginalSize.TextAlign = ContentAlignment.TopRight;
            //
            // lblForCompressedSize
            //
            this.lblForCompressedSize.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.lblForCompressedSize.Location = new Point(163, 35);
            this.lblForCompressedSize.Name = "lblForCompressedSize";
            this.lblForCompressedSize.Size = new Size(55, 13);
            this.lblForCompressedSize.TabIndex = 6;
            this.lblForCompressedSize.Text = "Current:";
            this.lblForCompressedSize.TextAlign = ContentAlignment.TopRight;
            //
            // lblResultSize
            //
            this.lblResultSize.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.lblResultSize.Location = new Point(224, 35);
            this.lblResultSize.Name = "lblResultSize";
            this.lblResultSize.Size = new Size(70, 13);
            this.lblResultSize.TabIndex = 7;
            this.lblResultSize.Text = "---";
            //
            // btnCompress
            //
            this.btnCompress.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
            this.btnCompress.Location = new Point(3, 60);
            this.btnCompress.Name = "btnCompress";
            this.btnCompress.Size = new Size(154, 30);
            this.btnCompress.TabIndex = 4;
            this.btnCompress.Text = "Compress";
            this.btnCompress.UseVisualStyleBackColor = true;
            this.btnCompress.Click += new EventHandler(this.btnCompress_Click);
            //
            // lblForDomainSelection
            //
            this.lblForDomainSelection.Location = new Point(2, 9);
            this.lblForDomainSelection.Name = "lblForDomainSelection";
            this.lblForDomainSelection.Size = new Size(138, 13);
            this.lblForDomainSelection.TabIndex = 0;
            this.lblForDomainSelection.Text = "Domain selection strategy:";
            this.lblForDomainSelection.TextAlign = ContentAlignment.TopRight;
            //
            // cbRangeSize
            //
            this.cbRangeSize.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
            this.cbRangeSize.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbRangeSize.FormattingEnabled = true;
            this.cbRangeSize.Items.AddRange(new object[] {
            "4",
            "6",
            "8",
            "12",
            "16",
            "20",
            "28",
            "32",
            "48",
            "64",
            "128"});
            this.cbRangeSize.Location = new Point(100, 33);
            this.cbRangeSize.Name = "cbRangeSize";
            this.cbRangeSize.Size = new Size(57, 21);
            this.cbRangeSize.TabIndex = 3;
            this.cbRangeSize.SelectedIndexChanged += new EventHandler(this.cbRangeSize_SelectedIndexChanged);
            //
            // cbDomainSelection
            //
            this.cbDomainSelection.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
            this.cbDomainSelection.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbDomainSelection.FormattingEnabled = true;
            this.cbDomainSelection.Items.AddRange(new object[] {
            "each even pixel",
            "range block",
            "domain block"});
            this.cbDomainSelection.Location = new Point(142, 6);
            this.cbDomainSelection.Name = "cbDomainSelection";
            this.cbDomainSelection.Size = new Size(152, 21);
            this.cbDomainSelection.TabIndex = 1;
            this.cbDomainSelection.SelectedIndexChanged += new EventHandler(this.cbDomainSelection_SelectedIndexChanged);
            //
            // lblForRangeSize
            //
            this.lblForRangeSize.Location = new Point(2, 36);
            this.lblForRangeSize.Name = "lblForRangeSize";
            this.lblForRangeSize.Size = new Size(96, 13);
            this.lblForRangeSize.TabIndex = 2;
            this.lblForRangeSize.Text = "Range block size:";
            this.lblForRangeSize.TextAlign = ContentAlignment.TopRight;
            //
            // pnlDecompress
            //
            this.pnlDecompress.Controls.Add(this.lblForZoom);
            this.pnlDecompress.Controls.Add(this.cbZoom);
            this.pnlDecompress.Controls.Add(this.btnIterate);
            this.pnlDecompress.Controls.Add(this.btnLoadInitImage);
            this.pnlDecompress.Controls.Add(this.lblForLoadInitImage);
            this.pnlDecompress.Controls.Add(this.cbInitialImage);
            this.pnlDecompress.Dock = DockStyle.Top;
            this.pnlDecompress.Location = new Point(0, 224);
            this.pnlDecompress.Name = "pnlDecompress";
            this.pnlDecompress.Size = new Size(298, 91);
            this.pnlDecompress.TabIndex = 4;
            //
            // lblForZoom
            //
            this.lblForZoom.Location = new Point(3, 36);
            this.lblForZoom.Name = "lblForZoom";
            this.lblForZoom.Size = new Size(76, 13);
            this.lblForZoom.TabIndex = 3;
            this.lblForZoom.Text = "Zoom:";
            this.lblForZoom.TextAlign = ContentAlignment.TopRight;
            //
            // cbZoom
            //
            this.cbZoom.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
            this.cbZoom.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbZoom.FormattingEnabled = true;
            this.cbZoom.Items.AddRange(new object[] {
            "0.5",
            "0.75",
            "1.0",
            "1.5",
            "2.0",
            "3.0",
            "4.0",
            "8.0",
            "12.0",
            "16.0"});
            this.cbZoom.Location = new Point(85, 33);
            this.cbZoom.Name = "cbZoom";
            this.cbZoom.Size = new Size(210, 21);
            this.cbZoom.TabIndex = 4;
            this.cbZoom.SelectedIndexChanged += new EventHandler(this.cbZoom_SelectedIndexChanged);
            //
            // btnIterate
            //
            this.btnIterate.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
            this.btnIterate.Location = new Point(3, 60);
            this.btnIterate.Name = "btnIterate";
            this.btnIterate.Size = new Size(292, 28);
            this.btnIterate.TabIndex = 5;
            this.btnIterate.Text = "Iterate";
            this.btnIterate.UseVisualStyleBackColor = true;
            this.btnIterate.Click += new EventHandler(this.btnIterate_Click);
            //
            // btnLoadInitImage
            //
            this.btnLoadInitImage.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.btnLoadInitImage.Location = new Point(240, 6);
            this.btnLoadInitImage.Name = "btnLoadInitImage";
            this.btnLoadInitImage.Size = new Size(55, 21);
            this.btnLoadInitImage.TabIndex = 2;
            this.btnLoadInitImage.Text = "Load ...";
            this.btnLoadInitImage.UseVisualStyleBackColor = true;
            this.btnLoadInitImage.Click += new EventHandler(this.btnLoadInitImage_Click);
            //
            // lblForLoadInitImage
            //
            this.lblForLoadInitImage.Location = new Point(3, 9);
            this.lblForLoadInitImage.Name = "lblForLoadInitImage";
            this.lblForLoadInitImage.Size = new Size(76, 13);
            this.lblForLoadInitImage.TabIndex = 0;
            this.lblForLoadInitImage.Text = "Initial image:";
            this.lblForLoadInitImage.TextAlign = ContentAlignment.TopRight;
            //
            // cbInitialImage
            //
            this.cbInitialImage.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
            this.cbInitialImage.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbInitialImage.FormattingEnabled = true;
            this.cbInitialImage.Location = new Point(85, 6);
            this.cbInitialImage.Name = "cbInitialImage";
            this.cbInitialImage.Size = new Size(149, 21);
            this.cbInitialImage.TabIndex = 1;
            this.cbInitialImage.SelectedIndexChanged += new EventHandler(this.cbInitialImage_SelectedIndexChanged);
            //
            // btnAbort
            //
            this.btnAbort.Dock = DockStyle.Top;
            this.btnAbort.Location = new Point(0, 82);
            this.btnAbort.Name = "btnAbort";
            this.btnAbort.Size = new Size(298, 23);
            this.btnAbort.TabIndex = 2;
            this.btnAbort.Text = "Abort";
            this.btnAbort.UseVisualStyleBackColor = true;
            this.btnAbort.Visible = false;
            this.btnAbort.Click += new EventHandler(this.btnAbort_Click);
            //
            // pbProgress
            //
            this.pbProgress.Dock = DockStyle.Top;
            this.pbProgress.Location = new Point(0, 59);
            this.pbProgress.Name = "pbProgress";
            this.pbProgress.Size = new Size(298, 23);
            this.pbProgress.TabIndex = 1;
            this.pbProgress.Visible = false;
            //
            // pnlMainControls
            //
            this.pnlMainControls.Controls.Add(this.btnSaveCurrent);
            this.pnlMainControls.Controls.Add(this.lblCursorCoords);
            this.pnlMainControls.Controls.Add(this.lblForCursor);
            this.pnlMainControls.Controls.Add(this.btnLoadImage);
            this.pnlMainControls.Controls.Add(this.chbGrid);
            this.pnlMainControls.Dock = DockStyle.Top;
            this.pnlMainControls.Location = new Point(0, 0);
            this.pnlMainControls.Name = "pnlMainControls";
            this.pnlMainControls.Size = new Size(298, 59);
            this.pnlMainControls.TabIndex = 0;
            //
            // btnSaveCurrent
            //
            this.btnSaveCurrent.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.btnSaveCurrent.Location = new Point(240, 7);
            this.btnSaveCurrent.Name = "btnSaveCurrent";
            this.btnSaveCurrent.Size = new Size(55, 21);
            this.btnSaveCurrent.TabIndex = 1;
            this.btnSaveCurrent.Text = "Save ...";
            this.btnSaveCurrent.UseVisualStyleBackColor = true;
            this.btnSaveCurrent.Click += new EventHandler(this.btnSaveCurrent_Click);
            //
            // lblCursorCoords
            //
            this.lblCursorCoords.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
            this.lblCursorCoords.Location = new Point(167, 39);
            this.lblCursorCoords.Name = "lblCursorCoords";
            this.lblCursorCoords.Size = new Size(127, 13);
            this.lblCursorCoords.TabIndex = 4;
            this.lblCursorCoords.Text = "---";
            //
            // lblForCursor
            //
            this.lblForCursor.Location = new Point(85, 39);
            this.lblForCursor.Name = "lblForCursor";
            this.lblForCursor.Size = new Size(76, 13);
            this.lblForCursor.TabIndex = 3;
            this.lblForCursor.Text = "Cursor coords:";
            this.lblForCursor.TextAlign = ContentAlignment.TopRight;
            //
            // btnLoadImage
            //
            this.btnLoadImage.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
            this.btnLoadImage.Location = new Point(3, 3);
            this.btnLoadImage.Name = "btnLoadImage";
            this.btnLoadImage.Size = new Size(231, 28);
            this.btnLoadImage.TabIndex = 0;
            this.btnLoadImage.Text = "Load image ...";
            this.btnLoadImage.UseVisualStyleBackColor = true;
            this.btnLoadImage.Click += new EventHandler(this.btnLoadImage_Click);
            //
            // chbGrid
            //
            this.chbGrid.Location = new Point(8, 37);
            this.chbGrid.Name = "chbGrid";
            this.chbGrid.Size = new Size(76, 18);
            this.chbGrid.TabIndex = 2;
            this.chbGrid.Text = "Show grid";
            this.chbGrid.UseVisualStyleBackColor = true;
            this.chbGrid.CheckedChanged += new EventHandler(this.chbGrid_CheckedChanged);
            //
            // tmrRefreshProgress
            //
            this.tmrRefreshProgress.Interval = 400;
            this.tmrRefreshProgress.Tick += new EventHandler(this.tmrRefreshProgress_Tick);
            //
            // FrmMain
            //
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(1008, 730);
            this.Controls.Add(this.pnlMenu);
            this.Controls.Add(this.pnlScroll);
            this.Name = "FrmMain";
            this.Text = "Fractal Image Compression -- by Alex Doe (fic@mail.example)";
            this.pnlScroll.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pbImage)).EndInit();
            this.pnlMenu.ResumeLayout(false);
            this.pnlVisual.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pbDomain)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbDiff)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbRange)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbArrow1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbArrow2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbArrow3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbReduction)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbLuminance)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbArrow4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbIsometry)).EndInit();
            this.pnlCompress.ResumeLayout(false);
            this.pnlDecompress.ResumeLayout(false);
            this.pnlMainControls.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.ComponentModel.IContainer components = null;
        private Panel pnlScroll;
        private PictureBox pbImage;
        private Panel pnlMenu;
        private Label lblForRangeSize;
        private ComboBox cbRangeSize;
        private Button btnLoadImage;
        private OpenFileDialog ofd;
        private CheckBox chbGrid;
        private PictureBox pbReduction;
        private PictureBox pbLuminance;
        private PictureBox pbIsometry;
        private PictureBox pbDomain;
        private Label lblForIsometry;
        private Label lblForDomain;
        private Label lblForLuminance;
        private Label lblForDiff;
        private PictureBox pbDiff;
        private Label lblForRange;
        private PictureBox pbRange;
        private Label lblForReduction;
        private PictureBox pbArrow1;
        private PictureBox pbArrow3;
        private PictureBox pbArrow2;
        private Label lblIsometry;
        private Label lblLuminance;
        private Label lblDiff;
        private Label lblForCompDiff;
        private PictureBox pbArrow4;
        private Label lblForDomainSelection;
        private ComboBox cbDomainSelection;
        private Panel pnlCompress;
        private Button btnCompress;
        private Panel pnlDecompress;
        private Panel pnlMainControls;
        private SaveFileDialog sfd;
        private Button btnLoadInitImage;
        private Label lblForLoadInitImage;
        private ComboBox cbInitialImage;
        private Button btnIterate;
        private Label lblCursorCoords;
        private Label lblForCursor;
        private ProgressBar pbProgress;
        private System.Windows.Forms.Timer tmrRefreshProgress;
        private Button btnAbort;
        private Label lblResultSize;
        private Label lblRatio;
        private Label lblForRatio;
        private Label lblOriginalSize;
        private Label lblForOriginalSize;
        private Label lblForCompressedSize;
        private Label lblNativeSize;
        private Label lblForNativeSize;
        private Button btnSaveCurrent;
        private Label lblForZoom;
        private ComboBox cbZoom;
        private CheckBox chbSaveAsText;
        private Panel pnlVisual;
    }

    /// <summary>
    /// Starting patterns for decoding, listed in the combo in this order, so index 1 is Black.
    /// </summary>
    enum InitialImage
    {
        Custom,
        Black,
        White,
        BlackWhiteRaster,
        BlackWhiteRaster4,
        BlackWhiteStripes4,
        BlackDots2
    };
}
