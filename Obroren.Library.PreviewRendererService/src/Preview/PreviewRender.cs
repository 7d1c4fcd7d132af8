/*
 * Fetches an entry's raw bytes for the given user, has the conversion service turn them into the
 * requested output type, and returns the converted bytes as a successful Result. Any exception
 * along the way comes back as a failed Result instead.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Obroren.Base;
using Obroren.Functional;
using Obroren.Types;

namespace Obroren.Library.Preview
{
    internal static class PreviewRender
    {
        public static async Task<Result<byte[]>> RenderAsync(IUserInfo currentUser,
            IContentConversionService contentConversionService, IGetContentOperation getContentOperation,
            EntryPath entryPath, string outputType)
        {
            try
            {
                byte[] content = await getContentOperation.GetContentAsync(currentUser, entryPath, new Dictionary<string, string>());
                using (var rawContentStream = new MemoryStream(content))
                {
                    // When the converter asks for a named resource, this callback prefixes the
                    // name with the Res root container value and reads it as the same user.
                    var convertedContentStream = await contentConversionService.ConvertAsync(entryPath.GetFileName(),
                        outputType, rawContentStream, string.Empty,
                        name => getContentOperation.GetContentAsync(currentUser, new EntryPath(Constants.RootContainers.Res.Value + name), new Dictionary<string, string>()));
                    // The cast expects the converter to hand back a MemoryStream; any other stream
                    // type throws here and is caught below.
                    using (var msOuput = (MemoryStream)convertedContentStream)
                    {
                        return Result<byte[]>.Ok(msOuput.ToArray());;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures from the fetch, the conversion or the cast all end up here instead of
                // propagating to the caller.
                return Result<byte[]>.Fail(ex);
            }
        }
    }
}
