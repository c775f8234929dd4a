using System.Drawing;
using System.IO;

namespace LorveRix.uapman
{
    /// <summary>
    /// image conversion methods, that will allow us to work with .net streams so that we can then work with MemoryStreams
    /// </summary>
    static class ImageConverters
    {
        internal static byte[] ConvertImageToByteArray(System.Drawing.Image imageToConvert, System.Drawing.Imaging.ImageFormat formatOfImage)
        {
            using (System.IO.MemoryStream ms = new MemoryStream())
            {
                imageToConvert.Save(ms, formatOfImage);
                return ms.ToArray();
            }
        }
       
        /// <summary>
        /// Returns null for null input; throws for bytes that are not a readable image.
        /// </summary>
        internal static  Image ConvertByteArrayToImage(byte[] byteArray)
        {
            if (byteArray == null) return null;

            // The stream stays open because GDI+ reads the image lazily from it.
            var ms = new MemoryStream(byteArray, 0, byteArray.Length);
            // This writes over the same bytes in place, leaving the contents unchanged.
            ms.Write(byteArray, 0, byteArray.Length);
            return Image.FromStream(ms, true);
        }
    }
}
