/*
 * Keeps the reading state of each book in isolated storage as an XML-serialized BookInfo in a
 * companion .info file. Book names first pass through Change, which adds the .ebk3 extension when
 * none is given. GetInfoFileName then maps the book name to its info file name. LoadInfo reads
 * that file; when the file is absent it builds defaults with Init and writes them through
 * SaveSetting, and the CreateInfo and Update overloads use the same save path. Serialization and
 * storage errors are swallowed, so callers see failure only as a null result from LoadInfo.
 */
using System;
using System.Windows;
using System.Xml.Serialization;
using System.IO;
using System.IO.IsolatedStorage;

namespace Galdalio.elleRia.BookView
{
    /// <summary>
    /// 阅读书籍时的需要的一些变量
    /// </summary>
    public class BookInfoOpera
    {
        /// <summary>
        /// Lock object for SaveSetting; as an instance field it only serializes saves made through
        /// the same BookInfoOpera instance.
        /// </summary>
        protected object obj = new object();
        public BookInfoOpera()
        {
        }

        /// <summary>
        /// 兼容老数据，判断是否是book类型
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public string Change(string filename)
        {
            // Names with no extension are treated as .ebk3 books: "novel" becomes "novel.ebk3",
            // while "novel.txt" passes through unchanged, so applying Change twice gives the same
            // result.
            if (string.IsNullOrEmpty(Path.GetExtension(filename)))
            {
                return filename + ".ebk3";
            }
            return filename;
        }
        

        /// <summary>
        /// 获取图书信息,如果没有则返回null
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public BookInfo LoadInfo(string fileName)
        {
            fileName = Change(fileName);
            string fullPath = GetInfoFileName(fileName);
            // 打开isolatedStorage
            BookInfo info = null;
            using (IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // A missing info file is not an error, since a fresh record with ID 0 is created
                // and saved; an existing file that fails to deserialize leaves info null.
                if (isolatedStorage.FileExists(fullPath))
                {
                    try
                    {
                        using (IsolatedStorageFileStream file = isolatedStorage.OpenFile(fullPath, FileMode.Open))
                        {
                            XmlSerializer s = new XmlSerializer(typeof(BookInfo));
                            info = s.Deserialize(file) as BookInfo;
                        }
                    }
                    catch { }
                }
                else
                {
                    info = CreateInfo(fileName, 0);
                }
            }
            return info;
        }

        /// <summary>
        /// 保存记录
        /// </summary>
        /// <param name="bi"></param>
        public void SaveSetting(BookInfo bi)
        {
            lock (obj)
            {
                using (IsolatedStorageFile currentFile = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    try
                    {
                        // Uses bi.FileName as stored, without Change, and CreateFile replaces any
                        // earlier info file of the same name.
                        using (IsolatedStorageFileStream file = currentFile.CreateFile(GetInfoFileName(bi.FileName)))
                        {
                            XmlSerializer s = new XmlSerializer(typeof(BookInfo));
                            s.Serialize(file, bi);
                        }
                    }
                    catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// 删除创建的信息文件
        /// </summary>
        public void Delete(string fileName)
        {
            fileName = Change(fileName);
            using (IsolatedStorageFile iFile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                string infoName = GetInfoFileName(fileName);
                if (iFile.FileExists(infoName))
                {
                    iFile.DeleteFile(infoName);
                }

                // Besides the info file, the book file itself is removed from the store under its
                // normalized name.
                string bookName = fileName;
                if (iFile.FileExists(bookName))
                {
                    iFile.DeleteFile(bookName);
                }
            }
        }

        /// <summary>
        /// 得到信息文件对应的名字
        /// </summary> 
        public string GetInfoFileName(string fileName)
        {
            string fullPath = "";
            // Only the .ebk3 extension, in any letter case, is replaced: "a.ebk3" or "a.EBK3" map
            // to "a.info", while "a.txt" maps to "a.txt.info", so books with other extensions keep
            // separate info files.
            string extesion = Path.GetExtension(fileName).ToLower();
            if (extesion == ".ebk3")
            {
                fullPath = Path.ChangeExtension(fileName, ".info");
            }
            else {
                fullPath = fileName + ".info";
            }
            return fullPath;
        }

        /// <summary>
        /// Display name is the file name without directory or extension, so "books/a.ebk3" gives
        /// "a".
        /// </summary>
        public string GetShowName(string fileName)
        {
            return Path.GetFileNameWithoutExtension(fileName);
        }

        /// <summary>
        /// 建立信息文件，也就是将状态值直接写入文件
        /// </summary>
        public BookInfo CreateInfo(string bookFileName, int id)
        {
            bookFileName = Change(bookFileName);
            return CreateInfo(bookFileName, id, false);
        }

        public BookInfo CreateInfo(BookInfo bi)
        {
            SaveSetting(bi);
            return bi;
        }
        
        /// <summary>
        /// 建立信息文件，也就是将状态值直接写入文件
        /// </summary>
        public BookInfo CreateInfo(string bookFileName, int id, bool isSeries)
        {
            bookFileName = Change(bookFileName);
            // Init only builds the object; this overload is what persists it.
            BookInfo bi = Init(bookFileName, id, isSeries);
            SaveSetting(bi);
            return bi;
        }

        /// <summary>
        /// 初始化信息文件，也就是根据打开方式设置相应的状态值
        /// </summary>
        public BookInfo Init(string bookFileName, int id)
        {
            return Init(bookFileName, id, false);
        }

        /// <summary>
        ///　初始化信息文件，也就是根据打开方式设置相应的状态值
        /// </summary>
        public BookInfo Init(string bookFileName, int id, bool isSeries)
        {
            // Starting state is the first chapter and page at character offset 0, pagination
            // version 1, a 480 by 710 page in Arial at size 25, and the creation time from the
            // local clock.
            return new BookInfo
                {
                    ID = id,
                    PaginationVersion = 1,
                    IsSeries = isSeries,
                    PaginationPageSize = new Size(480, 710),
                    PaginationFontFamily = "Arial",
                    PaginationFontSize = 25,
                    BlankLinesBetweenChapters = 3,
                    CurrentChapterIndex = 0,
                    CurrentPageIndex = 0,
                    IsChapterAndPageInvalid = false,
                    CurrentCharacterOffset = 0,
                    Creation = DateTime.Now,
                    FileName = bookFileName,
                    IsDownCharge = false
                };
        }

        /// <summary>
        /// 更新信息文件，将相关状态值写入文件
        /// </summary>
        public bool Update(BookInfo bi)
        {
            // Always reports true because SaveSetting hides its own failures.
            SaveSetting(bi);
            return true;
        }

        /// <summary>
        /// 更新信息文件，将相关状态值写入文件
        /// </summary>
        public bool Update(string fileName, int bookTypeId)
        {
            fileName = Change(fileName);
            BookInfo bi = LoadInfo(fileName);
            // LoadInfo already creates a record when the file is absent, so this branch runs when
            // an existing info file could not be read; it is replaced by defaults and the old
            // reading position is lost.
            if (null == bi)
            {
                bi = CreateInfo(fileName, 0);
            }
            bi.BookTypeId = bookTypeId;
            SaveSetting(bi);
            return true;
        }
    }
}
