/*
 * GZip helpers compress and decompress files, strings and in-memory streams. GZipStream closes the
 * destination MemoryStream when it is disposed, so callers of the compressing methods can still
 * call ToArray on the result but cannot seek it or read it. Decompression copies data in 4096-byte
 * chunks or through CopyTo. CompressString and UnCompressString pair up because both use UTF-8.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.IO.Compression;

namespace ElteTor.Aliexpress.Common.Utility
{
    /// <summary>
    /// 对文件或字符压缩
    /// </summary>
    public class ZipClass
    {
        /// <summary>
        /// 压缩文件
        /// </summary>
        /// <param name="path">文件路径</param>
        public static MemoryStream CompressFile(string path)
        {
            FileStream sourceFile = File.OpenRead(path);
            MemoryStream destFile = new MemoryStream();
            // The whole file is loaded into one buffer sized from its length, so memory use grows
            // with the file's size.
            byte[] buffer = new byte[sourceFile.Length];
            sourceFile.Read(buffer, 0, buffer.Length);

            using (GZipStream output = new GZipStream(destFile,
                CompressionMode.Compress))
            {
                output.Write(buffer, 0, buffer.Length);
            }
            sourceFile.Close();
            return destFile;
        }

        //压缩
        /// <summary>  
        /// 压缩字符  
        /// </summary>  
        /// <param name="text">字符</param>  
        public static MemoryStream CompressString(string text)
        {
            MemoryStream destFile = new MemoryStream(); 
            // UTF-8 holds every character; UnCompressString decodes with it too.
            byte[] buffer = Encoding.UTF8.GetBytes(text);
            using (GZipStream zipStream = new GZipStream(destFile,
                                                           CompressionMode.Compress))
            {
                // Disposing zipStream at the end of this block writes the GZip trailer, so the
                // data in destFile is complete only after the block ends.
                zipStream.Write(buffer, 0, buffer.Length);
            }
            return destFile;
        } 

        /// <summary>  
        /// 解压字符  
        /// </summary>  
        /// <param name="byteSource">字符</param>    
        public static string UnCompressString(byte[] byteSource)
        {
            using (var zipStream = new MemoryStream())
            {
                using (var zip = new MemoryStream(byteSource))
                {
                    // Decompresses fully into memory before decoding as UTF-8.
                    var gzip = new GZipStream(zip, CompressionMode.Decompress);

                    // CopyTo pulls every decompressed byte into zipStream before any decoding
                    // happens.
                    gzip.CopyTo(zipStream);

                    gzip.Close();

                    byte[] unZip = zipStream.ToArray();

                    return Encoding.UTF8.GetString(unZip, 0, unZip.Length);
                }
            }
        }  

        /// <summary>  
        /// 解压  
        /// </summary>  
        /// <param name="zipSource">字符</param>    
        public static MemoryStream UnCompressFile(MemoryStream zipSource)
        {
            // zipSource is read from its current position, so a stream that was just written needs
            // its Position reset to 0 first. zipSource is closed before the method returns.
            MemoryStream destFile = new MemoryStream();

            byte[] buffer = new byte[4096];
            int read;
            using (GZipStream sourceFile = new GZipStream(zipSource,
                CompressionMode.Decompress, false))
            {

                while ((read = sourceFile.Read(buffer, 0, buffer.Length)) > 0)
                {
                    // Only the count actually read is written, because the last chunk is usually
                    // shorter than 4096 bytes.
                    destFile.Write(buffer, 0, read);
                }
            }
            zipSource.Close();
            // Writing has left destFile positioned at its end, so callers must set Position to 0
            // before reading it.
            return destFile;
        } 

        /// <summary>
        /// 解压文件
        /// </summary>
        /// <param name="path">文件路径</param>
        public static void UnCompressFile(string path)
        {
            FileStream sourceFile = File.OpenRead(path);
            // The output path drops the last extension, for example "a.txt.gz" becomes "a.txt". A
            // file name with no '.' makes index -1, which throws.
            int index = path.LastIndexOf('.', path.Length - 1, Path.GetFileName(path).Length);
            // File.Create overwrites any existing file at that path.
            FileStream destFile = File.Create(path.Substring(0, index));
            byte[] buffer = new byte[4096];
            int read;
            try
            {
                using (GZipStream input = new GZipStream(sourceFile,
                    CompressionMode.Decompress, false))
                {
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        destFile.Write(buffer, 0, read);
                    }
                }
            }
            finally
            {
                // Both streams are closed even when decompression throws. In that case the output
                // file is left holding whatever was written before the failure.
                sourceFile.Close();
                destFile.Close();
            }
        }

    }
}
