/*
 * Wraps the application's isolated storage to test for, write, replace and delete files. Deleting
 * also removes the stored book info for that file through the shared BookInfoOpera. Each method
 * opens and disposes its own store. The write and delete methods catch exceptions, and all but
 * deleteBook report success as a bool. selectFile catches nothing.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;


namespace Galdalio.elleRia.BookView
{
    public class ProFileHelp
    {
        /// <summary>
        /// Shared by deleteFile and deleteBook to drop the info stored for a removed file.
        /// </summary>
        public static BookInfoOpera bio = new BookInfoOpera();
        /// <summary>
        /// 判断是否存在此文件
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
       public  static bool selectFile(string  filePath)
        {
            using (IsolatedStorageFile ifs = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (ifs.FileExists(filePath))
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static bool deleteFile(string filePath)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                try
                {
                    if (store.FileExists(filePath))
                    {
                        store.DeleteFile(filePath);
                    }
                    // Runs even when the file was absent, so book info for a missing file is still
                    // cleared. A throw from either step returns false.
                    bio.Delete(filePath);

                    return true;
                }
                catch (Exception ex)
                {

                    return false;
                }
            }


        }
        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="bookFile"></param>
        public static void deleteBook(string bookFile)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                try
                {
                    if (store.FileExists(bookFile))
                    {
                        store.DeleteFile(bookFile);
                    }
                    // The cover path is the book path with every "ebk3" replaced by "jpg", e.g.
                    // "a.ebk3" becomes "a.jpg". Replace also changes "ebk3" inside folder names.
                    if (store.FileExists(bookFile.Replace("ebk3", "jpg")))
                    {
                        store.DeleteFile(bookFile.Replace("ebk3", "jpg"));
                    }
                    
                    // Errors are swallowed, and the caller gets no result to check.
                    bio.Delete(bookFile);
                }
                catch (Exception ex)
                {
                }
            }


        }
        /// <summary>
        /// 写文件
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="allbyte"></param>
        /// <returns></returns>
        public static bool writeFile(string filePath, byte[] allbyte)
        {

            try
            {
                using (IsolatedStorageFile fs = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // CreateFile replaces an existing file. A null allbyte throws inside the try
                    // and is returned as false.
                    using (IsolatedStorageFileStream fStream = fs.CreateFile(filePath))
                    {
                        fStream.Write(allbyte, 0, allbyte.Length);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }

        }

        /// <summary>
        /// 创建新文件
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="str"></param>
        /// <returns></returns>
        public static bool createFile(string filePath, string str)
        {
            try
            {
                using (IsolatedStorageFile islateStore = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (islateStore.FileExists(filePath))
                    {
                        // Any existing file is removed before the new one is written.
                        islateStore.DeleteFile(filePath);
                    }
                    using (var writer = new StreamWriter(new IsolatedStorageFileStream
                        (filePath, FileMode.Create, islateStore)))
                    {
                        // WriteLine adds a line end after str. For "userName.dat" the "\r\n"
                        // inside str yields the two lines the reader in CommonHelper expects.
                        writer.WriteLine(str);
                        writer.Close();

                    }

                }
                return true;

            }
            catch (Exception ex)
            {
                return false;
            }

        }
    }
}
