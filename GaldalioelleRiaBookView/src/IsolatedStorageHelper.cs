/*
 * Wraps two parts of isolated storage. Objects are kept in the application settings as JSON
 * strings, using DataContractJsonSerializer in both directions. Files in the user store are used
 * for size lookups, existence checks, deletion, and loading and saving JPEG images. Each file
 * method opens its own store and disposes it before returning. Missing keys and missing files give
 * default(T), -1 or null instead of an error, and deleting a missing entry does nothing.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Galdalio.elleRia.BookView
{
    public static class IsolatedStorageHelper
    {
        /// <summary>
        /// 从独立存储里获取值(JSON)
        /// </summary>
        public static T GetObject<T>(string key)
        {
            if (IsolatedStorageSettings.ApplicationSettings.Contains(key))
            {
                // The stored value is expected to be the JSON string written by SaveObject. A
                // missing key gives default(T), which is null for reference types and 0 for
                // numbers.
                string jsonString = IsolatedStorageSettings.ApplicationSettings[key].ToString();
                return Deserialize<T>(jsonString);
            }
            else
                return default(T);
        }

        /// <summary>
        /// 将对象保存到独立存储(JSON)
        /// </summary>
        public static void SaveObject<T>(string key, T objectToSave)
        {
            string jsonString = Serialize(objectToSave);
            // Only the in-memory settings entry is set, and Save is not called here. Any existing
            // value under the key is overwritten.
            IsolatedStorageSettings.ApplicationSettings[key] = jsonString;
        }

        /// <summary>
        /// 从独立存储里移除
        /// </summary>
        public static void DeleteObject(string key)
        {
            IsolatedStorageSettings.ApplicationSettings.Remove(key);
        }

        /// <summary>
        /// 序列化对象
        /// </summary>
        private static string Serialize(Object objectToSerialize)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // The serializer uses the object's runtime type, while Deserialize uses T. The two
                // types must agree for a value to round-trip.
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(objectToSerialize.GetType());
                serializer.WriteObject(stream, objectToSerialize);
                // The stream is rewound after writing. Without this, the reader would start at the
                // end and return an empty string.
                stream.Position = 0;
                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// 反序列化对象
        /// </summary>
        private static T Deserialize<T>(string jsonString)
        {
            // The JSON text is turned into UTF-16 bytes before it is read.
            using (MemoryStream stream = new MemoryStream(Encoding.Unicode.GetBytes(jsonString)))
            {
                var deserializer = new DataContractJsonSerializer(typeof(T));
                return (T)deserializer.ReadObject(stream);
            }
        }

        public static long GetFileSize(string fileName)
        {
            using (IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (userStore.FileExists(fileName))
                {
                    using (IsolatedStorageFileStream sreader = userStore.OpenFile(fileName, FileMode.Open))
                    {
                        return sreader.Length;
                    }
                }
            }

            // -1 marks a missing file, which keeps it distinct from 0, the size of an empty file.
            return -1;
        }

        /// <summary>
        /// 从独立存储里获取图片
        /// </summary>
        public static BitmapImage GetImage(string fileName)
        {
            using (IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (userStore.FileExists(fileName))
                {
                    // The file's existence was already checked, so OpenOrCreate opens the existing
                    // file.
                    using (IsolatedStorageFileStream fileStream = userStore.OpenFile(fileName, FileMode.OpenOrCreate))
                    {
                        BitmapImage cachedBitmap = new BitmapImage();
                        // SetSource is called while the stream is still open inside the using
                        // block.
                        cachedBitmap.SetSource(fileStream);
                        return cachedBitmap;
                    }
                }
                else
                {
                    return null;
                }
            }

        }


        /// <summary>
        /// 从独立存储中判断指定文件文件是否存在
        /// </summary>
        public static bool FileExists(string fileName)
        {
            using (IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (userStore.FileExists(fileName))
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// 从独立存储中删除指定文件
        /// </summary>
        public static void DeleteFile(string fileName)
        {
            using (IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (userStore.FileExists(fileName))
                {
                    // A missing file is skipped, so deleting it twice does nothing.
                    userStore.DeleteFile(fileName);
                }
            }
        }



        /// <summary>
        /// 将图片保存到独立存储里的Jpeg格式
        /// </summary>
        public static void SaveJpegImage(string fileName, BitmapImage img)
        {
            using (IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                //判断文件夹是否存在
                if (!isolatedStorage.DirectoryExists("/Images/Background"))
                {
                    // Only this folder is created, whatever path fileName names.
                    isolatedStorage.CreateDirectory("/Images/Background");
                }
                // CreateFile replaces any existing file of that name.
                using (IsolatedStorageFileStream imageFile = isolatedStorage.CreateFile(fileName))
                {
                    WriteableBitmap wb_Canvas = new WriteableBitmap(img);
                    // The image is written at the bitmap's full pixel size, with orientation 0 and
                    // quality 100.
                    wb_Canvas.SaveJpeg(imageFile, wb_Canvas.PixelWidth, wb_Canvas.PixelHeight, 0, 100); //保存到本地，保存为Jpeg
                }
            }
        }
    }
}
