using Obroren.PlugIns;
using System;
using System.Collections.Generic;
using System.Composition;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;

namespace Obroren.ContentConverters.ImageThumnailCreator
{
    [Export(typeof(IContentConvertor))]
    public class ImageThumnailCreator : IContentConvertor, IPlugIn
    {
        List<string> IContentConvertor.InputTypes => null;

        string IContentConvertor.OutputType => "jpeg";

        async Task<Stream> IContentConvertor.ConvertAsync(string fileName, Stream stream, string templateName, Func<string, Task<byte[]>> resourceLoader, Dictionary<string, object> options)
        {
            var outputStream = new MemoryStream();

            // GDI+ needs each source stream open while its Image lives, so drawing stays inside
            // these usings.
            using (var backgroundStream = new MemoryStream(await resourceLoader("arrow1.png")))
            using (Image background = Image.FromStream(backgroundStream))
            using (var diagramStream = new MemoryStream())
            {
                await stream.CopyToAsync(diagramStream);
                // Image.FromStream reads from the current position, which the copy left at the
                // end.
                diagramStream.Seek(0, SeekOrigin.Begin);
                using (Image diagram = Image.FromStream(diagramStream))
                {
                    // Both images are drawn unscaled at the origin, so anything past 100x100
                    // pixels is cropped.
                    var image = new Bitmap(100, 100);
                    using (Graphics graphics = Graphics.FromImage(image))
                    {
                        graphics.DrawImageUnscaled(background, new Point());
                        graphics.DrawImageUnscaled(diagram, new Point());
                    }

                    image.Save(outputStream, System.Drawing.Imaging.ImageFormat.Jpeg);
                }
            }

            // Rewind so the caller, which owns this stream, reads from the start.
            outputStream.Seek(0, SeekOrigin.Begin);

            return outputStream;
        }
    }
}
