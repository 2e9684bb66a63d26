// Part of the stand-in of the bookstore server: writes the EBK3 layout that Galdalio.elleRia.EBK3.Ebk3Open documents.
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace BookServer
{
    /// <summary>
    /// One chapter to write; Index is 0-based.
    /// </summary>
    public class Ebk3Chapter
    {
        public int Index;
        public string Name;
        public string Text;
    }

    /// <summary>
    /// Writes EBK3 books, heads and single chapters.
    /// </summary>
    public static class Ebk3Writer
    {
        /// <summary>
        /// A whole book file: the head followed by each chapter.
        /// </summary>
        public static byte[] Book(string name, string author, string publisher, IEnumerable<Ebk3Chapter> chapters)
        {
            MemoryStream file = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(file);
            writer.Write(Encoding.ASCII.GetBytes("EBK3"));
            WriteString(writer, name);
            WriteString(writer, author);
            WriteString(writer, publisher);
            foreach (Ebk3Chapter chapter in chapters)
            {
                writer.Write(Chapter(chapter.Index, chapter.Name, chapter.Text));
            }
            writer.Flush();
            return file.ToArray();
        }

        /// <summary>
        /// A head-only file (a type=3 download): no chapters.
        /// </summary>
        public static byte[] Head(string name, string author, string publisher)
        {
            return Book(name, author, publisher, new Ebk3Chapter[0]);
        }

        /// <summary>
        /// One chapter record: the body of one chapter download.
        /// </summary>
        public static byte[] Chapter(int index, string name, string text)
        {
            byte[] raw = Encoding.Unicode.GetBytes(text);
            MemoryStream packed = new MemoryStream();
            using (ZLibStream zlib = new ZLibStream(packed, CompressionLevel.Optimal, true))
            {
                zlib.Write(raw, 0, raw.Length);
            }
            MemoryStream record = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(record);
            writer.Write(index);
            WriteString(writer, name);
            writer.Write(raw.Length);
            writer.Write((int)packed.Length);
            writer.Write(packed.ToArray());
            writer.Flush();
            return record.ToArray();
        }

        private static void WriteString(BinaryWriter writer, string text)
        {
            byte[] bytes = Encoding.Unicode.GetBytes(text ?? "");
            writer.Write(bytes.Length);
            writer.Write(bytes);
        }
    }
}
