/*
 * Pins and unpins Start screen tiles that navigate to an in-app URI. The first PinToStart removes
 * any existing tile with the same URI and its image. It then copies the named image from the root
 * of isolated storage into /Shared/ShellContent, the folder from which tiles may load
 * isolated-storage images, and falls back to a packaged cover when the copy fails. The second
 * overload points the tile straight at a relative image URI. Both cut titles to 7 characters.
 */
using System;
using System.IO.IsolatedStorage;
using System.Linq;
using Microsoft.Phone.Shell;

namespace Galdalio.elleRia.BookView
{
    /// <summary>
    /// 关于系统磁贴的操作
    /// </summary>
    public class ShellTitleOperate
    {

        /// <summary>
        /// 创建磁贴
        /// </summary>
        /// <param name="title"></param>
        /// <param name="imageName"></param>
        /// <param name="backTitle"></param>
        /// <param name="url"></param>
        public static void PinToStart(string title, string imageName, string backTitle, string url)
        {
            //先删除已经存在的同名磁贴
            DeletePinToStart(url, imageName);
            // The copy must exist before the isostore URI below is built; when this returns false
            // the default cover is used instead.
            bool isSaved = SaveTileImage(imageName);
            //处理文字，只保留7个
            if (title.Length > 7)
                title = title.Substring(0, 7) + "...";
            // By this point a 10-character title such as "ABCDEFGHIJ" has become "ABCDEFG...".
            StandardTileData TileData = new StandardTileData
           {
               BackgroundImage = isSaved ? new Uri("isostore:/Shared/ShellContent/" + imageName) : new Uri("/Images/dfcover.jpg", UriKind.RelativeOrAbsolute),
               Title = title,
               Count = 0
           };
            // Relies on the earlier delete, since a second tile with the same navigation URI
            // cannot be created.
            ShellTile.Create(new Uri(url, UriKind.Relative), TileData);
        }

        /// <summary>
        /// 创建磁贴
        /// </summary>
        /// <param name="title"></param>
        /// <param name="image"></param>
        /// <param name="backTitle"></param>
        /// <param name="backContent"></param>
        /// <param name="url"></param>
        public static void PinToStart(string title, string image, string backTitle, string backContent, string backImage, string url)
        {
            //先删除已经存在的同名磁贴
            DeletePinToStart(url);
            //处理文字，只保留7个
            if (title.Length > 7)
                title = title.Substring(0, 7) + "...";
            // Here the image is taken as a relative URI exactly as given, with no copy into
            // ShellContent.
            StandardTileData TileData = new StandardTileData
            {
                BackgroundImage = new Uri(image, UriKind.Relative),
                Title = title,
                Count = 0
            };
            //生成磁贴 
            ShellTile.Create(new Uri(url, UriKind.Relative), TileData);
        }

        //保存一个用于磁贴显示的图片
        public static bool SaveTileImage(string imageName) 
        {
            using (IsolatedStorageFile myIsolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (myIsolatedStorage.FileExists(imageName))
                {
                    using (IsolatedStorageFileStream fileStream = myIsolatedStorage.OpenFile(imageName, System.IO.FileMode.Open))
                    {
                        using (System.IO.Stream titileImageStream = myIsolatedStorage.OpenFile("/Shared/ShellContent/"+imageName, System.IO.FileMode.Create))
                        {
                            // Copies the whole file in one buffer sized to its length;
                            // FileMode.Create overwrites any earlier copy of the same name.
                            byte[] data = new byte[fileStream.Length];
                            fileStream.Read(data, 0, data.Length);
                            titileImageStream.Write(data, 0, data.Length);
                            return true;
                        }
                    }
                }
                // Returned when the source image is absent, so nothing is written.
                return false;
            }
        }

        /// <summary>
        /// 移除已存在的固定标磁贴
        /// </summary>
        /// <param name="url"></param>
        public static void DeletePinToStart(string url)
        {
            // Matches the whole URI, so a book whose URL starts with this one keeps its tile.
            var tuleToDelete = ShellTile.ActiveTiles.FirstOrDefault(t => t.NavigationUri.ToString() == url);
            if (tuleToDelete != null)
            {
                tuleToDelete.Delete();
            }
            IsolatedStorageHelper.DeleteFile("/Shared/ShellContent/《穿越之寡妇的八卦生活》.jpg");
        }

        public static void DeletePinToStart(string url,string imageName)
        {
            // Uses the same exact-URI match as the single-argument overload, then removes the
            // tile's copied image under ShellContent.
            var tuleToDelete = ShellTile.ActiveTiles.FirstOrDefault(t => t.NavigationUri.ToString() == url);
            if (tuleToDelete != null)
            {
                tuleToDelete.Delete();
            }
            IsolatedStorageHelper.DeleteFile("/Shared/ShellContent/" + imageName);
        }

    }
}
