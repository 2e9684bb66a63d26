// EBK3 book file, as this reader takes it. Integers are 32-bit little-endian; a "string" is
// an integer byte count followed by that many bytes of UTF-16LE text.
//
//   "EBK3"                      4 ASCII bytes
//   book name                   string
//   author                      string ("" when unknown)
//   publisher                   string ("" when unknown)
//   chapter record, repeated to the end of the file (none in a head-only file):
//     index                     integer, 0-based, in any order, with gaps allowed
//     name                      string
//     text length               integer, bytes of the UTF-16LE chapter text
//     content length            integer, bytes of the content below
//     content                   the UTF-16LE chapter text, zlib-compressed
//
// The body of one chapter download is exactly one chapter record, so appending a chapter
// writes that record at the end of the file and rewrites nothing; a chapter whose index is
// already in the file is not appended again.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text;

namespace Galdalio.elleRia.EBK3
{
    /// <summary>
    /// One chapter record of an EBK3 book.
    /// </summary>
    public class ChapterListModel
    {
        /// <summary>
        /// The book's own chapter number, 0-based.
        /// </summary>
        public int chapter_index1;

        public string chapter_name_data8;

        /// <summary>
        /// Bytes of the decompressed UTF-16LE text (characters = bytes / 2).
        /// </summary>
        public int chapter_content_decompress_length6;
    }

    /// <summary>
    /// Header of an EBK3 book.
    /// </summary>
    public class EBK3HeadInfoModel
    {
        public string author10;

        public string publisher12;
    }

    /// <summary>
    /// Reads EBK3 books from isolated storage and appends downloaded chapters to them. Open
    /// reads the whole file into memory, so no file stays open between calls.
    /// </summary>
    public class Ebk3Open
    {
        private List<ChapterListModel> chapters;

        private List<byte[]> contents;

        /// <summary>
        /// Reads the book; 0 on success, 1 when the file is not an EBK3 book.
        /// </summary>
        public int EBK3Open(string file)
        {
            EBK3Close();
            MemoryStream data = new MemoryStream();
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (Stream stream = store.OpenFile(file, FileMode.Open, FileAccess.Read))
            {
                stream.CopyTo(data);
            }
            data.Position = 0;
            BinaryReader reader = new BinaryReader(data);
            if (ReadHead(reader) == null)
            {
                return 1;
            }
            List<KeyValuePair<ChapterListModel, byte[]>> records = new List<KeyValuePair<ChapterListModel, byte[]>>();
            while (data.Position < data.Length)
            {
                ChapterListModel chapter = ReadChapter(reader);
                records.Add(new KeyValuePair<ChapterListModel, byte[]>(chapter, reader.ReadBytes(reader.ReadInt32())));
            }
            records = records.OrderBy(r => r.Key.chapter_index1).ToList();
            chapters = records.Select(r => r.Key).ToList();
            contents = records.Select(r => r.Value).ToList();
            return 0;
        }

        /// <summary>
        /// Forgets the open book; safe when nothing is open.
        /// </summary>
        public void EBK3Close()
        {
            chapters = null;
            contents = null;
        }

        /// <summary>
        /// Chapters of the open book sorted by chapter_index1; null when it holds none.
        /// </summary>
        public List<ChapterListModel> EBK3GetChapterList()
        {
            return chapters != null && chapters.Count > 0 ? chapters : null;
        }

        /// <summary>
        /// Text of the chapter at position i of the chapter list; null on failure.
        /// </summary>
        public string EBK3GetChapter(int i)
        {
            if (contents == null || i < 0 || i >= contents.Count)
            {
                return null;
            }
            try
            {
                MemoryStream text = new MemoryStream();
                using (ZLibStream zlib = new ZLibStream(new MemoryStream(contents[i]), CompressionMode.Decompress))
                {
                    zlib.CopyTo(text);
                }
                return Encoding.Unicode.GetString(text.ToArray());
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Appends one downloaded chapter record to the book file, unless its index is there already.
        /// </summary>
        public void EBK3AppendChap(string file, byte[] data)
        {
            BinaryReader record = new BinaryReader(new MemoryStream(data));
            int index = ReadChapter(record).chapter_index1;
            int length = record.ReadInt32();
            if (record.BaseStream.Position + length != data.Length)
            {
                throw new InvalidDataException("not one EBK3 chapter");
            }
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (Stream stream = store.OpenFile(file, FileMode.Open, FileAccess.ReadWrite))
            {
                BinaryReader reader = new BinaryReader(stream);
                if (ReadHead(reader) == null)
                {
                    throw new InvalidDataException("not an EBK3 book");
                }
                while (stream.Position < stream.Length)
                {
                    if (ReadChapter(reader).chapter_index1 == index)
                    {
                        return;
                    }
                    stream.Seek(reader.ReadInt32(), SeekOrigin.Current);
                }
                stream.Write(data, 0, data.Length);
            }
        }

        /// <summary>
        /// Author and publisher from the book's header; both "" while the file has no head to read
        /// (a download queued, still being written, or cut off).
        /// </summary>
        public EBK3HeadInfoModel EBKBookInfo(string file)
        {
            try
            {
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                using (Stream stream = store.OpenFile(file, FileMode.Open, FileAccess.Read))
                {
                    EBK3HeadInfoModel head = ReadHead(new BinaryReader(stream));
                    if (head != null)
                    {
                        return head;
                    }
                }
            }
            catch (Exception)
            {
            }
            return new EBK3HeadInfoModel { author10 = "", publisher12 = "" };
        }

        /// <summary>
        /// Reads the magic and the header; null when the magic is not "EBK3".
        /// </summary>
        private static EBK3HeadInfoModel ReadHead(BinaryReader reader)
        {
            if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "EBK3")
            {
                return null;
            }
            ReadString(reader);
            EBK3HeadInfoModel head = new EBK3HeadInfoModel();
            head.author10 = ReadString(reader);
            head.publisher12 = ReadString(reader);
            return head;
        }

        /// <summary>
        /// Reads a chapter record up to its content length.
        /// </summary>
        private static ChapterListModel ReadChapter(BinaryReader reader)
        {
            ChapterListModel chapter = new ChapterListModel();
            chapter.chapter_index1 = reader.ReadInt32();
            chapter.chapter_name_data8 = ReadString(reader);
            chapter.chapter_content_decompress_length6 = reader.ReadInt32();
            return chapter;
        }

        private static string ReadString(BinaryReader reader)
        {
            return Encoding.Unicode.GetString(reader.ReadBytes(reader.ReadInt32()));
        }
    }
}
