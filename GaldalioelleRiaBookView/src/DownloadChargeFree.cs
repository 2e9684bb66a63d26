/*
 * Describes two parallel reply shapes, one for charged and one for free downloads: ChargingResult
 * wraps ChargingData, FreeResult wraps FreeData, and each data object pairs a fee description
 * (Charging or Free) with the same DownloadInfo type. Charging and Free have identical string
 * members, so code reading the fee fields can treat either reply the same way once it picks the
 * right wrapper. Every value is held as text, including sizes and flags, and no member is checked
 * or defaulted.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Galdalio.elleRia.BookView
{
    public class ChargingResult
    {
        private string _result;

        public string Result
        {
            get { return _result; }
            set { _result = value; }
        }
        /// <summary>
        /// Data is a public field rather than a property and is null until assigned, so readers
        /// must check it before reaching Charging or DownloadInfo.
        /// </summary>
        public ChargingData Data;
    }

    /// <summary>
    /// Shared by ChargingData and FreeData; FileSize is a string, so any arithmetic on it needs
    /// parsing by the caller.
    /// </summary>
    public class DownloadInfo
    {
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
        private string _type;

        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }
    }

    public class ChargingData
    {
        private Charging _charging;

        public Charging Charging
        {
            get { return _charging; }
            set { _charging = value; }
        }
        private DownloadInfo _downloadInfo;

        public DownloadInfo DownloadInfo
        {
            get { return _downloadInfo; }
            set { _downloadInfo = value; }
        }
    }

    public class Charging
    {
        private string _feeType;

        public string FeeType
        {
            get { return _feeType; }
            set { _feeType = value; }
        }
        private string _message;

        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }
        private string _isTip;

        /// <summary>
        /// IsTip is stored as a string rather than a bool, so any yes/no test on it depends on
        /// comparing text.
        /// </summary>
        public string IsTip
        {
            get { return _isTip; }
            set { _isTip = value; }
        }
    }

    public class FreeResult
    {
        private string _result;

        public string Result
        {
            get { return _result; }
            set { _result = value; }
        }
        public FreeData Data;
    }

    public class FreeData
    {
        private Free _free;

        public Free Free
        {
            get { return _free; }
            set { _free = value; }
        }
        private DownloadInfo _downloadInfo;

        public DownloadInfo DownloadInfo
        {
            get { return _downloadInfo; }
            set { _downloadInfo = value; }
        }
    }

    public class Free
    {
        private string _feeType;

        public string FeeType
        {
            get { return _feeType; }
            set { _feeType = value; }
        }
        private string _message;

        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }
        private string _isTip;

        public string IsTip
        {
            get { return _isTip; }
            set { _isTip = value; }
        }
    }
}
