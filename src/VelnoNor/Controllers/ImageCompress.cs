/*
 * Resizes, re-encodes and Base64-converts System.Drawing bitmaps through independent static
 * helpers. CompressImageWithSize shrinks by width while keeping the aspect ratio.
 * CompressImageWithQuality re-encodes through a caller-supplied codec at a given quality, and the
 * Base64 pair converts between a bitmap and JPEG-encoded text. Several helpers catch failures and
 * return null or an empty string, so callers must test the result rather than rely on exceptions.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace VelnoNor.Controllers
{

    /// <summary>
    /// 图片压缩类
    /// </summary>
    public class ImageCompress
    {
        /// <summary>
        /// 图片尺寸压缩
        /// </summary>
        /// <param name="bitmap">原始图片</param>
        /// <param name="maxWidth">image的宽度</param>
        /// <param name="maxHeight">image的高度</param>
        /// <returns></returns>
        public static Bitmap CompressImageWithSize(Bitmap bitmap, int maxWidth = 1024, int maxHeight = 1024)
        {
            //等比缩放
            //最大宽度 不超过bitmap的宽度
            int maxImageWidth = bitmap.Width < maxWidth ? bitmap.Width : maxWidth;
            //Math.Round 四舍五入
            //int.Parse 强制转换
            int maxImageHeight = int.Parse((Math.Round((Double)bitmap.Height * maxImageWidth / bitmap.Width)).ToString());

            // Example: a 2048x1536 source with maxWidth 1024 gives width 1024 and height
            // round(1536*1024/2048) = 768; an 800x600 source stays 800x600 because the width is
            // only ever reduced.
            try
            {
                //新建一个Bitmap 压缩之后的图片，
                var curBitmap = new Bitmap(maxImageWidth, maxImageHeight);
                var g = Graphics.FromImage(curBitmap);
                //插值算法的质量
                g.InterpolationMode = InterpolationMode.Default;

                // Drawing the full source rectangle into the smaller destination rectangle
                // performs the scaling in one pass.
                g.DrawImage(bitmap, new Rectangle(0, 0, maxImageWidth, maxImageHeight),
                    new Rectangle(0, 0, bitmap.Width, bitmap.Height), GraphicsUnit.Pixel);
                // Releases the drawing surface's GDI+ resources; the target bitmap stays usable
                // afterwards.
                g.Dispose();
                return curBitmap;
            }
            catch (Exception)
            {
                // Any failure while allocating or drawing yields null; for example a 3000x1 source
                // gives width 1024 and height round(1024/3000) = 0, which the Bitmap constructor
                // rejects.
                return null;
            }

        }

        /// <summary>
        /// 图片质量压缩
        /// </summary>
        /// <param name="bitmap">源图片</param>
        /// <param name="encoding">图片格式</param>
        /// <param name="quality">压缩质量(0-100)数字越大质量越高</param>
        /// <returns></returns>
        public static Bitmap CompressImageWithQuality(Bitmap bitmap, ImageCodecInfo encoding, int quality = 20)
        {
            EncoderParameters parameters = new EncoderParameters(1);
            parameters.Param[0] = new EncoderParameter(Encoder.Quality, (long)quality);

            MemoryStream memoryStream = new MemoryStream();
            //参数有 需要保存文件的stream对象，图片格式对象，  保存编码参数对象
            bitmap.Save(memoryStream, encoding, parameters);

            // Decoding from the stream that holds the re-encoded bytes makes the returned bitmap
            // carry the quality loss; GDI+ needs that stream open for the bitmap's lifetime, so it
            // is left undisposed.
            Bitmap newBitmap = new Bitmap(memoryStream);

            return newBitmap;
        }

        /// <summary>
        /// 获取图片编码格式
        /// </summary>
        /// <returns></returns>
        private static Dictionary<string, ImageCodecInfo> GetImageEncoders()
        {
            Dictionary<string, ImageCodecInfo> encoders = new Dictionary<string, ImageCodecInfo>();
            List<ImageCodecInfo> list = ImageCodecInfo.GetImageEncoders().ToList();
            foreach (var item in list)
            {
                // Keys are MIME types such as image/jpeg; Add would throw if two installed
                // encoders reported the same MIME type.
                encoders.Add(item.MimeType, item);
            }
            return encoders;
        }

        /// <summary>
        /// 将图片转换成base64字符串
        /// </summary>
        /// <param name="bmp">需要转换图片，Bitmap格式</param>
        /// <returns></returns>
        public static string ImageToBase64(Bitmap bmp)
        {
            try
            {
                String strbaser64 = "";
                using (MemoryStream ms = new MemoryStream())
                {
                    // Always encodes as JPEG whatever the source format, so any alpha channel is
                    // dropped.
                    bmp.Save(ms, ImageFormat.Jpeg);
                    Byte[] arr = new Byte[ms.Length];
                    // Save leaves the position at the end of the stream; without rewinding, Read
                    // would copy nothing.
                    ms.Position = 0;
                    ms.Read(arr, 0, (int)ms.Length);
                    strbaser64 = Convert.ToBase64String(arr);
                }
                return strbaser64;
            }
            catch
            {
                // Any failure, including a null bitmap, returns an empty string instead of
                // throwing.
                return "";
            }
        }

        /// <summary>
        /// base64字符串转图片
        /// </summary>
        /// <param name="inputStr">base64字符串</param>
        /// <returns></returns>
        public static Bitmap Base64StringToImage(string inputStr)
        {
            try
            {
                Bitmap bmp;
                byte[] arr = Convert.FromBase64String(inputStr);
                // The stream is not disposed because the Bitmap keeps reading from it for as long
                // as the image lives.
                MemoryStream ms = new MemoryStream(arr);
                {
                    bmp = new Bitmap(ms);
                }
                return bmp;
            }
            catch
            {
                // Input that is not valid Base64, or bytes that are not a decodable image, both
                // yield null.
                return null;
            }
        }
    }
}
