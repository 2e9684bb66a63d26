/*
 * Holds a recharge reply: a Result string and a RechargeResultData payload with Flag, Message and
 * Url. Data is a public field that stays null until set, so it must be checked before its members
 * are read.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Galdalio.elleRia.BookView
{
    public class RechargeResult
    {
        private string _result;

        public string Result
        {
            get { return _result; }
            set { _result = value; }
        }
        public RechargeResultData Data;
    }
    public class RechargeResultData
    {
        private string _flag;

        public string Flag
        {
            get { return _flag; }
            set { _flag = value; }
        }
        private string _message;

        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }
        private string _url;

        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }
    }
}
