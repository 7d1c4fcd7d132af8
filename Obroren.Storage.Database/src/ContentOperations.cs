/*
 * Stores and reads content blobs as files under /DbStoreData, each named by the uppercase hex
 * SHA-512 of its bytes, so identical content is written only once and is later found by its
 * checksum. WriteBlopAsync returns that checksum, which callers keep and pass back to the
 * ReadBlopAsync overloads. The streaming overload hands off to ReadContentToStreamAsync, which
 * copies a byte range in chunks of 4096 bytes. Empty content maps to an empty checksum, and an
 * empty checksum reads back as no bytes.
 */
using Obroren.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Obroren.Storage.Database;

/// <summary>
/// Operations which work on the content of the files, such as copying parts of the content to stream, ...
/// </summary>
static class ContentOperations
{
    public static async Task<string> WriteBlopAsync(byte[] content)
    {
        // Empty content gets no file; the empty string returned here is the value both read
        // overloads treat as empty content.
        if (content.Length == 0)
            return String.Empty;
        String checkSum = GetSha512(content);
        var fileName = String.Concat(@"/DbStoreData/", checkSum, ".sha512");
        // A file with this name already holds bytes with the same hash, so the write is skipped
        // and the checksum is reused.
        if (File.Exists(fileName))
            return checkSum;
        await File.WriteAllBytesAsync(fileName, content);
        return checkSum;
    }

    public static async Task<byte[]> ReadBlopAsync(string hash)
    {
        if (string.IsNullOrEmpty(hash))
        {
            return Array.Empty<byte>();
        }

        var fileName = String.Concat(@"/DbStoreData/", hash, ".sha512");

        if (File.Exists(fileName))
            return await File.ReadAllBytesAsync(fileName);

        // A non-empty checksum with no matching file is an error rather than empty content.
        throw new FileNotFoundException("blop file not found " + fileName);
    }

    public static async Task ReadBlopAsync(string hash, long? startByte, long? endByte, Stream stream)
    {
        if (string.IsNullOrEmpty(hash))
        {
            new MemoryStream(Array.Empty<byte>()).CopyTo(stream);
            return;
        }

        var fileName = String.Concat(@"/DbStoreData/", hash, ".sha512");

        if (File.Exists(fileName))
            await ReadContentToStreamAsync(fileName, startByte, endByte, stream);
        else
        {
            throw new FileNotFoundException("blop file not found " + fileName);
        }
    }

    public static async Task ReadContentToStreamAsync(string fileSystemPath, long? startByte, long? endByte, Stream stream)
    {
        int bufferLength = 4096;

        var fileInfo = new FileInfo(fileSystemPath);

        using var originalFileStream = fileInfo.OpenRead();

        byte[] buffer = new byte[bufferLength];
        int sourceByte;
        // A missing startByte reads from 0 and a missing endByte reads to the file's length;
        // endByte is exclusive, so start 10 and end 5000 copy 4096 bytes, then 894, for 4990 in
        // all.
        int startOffset = !startByte.HasValue ? 0 : (int)startByte.Value;
        int finishOffset = !endByte.HasValue ? (int)originalFileStream.Length : (int)endByte.Value;

        originalFileStream.Seek(startOffset, SeekOrigin.Begin);
        do
        {
            // Each read asks for at most the buffer size or the bytes left before finishOffset;
            // when the two offsets meet, count is 0, the read returns 0 and the loop ends, as it
            // also does at end of file.
            int count = finishOffset - startOffset > bufferLength ? bufferLength : finishOffset - startOffset;
            sourceByte = await originalFileStream.ReadAsync(buffer, 0, count);
            if (sourceByte > 0)
                await stream.WriteAsync(buffer, 0, sourceByte);
            startOffset += sourceByte;
        }
        while (sourceByte > 0);
    }

    public static async Task<Int32> DeleteBlopAsync(string checkSum)
    {
        if (string.IsNullOrEmpty(checkSum))
            return 1;
        await Task.Delay(5);
        return 1;
    }

    public static String GetSha512(Byte[] data)
    {
        Byte[] checkSumHash;
        using (SHA512 shaM = SHA512.Create())
        {
            checkSumHash = shaM.ComputeHash(data);
        }

        // Each byte becomes two hex digits, so the checksum is always 128 characters, the maximum
        // length of the CheckSum columns.
        return string.Concat(checkSumHash.Select(b => b.ToString("x2"))).ToUpperInvariant();
    }
}
