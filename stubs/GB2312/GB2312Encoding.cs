// Stand-in of the outside GB2312 decoder that the library names GB2312.GB2312Encoding: it hands
// on to the GB2312 code page (936) that .NET ships in CodePagesEncodingProvider.
using System.Text;

namespace GB2312
{
    public class GB2312Encoding : Encoding
    {
        private static readonly Encoding gb2312 = CodePagesEncodingProvider.Instance.GetEncoding(936);

        public override string WebName => gb2312.WebName;
        public override int GetByteCount(char[] chars, int index, int count) => gb2312.GetByteCount(chars, index, count);
        public override int GetBytes(char[] chars, int charIndex, int charCount, byte[] bytes, int byteIndex) => gb2312.GetBytes(chars, charIndex, charCount, bytes, byteIndex);
        public override int GetCharCount(byte[] bytes, int index, int count) => gb2312.GetCharCount(bytes, index, count);
        public override int GetChars(byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex) => gb2312.GetChars(bytes, byteIndex, byteCount, chars, charIndex);
        public override int GetMaxByteCount(int charCount) => gb2312.GetMaxByteCount(charCount);
        public override int GetMaxCharCount(int byteCount) => gb2312.GetMaxCharCount(byteCount);
        public override Decoder GetDecoder() => gb2312.GetDecoder();
    }
}
