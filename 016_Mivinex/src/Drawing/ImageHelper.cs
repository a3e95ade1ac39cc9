/*
 * Static GDI+ helpers that resize, thumbnail, crop, fade, grey, rotate and auto-orient images,
 * plus wrappers that run an external convert.exe. GetThumbnailSize is the shared fitting rule: it
 * keeps the aspect ratio and shrinks an image to fit a box but never enlarges it. The thumbnail,
 * centred-rectangle, orientation-aware thumbnail and DrawImage helpers build on it. In the
 * thumbnail methods, GetImageRotate reads the orientation byte, the image is resized first, and
 * RotateImage(Image, byte) then flips it in place and resets its orientation to 1. Returned images
 * belong to the caller, and ThumbnailAndRotateImage(Image, …) also disposes the image passed to
 * it.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Diagnostics;

namespace Mivinex.Drawing
{
    /// <summary>
    /// 这是一个图片处理Helper类
    /// </summary>
    public static class ImageHelper
    {
        /// <summary>
        /// 获取缩略图。缩略图 width或者 height 长。
        /// </summary>
        /// <param name="image"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        public static Image GetThumbnailImage(Image image, int width, int height, bool fillBg = false)
        {
            // The thumbnail size comes from GetThumbnailSize, so an image already inside width by
            // height keeps its own size, while a larger one shrinks to fit; for example, 4000x3000
            // into 200x200 gives 200x150.
            Size size = GetThumbnailSize(image.Size, new Size(width, height));

            using (Bitmap b = fillBg ? new Bitmap(width, height) : new Bitmap(size.Width, size.Height))
            using (Graphics g = Graphics.FromImage(b))
            {
                // Image.GetThumbnailImage builds a new image that the caller owns and must
                // dispose; no abort callback is used, so the callback is null and its data pointer
                // zero.
                return image.GetThumbnailImage(size.Width, size.Height, null, new IntPtr());
            }
        }

        /// <summary>
        /// 获取缩略图。缩略图 width或者 height 长。
        /// </summary>
        /// <param name="path"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        public static Image GetThumbnailImage(String path, int width, int height, bool fillBg = false)
        {
            // The source file is open only for this call; the returned thumbnail is a separate
            // image, so it stays usable after the source is disposed at the end of the block.
            using (Image image = Image.FromFile(path))
            {
                Size size = GetThumbnailSize(image.Size, new Size(width, height));

                using (Bitmap b = fillBg ? new Bitmap(width, height) : new Bitmap(size.Width, size.Height))
                using (Graphics g = Graphics.FromImage(b))
                {
                    return image.GetThumbnailImage(size.Width, size.Height, null, new IntPtr());
                }
            }
        }

        ///<summary>
        /// 多高宽 并保存缩略图
        /// picPath 原图文件物理路径
        /// reSizePicPath  缩略图保存图径
        /// DestWidth 缩略图宽度
        /// DestHeight 缩略图高度
        /// </summary> 
        public static void GetNewSizedImage(String picPath, String reSizePicPath, int DestWidth, int DestHeight, System.Drawing.Imaging.ImageFormat format)
        {
            // Stretches the picture to exactly DestWidth by DestHeight without keeping its aspect
            // ratio, then saves it in the given format; 800x600 into 100x100 shrinks the width by
            // 8 but the height only by 6.
            System.Drawing.Bitmap pic = new System.Drawing.Bitmap(picPath);
            int DestX = DestWidth;
            int DestY = DestHeight;
            System.Drawing.Bitmap destImg = new Bitmap(DestX, DestY);
            Graphics destG = Graphics.FromImage(destImg);
            destG.InterpolationMode = InterpolationMode.High;
            destG.SmoothingMode = SmoothingMode.HighQuality;
            destG.CompositingQuality = CompositingQuality.HighQuality;
            destG.SmoothingMode = SmoothingMode.AntiAlias;
            // Mapping the full source rectangle onto the full destination rectangle is what
            // performs the scaling, so the two axes scale independently.
            destG.DrawImage(pic, new Rectangle(0, 0, DestX, DestY), new Rectangle(0, 0, pic.Width, pic.Height), System.Drawing.GraphicsUnit.Pixel);
            destImg.Save(reSizePicPath, format);
            destG.Dispose();
            destImg.Dispose();
            pic.Dispose();
        }

        /// <summary>
        /// 按指定大小缩放图片 并保存
        /// </summary>
        /// <param name="pic">System.Drawing.Image类型的原图片</param>
        /// <param name="reSizePicPath">缩略图保存路径</param>
        /// <param name="DestWidth">缩略图宽度</param>
        /// <param name="DestHeight">缩略图高度</param>
        ///<param name="format"></param>
        public static void GetNewSizedImage(System.Drawing.Image pic, String reSizePicPath, int DestWidth, int DestHeight, System.Drawing.Imaging.ImageFormat format)
        {
            // Resizing reuses the in-memory overload below; the caller keeps ownership of pic,
            // while both intermediate bitmaps are disposed once the file is saved.
            Image resized = GetNewSizedImage(pic, DestWidth, DestHeight, format);
            Bitmap destImg = new System.Drawing.Bitmap(resized);
            destImg.Save(reSizePicPath, format);
            destImg.Dispose();
            resized.Dispose();
        }

        /// <summary>
        /// Extension overload that returns a new bitmap of exactly DestWidth by DestHeight,
        /// stretched without keeping the aspect ratio; the caller owns and must dispose it.
        /// </summary>
        public static System.Drawing.Image GetNewSizedImage(this System.Drawing.Image pic, int DestWidth, int DestHeight, System.Drawing.Imaging.ImageFormat format)
        {
            int DestX = DestWidth;
            int DestY = DestHeight;
            System.Drawing.Bitmap destImg = new Bitmap(DestX, DestY);
            using (System.Drawing.Graphics destG = Graphics.FromImage(destImg))
            {
                destG.InterpolationMode = InterpolationMode.High;
                destG.SmoothingMode = SmoothingMode.HighQuality;
                destG.CompositingQuality = CompositingQuality.HighQuality;
                destG.SmoothingMode = SmoothingMode.AntiAlias;
                destG.DrawImage(pic, new Rectangle(0, 0, DestX, DestY), new Rectangle(0, 0, pic.Width, pic.Height), System.Drawing.GraphicsUnit.Pixel);
            }
            return destImg;
        }

        ///<summary>
        /// 裁剪图片
        ///</summary>
        ///<param name="pic"></param> 	
        ///<returns></returns>
        public static System.Drawing.Image CropImage(System.Drawing.Image pic, DoubleRectangle cropRec)
        {
            // Convert.ToInt32 rounds each double to the nearest integer, with ties going to the
            // even neighbour, so a width of 99.5 becomes 100 and a left edge of 10.5 becomes 10.
            int DestX = System.Convert.ToInt32(cropRec.Width);
            int DestY = System.Convert.ToInt32(cropRec.Height);
            System.Drawing.Bitmap destImg = new Bitmap(DestX, DestY);
            using (System.Drawing.Graphics destG = Graphics.FromImage(destImg))
            {
                destG.InterpolationMode = InterpolationMode.High;
                destG.SmoothingMode = SmoothingMode.HighQuality;
                destG.CompositingQuality = CompositingQuality.HighQuality;
                destG.SmoothingMode = SmoothingMode.AntiAlias;
                // Source and destination rectangles are the same size, so the crop copies pixels
                // one to one starting at (Left, Top), with no scaling.
                destG.DrawImage(pic, new Rectangle(0, 0, DestX, DestY), new Rectangle(System.Convert.ToInt32(cropRec.Left), System.Convert.ToInt32(cropRec.Top), DestX, DestY), GraphicsUnit.Pixel);
            }
            // The caller owns the returned bitmap; the source image is left undisposed for the
            // caller to manage.
            return destImg;
        }

        public static System.Drawing.Image GetNewSizedImageByConvert(String filePath, int DestWidth, string savePath)
        {
            // The converter is looked up in the application's base directory and gets only the
            // target width, a quality of 65, the input path and the output path, each path in
            // double quotes.
            string convertPath = "convert.exe";
            try
            {
                Process p = new Process();
                p.StartInfo.FileName = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, convertPath);
                p.StartInfo.Arguments = " -resize " + DestWidth + " -quality 65 " + "\"" + filePath + "\"" + " \"" + savePath + "\"";//argument
                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardInput = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;
                p.StartInfo.CreateNoWindow = true;
                p.Start();
                // Standard input is redirected, so an exit line is written to it before
                // WaitForExit blocks until the converter ends.
                p.StandardInput.WriteLine("exit");
                p.WaitForExit();

                // Success is judged only by whether the output file exists once the process has
                // exited.
                if (!System.IO.File.Exists(savePath))
                {
                    throw new Exception("Convert.exe转化图片失败" + System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, convertPath));
                }

                // Image.FromFile keeps savePath open for as long as the returned image lives, so
                // the caller must dispose it before moving or deleting that file.
                return System.Drawing.Image.FromFile(savePath);
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Runs the same external conversion as GetNewSizedImageByConvert, but leaves the result on
        /// disk at savePath and loads nothing.
        /// </summary>
        public static void ThumbnailAndRotateImageAndNoReturn(String filePath, int DestWidth, string savePath)
        {
            string convertPath = "convert.exe";
            try
            {
                Process p = new Process();
                p.StartInfo.FileName = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, convertPath);
                p.StartInfo.Arguments = " -resize " + DestWidth + " -quality 65 " + "\"" + filePath + "\"" + " \"" + savePath + "\"";//argument
                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardInput = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;
                p.StartInfo.CreateNoWindow = true;
                p.Start();
                p.StandardInput.WriteLine("exit");
                p.WaitForExit();

                if (!System.IO.File.Exists(savePath))
                {
                    throw new Exception("Convert.exe转化图片失败" + System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, convertPath));
                }
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Centres the fitted size inside the target box, and integer division drops any odd pixel;
        /// for example, 400x300 into 200x200 fits to 200x150, placed at (0, 25).
        /// </summary>
        public static Rectangle GetThumbnailRectangle(Size originalSize, Size targetSize)
        {
            Size s = GetThumbnailSize(originalSize, targetSize);
            return new System.Drawing.Rectangle((targetSize.Width - s.Width) / 2, (targetSize.Height - s.Height) / 2, s.Width, s.Height);
        }

        /// <summary>
        /// Unlike the Size version, this one never skips scaling, so a small original is enlarged
        /// until it touches the box; for example, 100x50 into 300x300 gives 300x150 at (0, 75).
        /// </summary>
        public static DoubleRectangle GetThumbnailRectangle(double ow, double oh, double tw, double th)
        {
            DoubleSize s = GetThumbnailSize(ow, oh, tw, th);
            return new DoubleRectangle((tw - s.Width) / 2, (th - s.Height) / 2, s.Width, s.Height);
        }

        private static DoubleSize GetThumbnailSize(double ow, double oh, double tw, double th)
        {
            double awidth = 0, aheight = 0;

            // A source that is proportionally wider than the box is pinned to the box width,
            // otherwise to its height; the other side is rounded to a whole number even though the
            // result is a double.
            if ((ow * 1.0d) / (oh * 1.0d) > ((tw * 1.0d) / (th * 1.0d)))
            {
                awidth = tw;
                aheight = System.Convert.ToInt32(Math.Round(tw / ((ow * 1.0d) / (oh * 1.0d))));
            }
            else
            {
                aheight = th;
                awidth = System.Convert.ToInt32(Math.Round(th / ((oh * 1.0d) / (ow * 1.0d))));
            }

            return new DoubleSize(awidth, aheight);
        }

        public static Size GetThumbnailSize(Size originalSize, Size targetSize)
        {
            // An original that already fits in both directions is returned unchanged, so
            // thumbnails are never enlarged.
            if (originalSize.Width <= targetSize.Width && originalSize.Height <= targetSize.Height)
            {
                return new System.Drawing.Size(originalSize.Width, originalSize.Height);
            }

            int awidth = 0, aheight = 0;

            // The float ratios decide which side would overflow first; for example, 1000x2000 into
            // 300x300 has a ratio of 0.5, which is not above 1, so the height becomes 300 and the
            // width round(300 / 2) = 150.
            if (((originalSize.Width * 1.0f) / originalSize.Height) > ((targetSize.Width * 1.0f) / targetSize.Height))
            {
                awidth = targetSize.Width;
                // Math.Round rounds ties to even, so a computed 150.5 becomes 150, not 151.
                aheight = System.Convert.ToInt32(Math.Round(targetSize.Width / ((originalSize.Width * 1.0f) / originalSize.Height)));
            }
            else
            {
                aheight = targetSize.Height;
                awidth = System.Convert.ToInt32(Math.Round(targetSize.Height / ((originalSize.Height * 1.0f) / originalSize.Width)));
            }

            return new System.Drawing.Size(awidth, aheight);
        }

        /// <summary>
        /// Forwards to the width and height overload, with the size split into its two parts.
        /// </summary>
        public static Image GetThumbnailImage(Image image, Size size, bool fillBg = false)
        {
            return GetThumbnailImage(image, size.Width, size.Height, false);
        }

        public static Image GetImageFromPath(string path)
        {
            // The whole file is read into memory first, so the returned image does not keep the
            // file itself open.
            byte[] bs = System.IO.File.ReadAllBytes(path);
            System.IO.MemoryStream ms = new System.IO.MemoryStream(bs);

            // The MemoryStream is left open because an image built from a stream needs that stream
            // for its whole lifetime.
            return System.Drawing.Image.FromStream(ms);
        }

        /// <summary>
        /// 修改图片的透明度，取值范围为0-1
        /// </summary>
        /// <param name="alpha">透明度</param>
        /// <returns></returns>
        public static ImageAttributes GetAlphaImgAttributes(float alpha)
        {
            // An identity colour matrix except for the alpha diagonal: red, green and blue pass
            // through, and each pixel's alpha is multiplied by alpha, so 0.5 turns an opaque 255
            // into about 128.
            float[][] ptsArray = {
                                    new float[]{1,  0,  0,  0, 0},
                                    new float[]{0,  1,  0,  0, 0},
                                    new float[]{0,  0,  1,  0, 0},
                                    new float[]{0,  0,  0,  alpha, 0}, 
                                    new float[]{0,  0,  0,  0, 1}
                                 };
            ColorMatrix clrMatrix = new ColorMatrix(ptsArray);
            ImageAttributes imgAttributes = new ImageAttributes();
            // The attributes apply only to bitmap drawing and take effect when passed to a
            // Graphics.DrawImage overload that accepts ImageAttributes.
            imgAttributes.SetColorMatrix(
                clrMatrix,
                ColorMatrixFlag.Default,
                ColorAdjustType.Bitmap);
            return imgAttributes;
        }
        /// <summary>
        /// 将图片转换为灰度图片
        /// </summary>
        /// <returns></returns>
        public static ImageAttributes GetGrayImgAttributes()
        {
            // Each row holds one input channel's weights for the red, green and blue outputs, so
            // every output channel becomes 0.3R + 0.59G + 0.11B; pure red 255 gives about 77 on
            // all three, and white stays white because the weights sum to 1.
            float[][] ptsArray ={
                                    new float[]{0.3f,  0.3f,  0.3f,  0, 0},
                                    new float[]{0.59f, 0.59f, 0.59f, 0, 0},
                                    new float[]{0.11f,  0.11f,  0.11f,  0, 0},
                                    new float[]{0,  0,  0,  1, 0}, 
                                    new float[]{0,  0,  0,  0, 1}
                                 };
            ColorMatrix clrMatrix = new ColorMatrix(ptsArray);
            ImageAttributes imgAttributes = new ImageAttributes();
            imgAttributes.SetColorMatrix(
                clrMatrix,
                ColorMatrixFlag.Default,
                ColorAdjustType.Bitmap);
            return imgAttributes;
        }

        /// <summary>
        /// Turns the image by angle degrees onto a new transparent canvas just large enough for the
        /// turned bounds; the input is not changed, and the caller owns the returned bitmap.
        /// </summary>
        public static Image RotateImage(Image img, float angle)
        {
            // Adds a one-pixel transparent margin on every side, so a 100x50 image is first copied
            // at (1, 1) onto a 102x52 canvas.
            int w = img.Width + 2;
            int h = img.Height + 2;
            PixelFormat pf = PixelFormat.Format32bppArgb;
    
            using (Bitmap bmp = new Bitmap(w, h, pf))
            {
                using (Graphics gp = Graphics.FromImage(bmp))
                {
                    gp.Clear(Color.Transparent);
                    gp.DrawImageUnscaled(img, 1, 1);
                    gp.Dispose();
                }

                GraphicsPath path = new GraphicsPath();
                path.AddRectangle(new RectangleF(0f, 0f, w, h));
                Matrix mtrx = new Matrix();
                mtrx.Rotate(angle);
                // The rotated bounds of the padded rectangle give the canvas size; at 90 degrees
                // the 102x52 rectangle becomes about 52 wide and 102 tall, with X near -52, and
                // the float sizes are truncated for the new bitmap.
                RectangleF rct = path.GetBounds(mtrx);

                Bitmap dstBmp = new Bitmap((int)rct.Width, (int)rct.Height, pf);
  
                using (Graphics g = Graphics.FromImage(dstBmp))
                {
                    g.Clear(Color.Transparent);
                    // Because each transform is prepended, points are rotated first and then
                    // shifted by (-X, -Y), about +52 horizontally in the 90-degree case, which
                    // makes the turned bounds start at the canvas origin.
                    g.TranslateTransform(-rct.X, -rct.Y);
                    g.RotateTransform(angle);
                    g.InterpolationMode = InterpolationMode.HighQualityBilinear;
                    g.DrawImageUnscaled(bmp, 0, 0);
                    g.Dispose();
                    bmp.Dispose();
  
                    return dstBmp;
                }
            }
        }

        /// <summary>
        /// Returns the first byte of the orientation property (id 274), or 0 when the image has
        /// none; RotateImage(Image, byte) treats 2 to 8 as turns and every other value as upright.
        /// </summary>
        public static byte GetImageRotate(Image img)
        {
            byte orientation = 0;

            foreach (PropertyItem pp in img.PropertyItems)
            {
                if (pp.Id == 274 /*已经包含有旋转信息*/)
                {
                    orientation = pp.Value[0];
                    break;
                }
            }
            return orientation;
        }

        public static Image RotateImage(Image img)
        {
            // Because orientation is a byte, this call binds to the byte overload, which turns img
            // in place, so the same instance is returned.
            byte orientation = GetImageRotate(img);

            RotateImage(img, orientation);
            return img;
        }

        /// <summary>
        /// 将拍摄的图片自动纠正
        /// </summary>
        /// <param name="img">原始图片</param>
        /// <param name="orientation">图片方向参数</param>
        public static void RotateImage(Image img, byte orientation)
        {
            //rotate image to first orientation 
            switch (orientation)
            {
                // Values 2 to 8 each map to the RotateFlip that brings the picture upright, and 5
                // to 8 swap width and height, so 6 turns a 4000x3000 frame into 3000x4000; any
                // other value, including 0 for a missing property, leaves the metadata untouched.
                case 2:
                    img.RotateFlip(RotateFlipType.RotateNoneFlipX);
                    break;
                case 3:
                    img.RotateFlip(RotateFlipType.Rotate180FlipNone);
                    break;
                case 4:
                    img.RotateFlip(RotateFlipType.Rotate180FlipX);
                    break;
                case 5:
                    img.RotateFlip(RotateFlipType.Rotate90FlipX);
                    break;
                case 6:
                    img.RotateFlip(RotateFlipType.Rotate90FlipNone);
                    break;
                case 7:
                    img.RotateFlip(RotateFlipType.Rotate270FlipX);
                    break;
                case 8:
                    img.RotateFlip(RotateFlipType.Rotate270FlipNone);
                    break;
                default:
                    // No rotation required.
                    return;
            }

            //modify meta info
            foreach (PropertyItem p in img.PropertyItems)
            {
                // After the turn, the width and height entries are rewritten with the new
                // dimensions as four-byte integers from BitConverter, and each changed item is
                // written back with SetPropertyItem.
                if (p.Id == 40962 /*有效图象宽度*/)
                {
                    p.Value = BitConverter.GetBytes(img.Width);
                    img.SetPropertyItem(p);
                }
                else if (p.Id == 40963/*图象高度信息*/)
                {
                    p.Value = BitConverter.GetBytes(img.Height);
                    img.SetPropertyItem(p);
                }
                // The orientation is reset to 1, so a later GetImageRotate reports the image as
                // upright and it is not turned a second time.
                if (p.Id == 274 /*已经包含有旋转信息*/)
                {
                    orientation = p.Value[0];
                    p.Value[0] = 1;
                    img.SetPropertyItem(p);
                }
            }
        }

        /// <summary>
        /// Extension on a path string that loads the file and returns that image turned upright in
        /// place; any load or rotation exception is rethrown to the caller.
        /// </summary>
        public static Image RotateImage(this string picPath)
        {
            try
            {
                Image img = Image.FromFile(picPath);
                RotateImage(img);
                return img;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static Image ThumbnailAndRotateImage(string imagePath, int maxWidth, int maxHeight)
        {
            // The overload below disposes the image loaded here, so the file is released when it
            // returns.
            return ThumbnailAndRotateImage(Image.FromFile(imagePath), maxWidth, maxHeight);
        }

        public static Image ThumbnailAndRotateImage(Image image, int maxWidth, int maxHeight)
        {
            // The using block disposes the caller's image, so the argument must not be used after
            // this call; only the new resized image survives.
            using (image)
            {
                byte orientation = GetImageRotate(image);
                // Example: with a maximum of 800x600 and orientation 6, a 4000x3000 frame is
                // fitted into 600x800 as 600x450, and after the 90-degree turn it ends up 450x600,
                // inside 800x600.
                Size s = GetThumbnailSize(image.Size, orientation >= 5 && orientation <= 8 ? new Size(maxHeight, maxWidth) : new Size(maxWidth, maxHeight));
                Image resize = GetNewSizedImage(image, s.Width, s.Height, System.Drawing.Imaging.ImageFormat.Jpeg);

                // Rotation happens after resizing, so for orientations 5 to 8 the target size is
                // swapped before it is computed.
                RotateImage(resize, orientation);

                return resize;
            }
        }

        public static Image ThumbnailAndRotateImage(string imagePath, int maxWidth, int maxHeight, string savePath)
        {
            using (Image oldImage = Image.FromFile(imagePath))
            {
                // The fitted size here uses the box as given, without the swap for orientations 5
                // to 8 that the Image overload applies.
                Size s = GetThumbnailSize(oldImage.Size, new Size(maxWidth, maxHeight));

                // Only an explicit orientation of 1 goes to the external converter, which gets
                // just the fitted width; images without the property (0) or needing a turn are
                // resized by GDI+ and passed to RotateImage.
                if (GetImageRotate(oldImage) == 1)
                {
                    try
                    {
                        return GetNewSizedImageByConvert(imagePath, s.Width, savePath);
                    }
                    catch (Exception)
                    {
                        // Any converter failure, including a missing output file, falls back to
                        // GDI+; the rotation call there sees orientation 1 and changes nothing.
                        Image newImage = GetNewSizedImage(oldImage, s.Width, s.Height, ImageFormat.Jpeg);
                        RotateImage(newImage, GetImageRotate(oldImage));
                        // The new image is saved as JPEG and also returned, so the caller owns and
                        // must dispose it.
                        newImage.Save(savePath, ImageFormat.Jpeg);
                        return newImage;
                    }
                }
                else
                {
                    Image newImage = GetNewSizedImage(oldImage, s.Width, s.Height, ImageFormat.Jpeg);
                    RotateImage(newImage, GetImageRotate(oldImage));
                    newImage.Save(savePath, ImageFormat.Jpeg);
                    return newImage;
                }
            }
        }

        /// <summary>
        /// Makes the same decision as ThumbnailAndRotateImage with a save path but only writes to
        /// disk; the GDI+ images are disposed after saving.
        /// </summary>
        public static void ThumbnailAndRotateImageAndNoReturn(this string imagePath, int maxWidth, int maxHeight, string savePath)
        {
            using (Image oldImage = Image.FromFile(imagePath))
            {
                Size s = GetThumbnailSize(oldImage.Size, new Size(maxWidth, maxHeight));

                if (GetImageRotate(oldImage) == 1)
                {
                    try
                    {
                        // This call binds to the three-argument converter overload with the fitted
                        // width, not back to this method.
                        ThumbnailAndRotateImageAndNoReturn(imagePath, s.Width, savePath);
                    }
                    catch (Exception)
                    {
                        using (Image newImage = GetNewSizedImage(oldImage, s.Width, s.Height, ImageFormat.Jpeg))
                        {
                            RotateImage(newImage, GetImageRotate(oldImage));
                            newImage.Save(savePath, ImageFormat.Jpeg);
                        }
                    }
                }
                else
                {
                    using (Image newImage = GetNewSizedImage(oldImage, s.Width, s.Height, ImageFormat.Jpeg))
                    {
                        RotateImage(newImage, GetImageRotate(oldImage));
                        newImage.Save(savePath, ImageFormat.Jpeg);
                    }
                }
            }
        }

        /// <summary>
        /// img1 is drawn at its fitted size s, turned by angle, with the bounds of the turned image
        /// centred on bgImg.
        /// </summary>
        public static void DrawImage(System.Drawing.Image bgImg, System.Drawing.Image img1, Size size, float angle)
        {
            // img1 is fitted into size without enlargement, and the rotated bounds of that fitted
            // rectangle are then used to centre it on bgImg, which is drawn on directly.
            Size s = GetThumbnailSize(img1.Size, size);

            GraphicsPath path = new GraphicsPath();
            path.AddRectangle(new RectangleF(0f, 0f, s.Width, s.Height));
            Matrix mtrx = new Matrix();
            mtrx.Rotate(angle);
            RectangleF rct = path.GetBounds(mtrx);

            using (Graphics pGraphic = Graphics.FromImage(bgImg))
            {
                // Example: on a 500x500 background, a 200x100 fit turned 90 degrees has bounds
                // about 100 wide and 200 tall at X -100, so the shift is (300, 150) and the
                // drawing covers x 200 to 300 and y 150 to 350, centred on (250, 250).
                pGraphic.TranslateTransform((bgImg.Width - rct.Width) / 2 - rct.X, (bgImg.Height - rct.Height) / 2 - rct.Y);
                pGraphic.RotateTransform(angle);

                pGraphic.InterpolationMode = InterpolationMode.HighQualityBilinear;
                pGraphic.DrawImage(img1, 0, 0, s.Width, s.Height);
            }
        }
    }
}
