// Part of the stand-in of the bookstore server: its own small catalog of books (names,
// authors, prices, chapters of original placeholder text), the four sample books that the
// app ships, and a blank cover.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BookServer
{
    /// <summary>
    /// One book of the catalog.
    /// </summary>
    public sealed class StoreBook
    {
        public int Id;
        public string Name;
        public string Author;
        public string Publisher = "示例出版社";
        /// <summary>Price in 阅点 (reading points); 0 is free.</summary>
        public int Price;
        /// <summary>IsTip of the free reply, and of the charging reply when the account can pay: "1" asks, "0" goes on (charges silently).</summary>
        public string IsTip = "1";
        public bool NeedLogin;
        public bool Serial;
        public List<Ebk3Chapter> Chapters;

        public string FileName { get { return "《" + Name + "》.ebk3"; } }

        public byte[] Book(int chapterCount) { return Ebk3Writer.Book(Name, Author, Publisher, Chapters.Take(chapterCount)); }
        public byte[] Book() { return Book(Chapters.Count); }
        public byte[] Head() { return Ebk3Writer.Head(Name, Author, Publisher); }
        /// <summary>cp is 1-based, as the app sends it.</summary>
        public byte[] Chapter(int cp) { Ebk3Chapter c = Chapters[cp - 1]; return Ebk3Writer.Chapter(c.Index, c.Name, c.Text); }
    }

    public static class Catalog
    {
        static readonly string[] Titles = { "初见", "雨夜", "旧信", "远行", "转机", "重逢", "夜谈", "归途", "风起", "灯火" };

        /// <summary>
        /// Books the store serves, found by id. The two serial sample books are here with more
        /// chapters than the app ships, so that chapter updates show.
        /// </summary>
        public static readonly IReadOnlyList<StoreBook> Books = new[]
        {
            Make(2000001, "青石巷的春天", "林晚舟", 0, "0", false, false, 6,
                "巷口的老槐树又发了新芽，卖豆花的担子一早就停在树下。",
                "阿禾把自行车推过青石板，车铃叮当，惊起了屋檐上的麻雀。",
                "邻居家的收音机在放一段旧戏，唱腔拖得很长。",
                "傍晚下了一阵小雨，石缝里的青苔显得更绿了。"),
            Make(2000002, "远山来信", "周一苇", 200, "1", false, false, 6,
                "邮递员每周只上山一次，信封上总沾着一点泥土。",
                "她把来信按日期排好，用一根细麻绳捆起来。",
                "信里写着山那边的收成，也写着一条新修的路。",
                "回信写了三遍才寄出，最后一遍只剩短短几行。"),
            Make(2000003, "星河旅店", "沈知白", 100, "0", false, false, 6,
                "旅店建在公路尽头，招牌上的灯只亮着一半。",
                "店主给每位客人泡一壶粗茶，从不打听他们从哪里来。",
                "夜里屋顶可以看见整条银河，客人们常常在那里坐到很晚。",
                "第二天清早，登记簿上又多了一行陌生的名字。"),
            Make(2000004, "千灯夜渡", "顾长风", 5000, "1", false, false, 6,
                "渡口的船夫说，今晚江上会有一千盏河灯。",
                "少年攥着一张旧船票，在人群里找一个记不清模样的人。",
                "灯火顺水漂远，岸边的笑声渐渐低了下去。",
                "最后一班渡船靠岸时，雾已经漫过了石阶。"),
            Make(2000005, "听雨楼", "苏小满", 0, "0", true, false, 6,
                "听雨楼只在下雨的日子开门，楼上摆着七张旧木桌。",
                "说书人收起折扇，等窗外的雨声先讲完这一段。",
                "来听书的人不多，却总有一个位置空着。",
                "雨停的时候，楼下的石板路亮得像一面镜子。"),
            Make(2000006, "白鹭洲", "陈望", 0, "0", false, true, 12,
                "江心的沙洲上住着一群白鹭，也住着一位守灯塔的老人。",
                "每到涨水的季节，老人就把小船拴在最高的那棵柳树上。",
                "少女划船来送信，顺便带来了岸上的新消息。",
                "夜里灯塔亮起，白鹭在光里飞过，又落回芦苇丛中。"),
            Make(1012717, "近身保镖", "示例作者甲", 0, "0", false, true, 30,
                "清晨六点，他照例绕着小区跑完三圈，再检查一遍车里的装备。",
                "雇主的行程表写得密密麻麻，他用红笔圈出了几处需要留意的地方。",
                "电梯门打开的一瞬间，他下意识地侧身，挡在了门口。",
                "晚上回到住处，他把今天的经过写进笔记本，字迹工整。"),
            Make(1025118, "三个皇上一个妃", "示例作者乙", 0, "0", false, true, 24,
                "宫墙下的海棠开得正盛，小宫女提着灯笼匆匆走过回廊。",
                "她在案前研墨，听见远处传来更鼓，便把写了一半的信收进袖中。",
                "御花园里的棋局还没下完，执棋的人却迟迟没有落子。",
                "月色如水，殿前的石阶上落满了花瓣，没有人去扫。"),
            Make(2000007, "南风驿", "许一帆", 0, "1", false, false, 6,
                "驿站门前的旗子被南风吹得笔直，马槽里还剩半槽清水。",
                "驿丞把来往的文书一一登记，字写得又小又密。",
                "傍晚来了一队商客，卸下的货箱里装着新茶。",
                "夜半起了风，檐下的铜铃响了很久才停。"),
        };

        /// <summary>
        /// The four sample books that the app ships (A/App.xaml.cs SaveDefaultBook), with the
        /// number of chapters that the shipped copy holds.
        /// </summary>
        public static readonly IReadOnlyList<KeyValuePair<StoreBook, int>> Samples = new[]
        {
            new KeyValuePair<StoreBook, int>(Make(0, "金陵十三钗", "示例作者丙", 0, "1", false, false, 8,
                "城南的钟声在黄昏里响了三下，巷子里的灯一盏盏亮起来。",
                "她把旧书整理好放回木箱，窗外的风带着一点潮湿的味道。",
                "院里的人各自忙着，谁也没有说起明天要去哪里。",
                "夜深了，桌上的茶已经凉透，只有纸页翻动的声音。"), 8),
            new KeyValuePair<StoreBook, int>(Make(0, "看懂世界格局的第一本书2", "示例作者丁", 0, "1", false, false, 8,
                "这一章用一张简单的地图说明：河流、港口和道路决定了货物怎样流动。",
                "作者提醒读者，任何判断都要先看清数据从哪里来。",
                "书中的例子都是虚构的城邦，用来说明合作与竞争如何并存。",
                "读到这里，不妨合上书，想一想身边的集市是怎样运转的。"), 8),
            new KeyValuePair<StoreBook, int>(Find(1012717), 26),
            new KeyValuePair<StoreBook, int>(Find(1025118), 20),
        };

        /// <summary>
        /// A blank 8x8 grey baseline JPEG, used for every cover.
        /// </summary>
        public static readonly byte[] Cover = BuildCover();

        public static StoreBook Find(int id)
        {
            return Books.FirstOrDefault(b => b.Id == id);
        }

        /// <summary>
        /// Writes the four sample books and their covers: dir/《…》.ebk3 and dir/《…》.jpg.
        /// </summary>
        public static void WriteSamples(string dir)
        {
            Directory.CreateDirectory(dir);
            foreach (KeyValuePair<StoreBook, int> sample in Samples)
            {
                File.WriteAllBytes(Path.Combine(dir, sample.Key.FileName), sample.Key.Book(sample.Value));
                File.WriteAllBytes(Path.Combine(dir, sample.Key.FileName.Replace(".ebk3", ".jpg")), Cover);
            }
        }

        static StoreBook Make(int id, string name, string author, int price, string isTip, bool needLogin, bool serial, int count, params string[] lines)
        {
            List<Ebk3Chapter> chapters = new List<Ebk3Chapter>();
            for (int n = 1; n <= count; n++)
            {
                string text = "　　" + lines[n % 4] + lines[(n + 1) % 4] + lines[(n + 2) % 4] + "\n"
                    + "　　这是《" + name + "》的第" + n + "章，文字只是占位的示例。" + lines[(n + 3) % 4] + "\n";
                chapters.Add(new Ebk3Chapter { Index = n - 1, Name = "第" + n + "章 " + Titles[(n - 1) % Titles.Length], Text = text });
            }
            return new StoreBook { Id = id, Name = name, Author = author, Price = price, IsTip = isTip, NeedLogin = needLogin, Serial = serial, Chapters = chapters };
        }

        // SOI, a quantisation table of ones, one 8x8 grey component, one-code Huffman tables
        // (DC category 0, AC end of block), the scan (bits 0 0 padded with ones), EOI.
        static byte[] BuildCover()
        {
            List<byte> b = new List<byte> { 0xFF, 0xD8, 0xFF, 0xDB, 0x00, 0x43, 0x00 };
            b.AddRange(Enumerable.Repeat((byte)1, 64));
            b.AddRange(new byte[] { 0xFF, 0xC0, 0x00, 0x0B, 0x08, 0x00, 0x08, 0x00, 0x08, 0x01, 0x01, 0x11, 0x00 });
            foreach (byte table in new byte[] { 0x00, 0x10 })
            {
                b.AddRange(new byte[] { 0xFF, 0xC4, 0x00, 0x14, table, 0x01 });
                b.AddRange(new byte[16]);
            }
            b.AddRange(new byte[] { 0xFF, 0xDA, 0x00, 0x08, 0x01, 0x01, 0x00, 0x00, 0x3F, 0x00, 0x3F, 0xFF, 0xD9 });
            return b.ToArray();
        }
    }
}
