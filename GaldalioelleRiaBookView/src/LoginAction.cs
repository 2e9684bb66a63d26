/*
 * Holds a login request: an Action string and a LoginData payload with Url, UserName and Password,
 * all kept as plain strings with no checks.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Galdalio.elleRia.BookView
{
    public class LoginAction
    {
        //LoginAction
        private string _action;

        public string Action
        {
            get { return _action; }
            set { _action = value; }
        }
        /// <summary>
        /// Data is a public field, not a property, and stays null until assigned.
        /// </summary>
        public LoginData Data;

        
    }

    public class LoginData
    {
        private string _url;

        public string Url
        {
            get { return _url; }
            set { _url = value; }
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
    }
}
