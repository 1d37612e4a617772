/*
 * Exercises FileReadWrite and ZipClass against real files under a temporary folder. xUnit builds a
 * fresh class instance for each test and calls Dispose afterwards, so each test gets its own
 * folder, which is then deleted. Text, binary and byte writers are checked by reading their output
 * back, and readers are checked on a missing file. Isolated-storage writes are looked up in the
 * store tied to the library's assembly evidence, and the gzip helpers are checked by round trips.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.IO.IsolatedStorage;
using System.Security.Policy;
using System.Text;
using Xunit;

namespace ElteTor.Aliexpress.Common.Utility.Tests
{
    public class FileTests : IDisposable
    {
        /// <summary>
        /// A GUID name keeps runs from sharing files; only the code under test or the zip test
        /// creates the folder.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
        }

        [Fact]
        public void CheckFileNamePathDirectoryCreatesTheFolder()
        {
            Assert.True(FileReadWrite.CheckFileNamePathDirectory(dir + "/a/b/c.txt"));
            Assert.True(Directory.Exists(dir + "/a/b"));
            // A bare file name has no directory part to create, so the check reports false.
            Assert.False(FileReadWrite.CheckFileNamePathDirectory("c.txt"));
        }

        [Fact]
        public void TextWritersCreateAppendAndReadBack()
        {
            string file = dir + "/text/log.txt";
            FileReadWrite.FileStreamStreamWrite(file, "one", FileMode.Create);
            FileReadWrite.FileStreamShareWrite(file, "二", FileMode.Append);
            // Each write ends with a line break, and the shared writer in Append mode keeps the
            // first line.
            Assert.Equal("one" + Environment.NewLine + "二" + Environment.NewLine, FileReadWrite.FileStreamStreamRead(file));

            FileReadWrite.FileStreamStreamWrite(file, "three", FileMode.Create);
            Assert.Equal("three" + Environment.NewLine, FileReadWrite.FileStreamStreamRead(file));
        }

        [Fact]
        public void BinaryWritersReadBack()
        {
            FileReadWrite.FileStreamBinaryWriter(dir + "/bin/s.dat", "文本", FileMode.Create);
            Assert.Equal("文本", FileReadWrite.FileStreamBinaryReader(dir + "/bin/s.dat"));

            FileReadWrite.FileStreamBinaryWriter(dir + "/bin/b.dat", new byte[] { 1, 0, 255 }, FileMode.Create);
            Assert.Equal(new byte[] { 1, 0, 255 }, FileReadWrite.FileStreamReaderByte(dir + "/bin/b.dat"));
        }

        [Fact]
        public void ReadersRefuseAMissingFile()
        {
            // Assert.Throws matches the exact type, so the readers must throw the base Exception
            // and not a subclass.
            Assert.Throws<Exception>(() => FileReadWrite.FileStreamStreamRead(dir + "/none"));
            Assert.Throws<Exception>(() => FileReadWrite.FileStreamBinaryReader(dir + "/none"));
            Assert.Throws<Exception>(() => FileReadWrite.FileStreamReaderByte(dir + "/none"));
        }

        [Fact]
        public void IsolatedStorageWriteCreatesTheFolderInTheLibrarysStore()
        {
            string folder = Guid.NewGuid().ToString("N");
            FileReadWrite.IsolatedStorageFileStreamStreamWrite(folder + "\\f.txt", "hello", FileMode.Create);

            // The file written with a backslash path is found here under a forward-slash path, and
            // the test deletes it and its folder afterwards.
            using (var store = IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null, typeof(FileReadWrite).Assembly.Evidence, typeof(Url)))
            {
                using (var reader = new StreamReader(store.OpenFile(folder + "/f.txt", FileMode.Open)))
                    Assert.Equal("hello" + Environment.NewLine, reader.ReadToEnd());
                store.DeleteFile(folder + "/f.txt");
                store.DeleteDirectory(folder);
            }
        }

        [Fact]
        public void ZipClassRoundTripsStringsStreamsAndFiles()
        {
            Assert.Equal("压缩 text", ZipClass.UnCompressString(ZipClass.CompressString("压缩 text").ToArray()));

            Directory.CreateDirectory(dir);
            // Ten thousand repeated bytes compress well, so the zipped output must be shorter than
            // the input.
            byte[] data = Encoding.UTF8.GetBytes(new string('x', 10000) + "end");
            File.WriteAllBytes(dir + "/a.txt", data);
            byte[] zipped = ZipClass.CompressFile(dir + "/a.txt").ToArray();
            Assert.True(zipped.Length < data.Length);
            Assert.Equal(data, ZipClass.UnCompressFile(new MemoryStream(zipped)).ToArray());

            File.WriteAllBytes(dir + "/b.txt.gz", zipped);
            // The file overload writes its output beside the archive with the .gz extension
            // dropped.
            ZipClass.UnCompressFile(dir + "/b.txt.gz");
            Assert.Equal(data, File.ReadAllBytes(dir + "/b.txt"));
        }
    }
}
