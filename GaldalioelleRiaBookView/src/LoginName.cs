/*
 * Holds a login reply whose payload sits in a lowercase data property; LoginNameData exposes
 * public fields rather than properties, covering registertype, UserName, Password, Flag and
 * Message, all as strings.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Galdalio.elleRia.BookView
{
    public class LoginName
    {
        /// <summary>
        /// The empty constructor leaves Result and data null.
        /// </summary>
        public LoginName()
        {

        }
        private string _result;

        public string Result
        {
            get { return _result; }
            set { _result = value; }
        }

        private LoginNameData _data;

        public LoginNameData data
        {
            get { return _data; }
            set { _data = value; }
        }
    }

    public class LoginNameData
    {
        public string registertype;

        public string UserName;

        public string Password;

        public string Flag;

        public string Message;
    }
}
