/*
 * Helpers that turn image bytes into an Image and a CLR type into a matching DbType.
 */
using System;
using System.IO;
using System.Data;
using System.Drawing;

namespace AlveLix
{
    public static class ConvertObject
    {
        /// <summary>
        /// 获取图像列中的实际图片
        /// </summary>
        public static Image ByteArrayToImage(byte[] byteArrayIn)
        {
            // The stream is not disposed, since Image.FromStream needs it open for the image's
            // lifetime.
            MemoryStream memoryStream = new MemoryStream(byteArrayIn, 0, byteArrayIn.Length);
            Image image = Image.FromStream(memoryStream);
            return image;
        }

        /// <summary>
        /// Matches exact types only, so typeof(int?) or typeof(bool) falls through to
        /// DbType.String.
        /// </summary>
        public static DbType ConvertToDbType(Type columnType)
        {
            if (typeof(System.DateTime) == columnType)
            {
                return System.Data.DbType.DateTime;
            }
            if (typeof(decimal) == columnType)
            {
                return System.Data.DbType.Decimal;
            }
            if (typeof(int) == columnType)
            {
                return System.Data.DbType.Int32;
            }
            if (typeof(long) == columnType)
            {
                return System.Data.DbType.Int64;
            }
            if (typeof(short) == columnType)
            {
                return System.Data.DbType.Int16;
            }

            // Every other type, including string, maps to String.
            return DbType.String;
        }
    }
}
