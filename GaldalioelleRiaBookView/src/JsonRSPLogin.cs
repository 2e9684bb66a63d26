/*
 * Holds a login reply: a Result string and a JsonRSPLoginData payload with Url and Message. Data
 * is a public field that starts null, so callers must check it before reading Url or Message.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Galdalio.elleRia.BookView
{
    public class JsonRSPLogin
    {
        //JsonRSPLogin

        private string _result;

        public string Result
        {
            get { return _result; }
            set { _result = value; }
        }
        public JsonRSPLoginData Data;
    }

    public class JsonRSPLoginData
    {
        private string _url;

        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }
        private string _message;

        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }
    }
}
