/*
 * Shrinks an image read from a stream and re-encodes it as JPEG.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace AlveLix
{
    /// <summary>
    /// 图片处理
    /// </summary>
    public static class ImageHelper
    {
        private const int MaxSize = 1600;

        /// <summary>
        /// 压缩图片：长边超过 MaxSize 时等比缩小，并以质量 60 的 JPEG 输出
        /// </summary>
        public static Stream CompressImage(Stream input)
        {
            using (Image source = Image.FromStream(input))
            {
                // The scale never exceeds 1, so 3200×2400 becomes 1600×1200, while 800×600 keeps
                // its size but is still re-encoded.
                double scale = Math.Min(1.0, (double)MaxSize / Math.Max(source.Width, source.Height));
                // Math.Max keeps each side at least 1 pixel, so 4000×1 scales to 1600×1.
                using (Bitmap target = new Bitmap(source, Math.Max(1, (int)(source.Width * scale)), Math.Max(1, (int)(source.Height * scale))))
                {
                    EncoderParameters parameters = new EncoderParameters(1);
                    parameters.Param[0] = new EncoderParameter(Encoder.Quality, 60L);
                    ImageCodecInfo jpeg = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
                    // The returned stream is rewound to its start and left open for the caller to
                    // dispose.
                    MemoryStream output = new MemoryStream();
                    target.Save(output, jpeg, parameters);
                    output.Seek(0, SeekOrigin.Begin);
                    return output;
                }
            }
        }
    }
}
