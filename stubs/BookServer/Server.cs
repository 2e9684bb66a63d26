// Part of the stand-in of the bookstore server: a small HTTP/1.1 server on 127.0.0.1 that the
// app reaches through its HTTP proxy setting. It reads the full URL of each request and
// answers by path and query (the host is ignored), from the catalog and an account store.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;

namespace BookServer
{
    public sealed class Account
    {
        public string UserName;
        public string Password;
        /// <summary>"0" auto-registered, "1" registered by the user (the app's rgt).</summary>
        public string RegisterType;
        public string NickName = "";
        /// <summary>In 阅点. Only GiveBalance raises it; recharge never does.</summary>
        public int Balance;
        public bool LoggedIn;
        public List<int> Owned = new List<int>();
        public List<int> Collected = new List<int>();
    }

    public sealed class Feedback
    {
        public string Content;   // p
        public string Contact;   // m
        public string QQ;        // q
    }

    public sealed class Server : IDisposable
    {
        const string App = "http://app.bookcloud.example/zybook/u/p/";
        const string UserPageUrl = App + "user.php?key=1U1";
        const string RechargePageUrl = App + "recharging.php?&action=cardpay&key=3R";
        static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        static readonly Encoding Utf8 = new UTF8Encoding(false);

        readonly object gate = new object();
        readonly TcpListener listener;
        readonly List<string> requests = new List<string>();
        readonly List<Account> accounts = new List<Account>();
        readonly List<Feedback> feedbacks = new List<Feedback>();
        readonly List<string> recharges = new List<string>();
        int nextAuto = 100001;

        /// <summary>Port 0 takes a free port; Port tells which after Start.</summary>
        public Server(int port = 0)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            accounts.Add(new Account { UserName = "reader01", Password = "123456", RegisterType = "1", NickName = "书友" });
        }

        public int Port { get; private set; }
        /// <summary>The proxy address to give the app (http_proxy or WebProxy).</summary>
        public string ProxyUrl { get { return "http://127.0.0.1:" + Port; } }
        /// <summary>Called with each request line (method and full URL) when set.</summary>
        public Action<string> Log;

        public IReadOnlyList<string> Requests { get { lock (gate) return requests.ToArray(); } }
        public IReadOnlyList<Feedback> Feedbacks { get { lock (gate) return feedbacks.ToArray(); } }
        /// <summary>URLs of the recharge attempts; every one was answered unpaid.</summary>
        public IReadOnlyList<string> Recharges { get { lock (gate) return recharges.ToArray(); } }

        public Account GetAccount(string userName)
        {
            lock (gate) return Find(userName);
        }

        /// <summary>The only way an account gets a balance (tests call it).</summary>
        public void GiveBalance(string userName, int amount)
        {
            lock (gate) Find(userName).Balance += amount;
        }

        public void Start()
        {
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient client;
                    try { client = await listener.AcceptTcpClientAsync(); }
                    catch (Exception) { return; }
                    _ = Task.Run(() => Serve(client));
                }
            });
        }

        public void Dispose()
        {
            listener.Stop();
        }

        // ---- HTTP ----

        sealed class Reply
        {
            public int Status = 200;
            public string Type;
            public byte[] Body;
            public string ContentRange;
        }

        void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream net = client.GetStream();
                    string[] lines = ReadHead(net).Split("\r\n");
                    string[] first = lines[0].Split(' ');
                    Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (string line in lines.Skip(1))
                    {
                        int colon = line.IndexOf(':');
                        if (colon > 0) headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                    }
                    string target = first[1];
                    if (target.StartsWith("/")) target = "http://" + (headers.TryGetValue("Host", out string host) ? host : "localhost") + target;
                    byte[] body = new byte[0];
                    if (headers.TryGetValue("Content-Length", out string length) && int.Parse(length) > 0)
                    {
                        if (headers.TryGetValue("Expect", out string expect) && expect.Contains("100-continue"))
                            net.Write(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
                        body = new byte[int.Parse(length)];
                        net.ReadExactly(body, 0, body.Length);
                    }
                    Reply reply;
                    lock (gate)
                    {
                        requests.Add(target);
                        Log?.Invoke(first[0] + " " + target);
                        reply = Handle(new Uri(target), headers, body);
                    }
                    StringBuilder head = new StringBuilder();
                    head.Append("HTTP/1.1 ").Append(reply.Status).Append(reply.Status switch { 200 => " OK", 206 => " Partial Content", 402 => " Payment Required", 416 => " Range Not Satisfiable", _ => " Not Found" }).Append("\r\n");
                    head.Append("Content-Type: ").Append(reply.Type).Append("\r\n");
                    if (reply.ContentRange != null) head.Append("Content-Range: ").Append(reply.ContentRange).Append("\r\n");
                    head.Append("Content-Length: ").Append(reply.Body.Length).Append("\r\nConnection: close\r\n\r\n");
                    net.Write(Encoding.ASCII.GetBytes(head.ToString()));
                    net.Write(reply.Body);
                }
                catch (Exception)
                {
                }
            }
        }

        static string ReadHead(Stream net)
        {
            List<byte> head = new List<byte>();
            while (head.Count < 4 || head[head.Count - 4] != '\r' || head[head.Count - 3] != '\n' || head[head.Count - 2] != '\r' || head[head.Count - 1] != '\n')
            {
                int b = net.ReadByte();
                if (b < 0) throw new EndOfStreamException();
                head.Add((byte)b);
            }
            return Utf8.GetString(head.ToArray(), 0, head.Count - 4);
        }

        static Dictionary<string, string> ParseQuery(string query)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (string pair in query.TrimStart('?').Split('&'))
            {
                int eq = pair.IndexOf('=');
                if (eq <= 0) continue;
                string key = Uri.UnescapeDataString(pair.Substring(0, eq).Replace('+', ' '));
                if (!result.ContainsKey(key)) result[key] = Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
            }
            return result;
        }

        static Reply Json(object value)
        {
            return new Reply { Type = "application/json; charset=utf-8", Body = Utf8.GetBytes(JsonSerializer.Serialize(value, JsonOptions)) };
        }

        static Reply Text(int status, string text)
        {
            return new Reply { Status = status, Type = "text/plain; charset=utf-8", Body = Utf8.GetBytes(text) };
        }

        // ---- routes ----

        Reply Handle(Uri url, Dictionary<string, string> headers, byte[] body)
        {
            string path = url.AbsolutePath;
            Dictionary<string, string> q = ParseQuery(url.Query);
            string Q(string key) { return q.TryGetValue(key, out string v) ? v : null; }
            Account user = Find(Q("usr"));

            if (path.EndsWith("/api.php"))
                return LinkConfig();
            if (path.EndsWith("/book.php") && url.Query.Contains("user.php?key=1U1"))
                return UserPage(user);
            if (path.EndsWith("/book.php"))
                return StorePage(Q("key") == "4B101" ? "女生频道" : Q("key") == "4B4" ? "男生频道" : Q("key") == "1K1" ? "分类" : Q("key") == "1P1" ? "排行榜" : Q("key") == "4B100" ? "畅销榜" : "书城", Catalog.Books);
            if (path.EndsWith("/search.php"))
                return StorePage("搜索" + (Q("kw") == null ? "" : "：" + Q("kw")), Catalog.Books.Where(b => Q("kw") == null || b.Name.Contains(Q("kw")) || b.Author.Contains(Q("kw"))));
            if (path.EndsWith("/register.php") && Q("action") == "autoRegisterByLoginName")
                return AutoRegister(user);
            if (path.EndsWith("/register.php"))
                return Register(Q("UserName"), Q("Password1"), Q("Password2"));
            if (path.EndsWith("/login.php"))
                return Login(Q("UserName"), Q("Password"));
            if (path.EndsWith("/user.php"))
                return UserAction(Q("action"), user, Q);
            if (path.EndsWith("/collect.php"))
                return Collect(user, Catalog.Find(int.Parse(Q("bid"))));
            if (path.EndsWith("/recharging.php") && Q("action") == "cardpay")
                return RechargePage(user);
            if (path.EndsWith("/recharging.php"))
            {
                recharges.Add(url.AbsoluteUri);
                return Json(new { Result = "recharge", Data = new { Flag = "N", Message = "充值未成功，账户余额没有变化。", Url = RechargePageUrl } });
            }
            if (path.EndsWith("/download.php"))
                return DownloadReply(Catalog.Find(int.Parse(Q("bid"))), user, 0);
            if (path.EndsWith("/c/"))
                return DownloadReply(Catalog.Find(int.Parse(Q("key").Substring(2))), user, int.Parse(Q("cp")));
            if (path.EndsWith("/r/download"))
                return Download(Catalog.Find(int.Parse(Q("bid"))), Q("type"), Q("cp"), Q("price"), user, headers);
            if (path.EndsWith("/r/chaptersCount"))
            {
                StoreBook book = Catalog.Find(int.Parse(Q("bid")));
                return new Reply { Type = "text/xml; charset=utf-8", Body = Utf8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><root><chapterCnt>" + (book == null ? 0 : book.Chapters.Count) + "</chapterCnt></root>") };
            }
            if (path.StartsWith("/i/b/jpg/"))
                return new Reply { Type = "image/jpeg", Body = Catalog.Cover };
            if (path.EndsWith("/friend.php"))
                return FeedbackPost(ParseQuery(Utf8.GetString(body)));
            return Text(404, "not found");
        }

        Reply LinkConfig()
        {
            string[][] items =
            {
                new[] { "畅销榜", App + "book.php?key=4B100" },
                new[] { "女生", App + "book.php?key=4B101" },
                new[] { "男生", App + "book.php?key=4B4" },
                new[] { "分类", App + "book.php?key=1K1" },
                new[] { "排行", App + "book.php?key=1P1" },
                new[] { "个人中心", UserPageUrl },
                new[] { "搜索", App + "search.php?key=1S1" },
            };
            return Json(new
            {
                Action = "sysini",
                Basceurl = 0,
                Key = "sysini",
                Data = new { Items = items.Select((item, i) => new { key = (i + 1).ToString(), Title = item[0], Url = item[1], PicUrl = "http://app.bookcloud.example/i/b/jpg/135180/" + Catalog.Books[i % Catalog.Books.Count].Id + ".jpg" }) },
            });
        }

        // ---- pages: a title, a line of text, and a list of links that call the app ----

        static string Encode(string s)
        {
            return s.Replace("&", "&amp;").Replace("\"", "&quot;").Replace("<", "&lt;").Replace(">", "&gt;");
        }

        /// <summary>
        /// One list item whose link calls window.external.notify('JSON'); the href attribute is
        /// HTML-encoded (&amp;quot; for the JSON's quotes, &amp;amp; for its ampersands).
        /// </summary>
        static string Link(string label, object action)
        {
            return "<li><a href=\"javascript:window.external.notify('" + Encode(JsonSerializer.Serialize(action, JsonOptions)) + "')\">" + Encode(label) + "</a></li>\n";
        }

        static Reply Page(string title, string text, string items)
        {
            string html = "<html><head><meta charset=\"utf-8\"><title>" + Encode(title) + "</title></head><body>\n<h1>" + Encode(title) + "</h1>\n<p>" + Encode(text) + "</p>\n<ul>\n" + items + "</ul>\n</body></html>\n";
            return new Reply { Type = "text/html; charset=utf-8", Body = Utf8.GetBytes(html) };
        }

        static Reply StorePage(string title, IEnumerable<StoreBook> books)
        {
            StringBuilder items = new StringBuilder();
            foreach (StoreBook b in books)
            {
                string kind = b.NeedLogin ? "登录后免费" : b.Price == 0 ? "免费" : b.Price + "阅点";
                items.Append(Link("下载《" + b.Name + "》 " + b.Author + "（" + kind + (b.Serial ? "，连载" : "") + "）", new { Action = "download", Data = new { Url = App + "download.php?bid=" + b.Id, FileName = b.FileName, FileId = b.Id.ToString(), DownloadType = 1 } }));
                items.Append(Link("在线阅读《" + b.Name + "》", new { Action = "onlineReader", Data = new { Url = "http://chapters.bookcloud.example/c/?rt=3&key=4C" + b.Id + "&feeUnit=10&cp=1", FileName = b.FileName, FileId = b.Id.ToString(), DownloadType = 2, cp = "1" } }));
                items.Append(Link("收藏《" + b.Name + "》", new { Action = "collect", Data = new { Url = App + "collect.php?bid=" + b.Id, bid = b.Id.ToString() } }));
            }
            items.Append(Link("阅点说明", new { Action = "alert", Data = new { Message = "1元可换100阅点，收费书下载时扣除阅点。", Title = "说明", Type = "0" } }));
            return Page(title, "点一本书下载、在线阅读或收藏。", items.ToString());
        }

        Reply UserPage(Account user)
        {
            StringBuilder items = new StringBuilder();
            string text;
            if (user != null && user.LoggedIn)
            {
                text = "用户：" + user.UserName + "（" + user.NickName + "），余额：" + user.Balance + "阅点，收藏：" + string.Join("、", user.Collected.Select(id => "《" + Catalog.Find(id).Name + "》"));
                items.Append(Link("注销", new { Action = "logout" }));
                items.Append(Link("修改资料（昵称改为“爱读书”）", new { Action = "modifyUserInfo", Data = new { Url = App + "user.php?action=modifyUserInfo&NickName=" + Uri.EscapeDataString("爱读书"), RefreshUrl = UserPageUrl } }));
                string newPassword = user.Password == "123456" ? "654321" : "123456";
                items.Append(Link("修改密码（改为" + newPassword + "）", new { Action = "changePwd", Data = new { Url = App + "user.php?action=changePwd&OldPwd=" + Uri.EscapeDataString(user.Password) + "&NewPwd=" + newPassword, RefreshUrl = UserPageUrl } }));
                items.Append(RechargeLink(10));
            }
            else
            {
                Account sample = Find("reader01");
                text = "未登录" + (user == null ? "" : "（" + user.UserName + "）") + "。示例账号 reader01。";
                items.Append(Link("登录 reader01", new { Action = "login", Data = new { Url = App + "login.php?action=login&UserName=reader01&Password=" + Uri.EscapeDataString(sample.Password), UserName = "reader01", Password = sample.Password } }));
                items.Append(Link("登录 reader01（密码错误）", new { Action = "login", Data = new { Url = App + "login.php?action=login&UserName=reader01&Password=000000", UserName = "reader01", Password = "000000" } }));
                items.Append(Link("注册 reader02", new { Action = "register", Data = new { UserName = "reader02", Password1 = "123456", Password2 = "123456", CheckUrl = App + "register.php?action=register&UserName=reader02&Password1=123456&Password2=123456", RedirectUrl = UserPageUrl } }));
            }
            items.Append(Link("找回密码 reader01", new { Action = "findPassword", Data = new { Url = App + "user.php?action=findPassword&UserName=reader01&Phone=13800000000" } }));
            items.Append(Link("校验验证码 1234", new { Action = "checkCode", Data = new { CheckCode = "1234", Url = App + "user.php?action=checkCode&CheckCode=1234" } }));
            items.Append(Link("校验验证码 0000（错误）", new { Action = "checkCode", Data = new { CheckCode = "0000", Url = App + "user.php?action=checkCode&CheckCode=0000" } }));
            return Page("个人中心", text, items.ToString());
        }

        static string RechargeLink(int yuan)
        {
            string url = App + "recharging.php?action=pay&CardType=1&CardNo=1111222233334444&CardPwd=123456&Money=" + yuan;
            return Link("充值卡充值" + yuan + "元", new { Action = "recharge", Data = new { Url = url, ChargingType = "card", Charging = new { CardType = "1", CardNo = "1111222233334444", CardPwd = "123456", Money = yuan.ToString() } } });
        }

        static Reply RechargePage(Account user)
        {
            return Page("充值中心", "当前余额：" + (user == null ? 0 : user.Balance) + "阅点（1元=100阅点）。", RechargeLink(10) + RechargeLink(50));
        }

        // ---- accounts ----

        Account Find(string userName)
        {
            return userName == null ? null : accounts.FirstOrDefault(a => a.UserName == userName);
        }

        static object UserData(Account a, string flag, string message)
        {
            return new { registerType = a.RegisterType, UserName = a.UserName, Password = a.Password, Flag = flag, Message = message };
        }

        // Without usr: a new account. With a known usr (the app sends one when it logs out):
        // that account, now logged out.
        Reply AutoRegister(Account user)
        {
            if (user == null)
            {
                int n = nextAuto++;
                user = new Account { UserName = "u" + n, Password = "p" + n, RegisterType = "0" };
                accounts.Add(user);
            }
            user.LoggedIn = false;
            return Json(new { Result = "autoRegisterByLoginName", data = new { registertype = user.RegisterType, UserName = user.UserName, Password = user.Password, Flag = "Y", Message = "自动注册成功" } });
        }

        Reply Login(string name, string password)
        {
            Account a = Find(name);
            if (a == null || a.Password != password)
                return Json(new { Result = "login", Data = new { registerType = "", UserName = name, Password = "", Flag = "N", Message = "用户名或密码错误。" } });
            a.LoggedIn = true;
            return Json(new { Result = "login", Data = UserData(a, "Y", "登录成功。") });
        }

        Reply Register(string name, string password1, string password2)
        {
            string error = string.IsNullOrEmpty(name) || string.IsNullOrEmpty(password1) ? "用户名和密码不能为空。"
                : password1 != password2 ? "两次输入的密码不一致。"
                : Find(name) != null ? "用户名已存在。" : null;
            if (error != null)
                return Json(new { Action = "register", Data = new { UserName = name, Password = "", registerType = "", Flag = "N", Message = error } });
            Account a = new Account { UserName = name, Password = password1, RegisterType = "1", LoggedIn = true };
            accounts.Add(a);
            return Json(new { Action = "register", Data = UserData(a, "Y", "注册成功。") });
        }

        Reply UserAction(string action, Account user, Func<string, string> Q)
        {
            bool loggedIn = user != null && user.LoggedIn;
            switch (action)
            {
                case "modifyUserInfo":
                    if (!loggedIn) return Json(new { Result = "modifyUserInfo", Data = new { Flag = "N", Message = "请先登录。" } });
                    user.NickName = Q("NickName");
                    return Json(new { Result = "modifyUserInfo", Data = new { Flag = "Y", Message = "资料修改成功。" } });
                case "changePwd":
                    if (!loggedIn) return Json(new { Result = "changePwd", Data = new { Flag = "N", Message = "请先登录。" } });
                    if (user.Password != Q("OldPwd")) return Json(new { Result = "changePwd", Data = new { Flag = "N", Message = "原密码错误。" } });
                    user.Password = Q("NewPwd");
                    return Json(new { Result = "changePwd", Data = new { Flag = "Y", Message = "密码修改成功。" } });
                case "findPassword":
                    bool known = Find(Q("UserName")) != null;
                    return Json(new { Result = "findPassword", Data = new { Flag = known ? "Y" : "N", Message = known ? "密码已发送到您绑定的手机。" : "用户不存在。", Url = UserPageUrl } });
                case "checkCode":
                    bool right = Q("CheckCode") == "1234";
                    return Json(new { Action = "checkCode", Data = new { Flag = right ? "Y" : "N", Message = right ? "验证码正确。" : "验证码错误。", CheckCode = Q("CheckCode") } });
                default:
                    return UserPage(user);
            }
        }

        Reply Collect(Account user, StoreBook book)
        {
            if (user == null || !user.LoggedIn)
                return Json(new { Result = "collect", Data = new { Flag = "N", Message = "请先登录后再进行收藏。" } });
            if (user.Collected.Contains(book.Id))
                return Json(new { Result = "collect", Data = new { Flag = "N", Message = "《" + book.Name + "》已在收藏中。" } });
            user.Collected.Add(book.Id);
            return Json(new { Result = "collect", Data = new { Flag = "Y", Message = "收藏成功。" } });
        }

        Reply FeedbackPost(Dictionary<string, string> form)
        {
            string content = form.TryGetValue("p", out string p) ? p : "";
            if (content.Trim().Length == 0)
                return Page("意见反馈", "反馈失败，请重新输入您的意见。", "");
            feedbacks.Add(new Feedback { Content = content, Contact = form.GetValueOrDefault("m"), QQ = form.GetValueOrDefault("q") });
            return Page("意见反馈", "您的反馈发送成功，谢谢！", "");
        }

        // ---- downloads ----

        // The reply to a download (cp 0) or chapter (cp 1-based) request: login, free or
        // charging. A free book shows the book's IsTip; a charged book shows it when the account
        // can pay (it owns the book or its balance covers the price), else IsTip "2" and an
        // unpaid message.
        Reply DownloadReply(StoreBook book, Account user, int cp)
        {
            if (book == null || cp < 0 || cp > book.Chapters.Count)
                return Text(404, "no such book or chapter");
            if (book.NeedLogin && (user == null || !user.LoggedIn))
                return Json(new { Result = "login", Type = "login", Data = new { Url = UserPageUrl, Message = "《" + book.Name + "》需要登录后才能阅读，请先登录。" } });
            string url = cp == 0
                ? "http://mobi.bookcloud.example/r/download?type=1&bid=" + book.Id + "&price=" + book.Price
                : "http://chapters.bookcloud.example/r/download?type=2&bid=" + book.Id + "&cp=" + cp + "&price=" + book.Price;
            object info = new { FileId = book.Id.ToString(), FileName = book.FileName, FileSize = (cp == 0 ? book.Book() : book.Chapter(cp)).Length.ToString(), DownloadUrl = url, Type = cp == 0 ? "1" : "2" };
            if (book.Price == 0)
                return Json(new { Result = "free", Type = "free", Data = new { Free = new { FeeType = "0", Message = "《" + book.Name + "》免费，确定下载吗？", IsTip = book.IsTip }, DownloadInfo = info } });
            if (user != null && user.Owned.Contains(book.Id))
                return Json(new { Result = "charging", Type = "charging", Data = new { Charging = new { FeeType = "1", Message = "您已购买《" + book.Name + "》，确定下载吗？", IsTip = book.IsTip }, DownloadInfo = info } });
            if (user != null && user.Balance >= book.Price)
                return Json(new { Result = "charging", Type = "charging", Data = new { Charging = new { FeeType = "1", Message = "《" + book.Name + "》需要" + book.Price + "阅点，您的余额为" + user.Balance + "阅点，确定下载吗？", IsTip = book.IsTip }, DownloadInfo = info } });
            return Json(new { Result = "charging", Type = "charging", Data = new { Charging = new { FeeType = "1", Message = "您的余额不足，《" + book.Name + "》需要" + book.Price + "阅点，请先充值。", IsTip = "2" }, DownloadInfo = (object)null } });
        }

        // type 1 whole book, 2 one chapter (cp 1-based), 3 head only. A price above 0 charges
        // the account once per book (then it owns it); the app's own resume URL says price=0.
        Reply Download(StoreBook book, string type, string cp, string price, Account user, Dictionary<string, string> headers)
        {
            if (book == null || (type == "2" && (cp == null || int.Parse(cp) < 1 || int.Parse(cp) > book.Chapters.Count)))
                return Text(404, "no such book or chapter");
            if (type != "3" && price != null && int.Parse(price) > 0 && (user == null || !user.Owned.Contains(book.Id)))
            {
                if (user == null || user.Balance < book.Price)
                    return Text(402, "余额不足");
                user.Balance -= book.Price;
                user.Owned.Add(book.Id);
            }
            byte[] data = type == "3" ? book.Head() : type == "2" ? book.Chapter(int.Parse(cp)) : book.Book();
            if (headers.TryGetValue("Range", out string range) && range.StartsWith("bytes=") && range.EndsWith("-"))
            {
                long from = long.Parse(range.Substring(6, range.Length - 7));
                if (from >= data.Length)
                    return new Reply { Status = 416, Type = "application/octet-stream", Body = new byte[0], ContentRange = "bytes */" + data.Length };
                return new Reply { Status = 206, Type = "application/octet-stream", Body = data.Skip((int)from).ToArray(), ContentRange = "bytes " + from + "-" + (data.Length - 1) + "/" + data.Length };
            }
            return new Reply { Type = "application/octet-stream", Body = data };
        }
    }
}
