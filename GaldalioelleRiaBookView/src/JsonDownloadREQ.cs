/*
 * Models a download request: JsonDownloadREQ holds an Action, a CurrentIndex and a
 * JsonDownloadREQData payload, which names the file by Url, FileName and FileId and nests a
 * JsonDownloadREQDataDownloadInfo with size and link details. Unlike the string-only types in the
 * other files, CurrentIndex, DownloadType and the nested type member are ints, so they read 0 when
 * never set rather than null. The nested info mirrors DownloadInfo except that its type member is
 * an int, not a string, so values cannot be copied across without converting.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Galdalio.elleRia.BookView
{
    public class JsonDownloadREQ
    {
        //JsonDownloadREQ

        private string _action;

        public string Action
        {
            get { return _action; }
            set { _action = value; }
        }
        private int _currentIndex;

        /// <summary>
        /// CurrentIndex has no bounds check here; a negative or out-of-range value is kept as
        /// given.
        /// </summary>
        public int CurrentIndex
        {
            get { return _currentIndex; }
            set { _currentIndex = value; }
        }
        private JsonDownloadREQData _data;

        public JsonDownloadREQData Data
        {
            get { return _data; }
            set { _data = value; }
        }
    }
    public class JsonDownloadREQData
    {
        private string _url;

        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }
        private string _fileName;

        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }
        private string _fileId;

        public string FileId
        {
            get { return _fileId; }
            set { _fileId = value; }
        }
        private int _downloadType;

        public int DownloadType
        {
            get { return _downloadType; }
            set { _downloadType = value; }
        }
        private string _cp;

        /// <summary>
        /// cp and price are plain strings; price is not parsed, so any numeric meaning is left to
        /// the code that reads it.
        /// </summary>
        public string cp
        {
            get { return _cp; }
            set { _cp = value; }
        }
        private string _price;

        public string price
        {
            get { return _price; }
            set { _price = value; }
        }

        private JsonDownloadREQDataDownloadInfo _downloadInfo;

        public JsonDownloadREQDataDownloadInfo DownloadInfo
        {
            get { return _downloadInfo; }
            set { _downloadInfo = value; }
        }
    }
    public class JsonDownloadREQDataDownloadInfo 
    {
        private int _type;

        public int type
        {
            get { return _type; }
            set { _type = value; }
        }
        private string _fileId;

        public string FileId
        {
            get { return _fileId; }
            set { _fileId = value; }
        }
        private string _fileName;

        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }
        private string _fileSize;

        public string FileSize
        {
            get { return _fileSize; }
            set { _fileSize = value; }
        }
        private string _downloadUrl;

        public string DownloadUrl
        {
            get { return _downloadUrl; }
            set { _downloadUrl = value; }
        }
    }
}
