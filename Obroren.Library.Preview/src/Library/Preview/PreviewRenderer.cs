/*
 * Converts one stored file to PDF and writes it into the preview cache under its checksum. It does
 * nothing for collections, for extensions the conversion service cannot turn into PDF, for blank
 * checksums, or when the cached file already exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Obroren.Base;
using Obroren.Base.Interfaces;
using Obroren.Common;

namespace Obroren.Library.Preview
{
	internal static class PreviewRenderer
	{
		public static void RenderPdf(IContentConversionService contentConversionService,IGetContentOperation getContentOperation, string cachePath, string path, string checkSum)
		{
			try
			{
				if (ResourcePath.Create(path).IsCollectionPath())
				{
					return;
				}
				var entryPath = new EntryPath(path);
				var fileExtension = entryPath.GetExtension();
				// The leading dot is stripped to match the bare extensions returned by
				// GetTypesByOutput; for example ".docx" becomes "docx".
				if (fileExtension.StartsWith("."))
				{
					fileExtension = fileExtension.Substring(1);
				}
				var possiblePreviewTypes = contentConversionService.GetTypesByOutput("pdf");
				if (!possiblePreviewTypes.Contains(fileExtension))
				{
					return;
				}

				if (string.IsNullOrWhiteSpace(checkSum))
				{
					return;
				}

				var cacheFile = cachePath + checkSum;
				if (File.Exists(cacheFile))
				{
					return;
				}

				// Content is read as a locally built user named administrator in the
				// administrators role, not as the caller, so the cached PDF is the same whoever
				// triggers it.
				var ui = new UserInfo("administrator", true, new List<RoleInfo>
				{
					new RoleInfo(new RoleId("administrators"))
				});

				using (MemoryStream stream = new MemoryStream(getContentOperation.GetContent(ui, entryPath)))
				{
					// The converter's result is cast to MemoryStream, so any other stream type
					// makes this line throw InvalidCastException.
					using (MemoryStream streamContainer = (MemoryStream)contentConversionService.Convert(entryPath.GetFileName(), "pdf", stream))
					{
						File.WriteAllBytes(cacheFile, streamContainer.ToArray());
					}
				}
			}
			catch (Exception exception)
			{
				throw exception;
			}
		}
	}
}
