/*
 * Makes a 100 by 100 pixel JPEG thumbnail from an uploaded image and is exported through MEF as a
 * content converter. ConvertAsync loads a background picture through the caller's resource loader
 * and copies the input into memory. It draws the background and then the input onto a blank canvas
 * and encodes the result at quality 90. The caller owns the returned memory stream.
 */
using Obroren.PlugIns;
using System;
using System.Collections.Generic;
using System.Composition;
using SkiaSharp;
using System.IO;
using System.Threading.Tasks;

namespace Obroren.ContentConverters.ImageThumnailCreator
{
    [Export(typeof(IContentConvertor))]
    public class ImageThumnailCreator : IContentConvertor, IPlugIn
    {
        /// <summary>
        /// Extensions are listed without a leading dot. A new list is built on each access, so
        /// changes made by a caller are not kept.
        /// </summary>
        List<string> IContentConvertor.InputTypes => new List<string> { "jpg", "jpeg", "png", "gif", "bmp", "webp" };

        // The preview service asks for renderers by this name ("tmb.jpg" in its default Renderers).
        string IContentConvertor.OutputType => "tmb.jpg";

        string IPlugIn.Title => "Image Thumbnail Creator";

        Dictionary<string, object> IPlugIn.DefaultSettings => new Dictionary<string, object> { { "MaxFileSize", "5" } };

        string IPlugIn.SettingsJsonSchema => "{\"schema\":{\"title\":\"Thumbnail Settings\",\"type\":\"object\",\"properties\":{\"MaxFileSize\":{\"type\":\"string\",\"title\":\"Max file size (MB)\"}}}}";

        async Task<Stream> IContentConvertor.ConvertAsync(string fileName, Stream stream, string templateName, Func<string, Task<byte[]>> resourceLoader, Dictionary<string, object> options)
        {
            var outputStream = new MemoryStream();

            // SkiaSharp (runs on Linux) in place of GDI+.
            using (var backgroundStream = new MemoryStream(await resourceLoader("arrow1.png")))
            using (SKBitmap background = SKBitmap.Decode(backgroundStream))
            using (var diagramStream = new MemoryStream())
            {
                await stream.CopyToAsync(diagramStream);
                // Decoding reads from the current position, which the copy left at the
                // end.
                diagramStream.Seek(0, SeekOrigin.Begin);
                using (SKBitmap diagram = SKBitmap.Decode(diagramStream))
                {
                    // Both bitmaps are drawn unscaled at 0,0, so pixels beyond 100 on either axis
                    // are cropped. The input image is layered over the background.
                    using var image = new SKBitmap(100, 100);
                    using (var graphics = new SKCanvas(image))
                    {
                        graphics.DrawBitmap(background, 0, 0);
                        graphics.DrawBitmap(diagram, 0, 0);
                    }

                    using SKImage snapshot = SKImage.FromBitmap(image);
                    using SKData jpeg = snapshot.Encode(SKEncodedImageFormat.Jpeg, 90);
                    jpeg.SaveTo(outputStream);
                }
            }

            // The stream is rewound after the write so that the caller reads the JPEG from its
            // first byte.
            outputStream.Seek(0, SeekOrigin.Begin);

            return outputStream;
        }
    }
}
