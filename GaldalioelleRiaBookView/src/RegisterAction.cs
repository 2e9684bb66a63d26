/*
 * Models a register request: RegisterAction holds an Action string and a RegisterActionData
 * payload with a user name, two password entries, a check URL and a redirect URL, all as strings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Galdalio.elleRia.BookView
{
    public class RegisterAction
    {
        private string _action;

        public string Action
        {
            get { return _action; }
            set { _action = value; }
        }
        public RegisterActionData Data;
    }

    public class RegisterActionData
    {
        private string _userName;

        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }
        /// <summary>
        /// Password1 and Password2 are stored separately and nothing here compares them; any match
        /// check must happen in the code that fills or reads them.
        /// </summary>
        private string _password1;

        public string Password1
        {
            get { return _password1; }
            set { _password1 = value; }
        }
        private string _password2;

        public string Password2
        {
            get { return _password2; }
            set { _password2 = value; }
        }
        private string _checkUrl;

        public string CheckUrl
        {
            get { return _checkUrl; }
            set { _checkUrl = value; }
        }
        private string _redirectUrl;

        public string RedirectUrl
        {
            get { return _redirectUrl; }
            set { _redirectUrl = value; }
        }
    }
}
