/*
 * Holds a login reply: a Result string and a LoginResultData payload with registerType, UserName,
 * Password, Flag and Message. It carries the same names as LoginNameData, but as properties
 * instead of fields, and registerType is cased differently from registertype there, so code that
 * matches members by exact name treats the two differently.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Galdalio.elleRia.BookView
{
    public class LoginReslut
    {
        private string _result;

        public string Result
        {
            get { return _result; }
            set { _result = value; }
        }
        public LoginResultData Data;

    }
    public class LoginResultData
    {
        private string _registerType;

        public string registerType
        {
            get { return _registerType; }
            set { _registerType = value; }
        }
        private string _userName;

        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }
        private string _password;

        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }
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
    }
}
