/*
 * Static helpers that write and read text or bytes, either in files on disk or in the per-user
 * isolated store of the calling assembly. Each disk writer first calls CheckFileNamePathDirectory
 * so the parent folder exists, then opens a FileStream with the caller's FileMode, so the mode
 * alone decides whether content is appended, replaced or rejected. The disk readers throw a plain
 * Exception when the file is missing. Writers and readers pair up by format: text lines are read
 * back by FileStreamStreamRead, a length-prefixed string by FileStreamBinaryReader, and raw bytes
 * by FileStreamReaderByte.
 */
using System.Text;
using System;
using System.IO;
using System.IO.IsolatedStorage;

namespace ElteTor.Aliexpress.Common.Utility
{
    public class FileReadWrite
    {
        /// <summary>
        /// 检查FileName中的文件名是否存在或被包含；如果（不存在）则创建文件及文件目录
        /// </summary>
        /// <param name="FileName">文件完整名称(包含文件及文件夹)</param>
        /// <returns>true：存在（包含文件夹与包含文件）；false：不存在(新增目录和文件)</returns>
        public static bool CheckFileNamePathDirectory(string FileName)
        {
            //判断路径文件夹及文件，然后流写
            int iIndexXie1 = FileName.LastIndexOf('\\');
            // The later of the last backslash and the last forward slash ends the folder part. For
            // a\b/c.txt the slash at index 3 wins, giving a\b; for a/b\c.txt the backslash at
            // index 3 wins, giving a/b.
            int iIndexXie2 = FileName.LastIndexOf('/');
            if (iIndexXie1 > -1 || iIndexXie2 > -1)
            {
                string sCursorDirPath = "";
                if (iIndexXie1 > -1)
                {
                    sCursorDirPath = FileName.Substring(0, iIndexXie1);
                }
                if (iIndexXie2 > iIndexXie1)
                {
                    sCursorDirPath = FileName.Substring(0, iIndexXie2);
                }
                //如果不存在该路径的目录，则新增目录
                if (!Directory.Exists(sCursorDirPath))
                {
                    Directory.CreateDirectory(sCursorDirPath);
                }
                // Returns true whenever a separator was found, whether the folder already existed
                // or was just created, and the file itself is neither checked nor created. A bare
                // file name with no separator returns false and creates nothing.
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// 文件写入(按行写入)：IsolatedStorageFile.IsolatedStorageFileStream
        /// </summary>
        /// <param name="sFilePath">存储路径及文件+后缀</param>
        /// <param name="WriteLineString">写入字符串</param>
        /// <param name="fFileMode">文件模式</param>
        public static void IsolatedStorageFileStreamStreamWrite(string sFilePath, string WriteLineString, FileMode fFileMode)
        {
            //获取storage然后流写
            using (IsolatedStorageFile isostore = IsolatedStorageFile.GetUserStoreForAssembly())
            {
                //如果不存在该路径的目录，则新增目录
                int iIndexXie = sFilePath.LastIndexOf('\\');
                // Only a backslash counts as a separator here, so a path written with forward
                // slashes gets no folder created before the stream opens.
                if (iIndexXie > -1)
                {
                    string sCursorDirPath = sFilePath.Substring(0, iIndexXie);
                    isostore.CreateDirectory(sCursorDirPath);
                }
                using (Stream stream = new IsolatedStorageFileStream(sFilePath, fFileMode, isostore))
                {
                    StreamWriter r = new StreamWriter(stream);
                    r.WriteLine(WriteLineString);
                    // The using blocks dispose the stream and the store but not the StreamWriter,
                    // so this Flush is what moves the buffered line into the stream before it
                    // closes.
                    r.Flush();
                }
            }
        }

        /// <summary>
        /// 文件写入(流写入)：FileStream
        /// </summary>
        /// <param name="sPathFileName">存储路径及文件+后缀</param>
        /// <param name="WriteLineString">写入字符串</param>
        /// <param name="fFileMode">文件模式</param>
        public static void FileStreamStreamWrite(string sPathFileName, string WriteLineString,
            FileMode fFileMode)
        {
            //判断路径文件夹及文件，然后流写
            CheckFileNamePathDirectory(sPathFileName);
            // WriteLine adds a line break after the text, so repeated calls with FileMode.Append
            // leave one entry per line, while FileMode.Create replaces the earlier content.
            using (FileStream fs = new FileStream(sPathFileName, fFileMode))
            {
                using (StreamWriter sw = new StreamWriter(fs, Encoding.UTF8))
                {
                    sw.WriteLine(WriteLineString);

                }
            }
        }

        /// <summary>
        /// 文件写入(流连续写入)：FileStream
        /// </summary>
        /// <param name="sPathFileName">存储路径及文件+后缀</param>
        /// <param name="WriteLineString">写入字符串</param>
        /// <param name="fFileMode">文件模式</param>
        public static void FileStreamShareWrite(string sPathFileName, string WriteLineString,
            FileMode fFileMode)
        {
            //判断路径文件夹及文件，然后流写
            CheckFileNamePathDirectory(sPathFileName);
            // FileShare.Write lets other handles hold the same file open for writing at the same
            // time. The logger calls this method with FileMode.Append, which works only with
            // write-only access like the FileAccess.Write given here.
            using (FileStream fs = new FileStream(sPathFileName, fFileMode, FileAccess.Write, FileShare.Write))
            {
                using (StreamWriter sw = new StreamWriter(fs, Encoding.UTF8))
                {
                    sw.WriteLine(WriteLineString);

                }
            }
        }

        /// <summary>
        /// 文件读取(流读取)：FileStream
        /// </summary>
        public static string FileStreamStreamRead(string sPathFileName)
        {
            if (!File.Exists(sPathFileName))
            {
                throw new Exception("指定的文件不存在");
            }
            // FileShare.ReadWrite lets the read go ahead while another handle, such as the shared
            // writer above, still has the file open.
            using (FileStream fs = new FileStream(sPathFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (StreamReader sr = new StreamReader(fs, Encoding.UTF8))
                {
                    string sprint = string.Empty;
                    while (sr.EndOfStream == false)
                    {
                        string sline_print = sr.ReadLine();
                        // ReadLine strips each line ending and Environment.NewLine is appended in
                        // its place, so the result always ends with a line break. A file holding
                        // a\r\nb returns a, newline, b, newline; an empty file returns an empty
                        // string.
                        sprint += sline_print + System.Environment.NewLine;
                    }
                    return sprint;

                }
            }
        }

        /// <summary>
        /// 文件写入(流写入：FileStream)
        /// </summary>
        /// <param name="sPathFileName">存储路径及文件+后缀</param>
        /// <param name="WriteLineString">写入字符串</param>
        /// <param name="fFileMode">文件模式</param>
        public static void FileStreamBinaryWriter(string sPathFileName, string WriteLineString, FileMode fFileMode)
        {
            //判断路径文件夹及文件，然后流写
            CheckFileNamePathDirectory(sPathFileName);
            using (FileStream fs = new FileStream(sPathFileName, fFileMode))
            {
                using (BinaryWriter binWriter = new BinaryWriter(fs))
                {
                    // BinaryWriter.Write(string) stores a length prefix before the UTF-8 bytes, so
                    // the file is not plain text and is read back by FileStreamBinaryReader.
                    binWriter.Write(WriteLineString);
                }
            }
        }

        /// <summary>
        /// 文件写入(流写入：FileStream)
        /// </summary>
        /// <param name="sPathFileName">存储路径及文件+后缀</param>
        /// <param name="WriteLineString">写入字符串</param>
        /// <param name="fFileMode">文件模式</param>
        public static void FileStreamBinaryWriter(string sPathFileName, byte[] WriteLineByte, FileMode fFileMode)
        {
            //判断路径文件夹及文件，然后流写
            CheckFileNamePathDirectory(sPathFileName);
            using (FileStream fs = new FileStream(sPathFileName, fFileMode))
            {
                using (BinaryWriter binWriter = new BinaryWriter(fs))
                {
                    // This overload writes the bytes as they are, with no length prefix, and
                    // FileStreamReaderByte reads them back.
                    binWriter.Write(WriteLineByte);
                }
            }
        }

        /// <summary>
        /// 文件读取(流读取)：FileStream
        /// </summary>
        public static string FileStreamBinaryReader(string sPathFileName)
        {
            if (!File.Exists(sPathFileName))
            {
                throw new Exception("指定的文件不存在");
            }
            using (FileStream fs = new FileStream(sPathFileName, FileMode.Open))
            {
                fs.Position = 0;
                using (BinaryReader binReader = new BinaryReader(fs))
                {
                    // ReadString reads a single length-prefixed string from the start of the file.
                    // After several appends only the first string is returned, and a file not
                    // written by FileStreamBinaryWriter gives garbled text or an end-of-stream
                    // exception.
                    return binReader.ReadString();
                }
            }
        }

        /// <summary>
        /// 文件读取(流读取)：FileStream
        /// </summary>
        public static byte[] FileStreamReaderByte(string sPathFileName)
        {
            if (!File.Exists(sPathFileName))
            {
                throw new Exception("指定的文件不存在");
            }
            using (FileStream fs = new FileStream(sPathFileName, FileMode.Open))
            {
                fs.Position = 0;
                using (BinaryReader binReader = new BinaryReader(fs))
                {
                    return binReader.ReadBytes((int)fs.Length);
                }
            }
        }
    }
}
