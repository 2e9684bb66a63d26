/*
 * Holds a reply made of a Result string and a CollectResultData payload with Message and Flag
 * strings; nothing here reads or checks these values, so their meaning is set by the code that
 * fills them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Galdalio.elleRia.BookView
{
    public class CollectResult
    {
        private string _result;

        public string Result
        {
            get { return _result; }
            set { _result = value; }
        }
        public CollectResultData Data;
    }
    public class CollectResultData
    {
        private string _message;

        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }
        private string _flag;

        public string Flag
        {
            get { return _flag; }
            set { _flag = value; }
        }
    }
}
