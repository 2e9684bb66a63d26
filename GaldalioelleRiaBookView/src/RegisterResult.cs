/*
 * Holds a register reply: an Action string (not Result, as the other replies use) and a
 * RegisterReslutData payload with UserName, Password, registerType, Flag and Message. The payload
 * has the same members as LoginResultData, so code reading either can pick out the same fields by
 * name.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Galdalio.elleRia.BookView
{
    public class RegisterResult
    {
        private string _action;

        public string Action
        {
            get { return _action; }
            set { _action = value; }
        }
        /// <summary>
        /// Data is a public field, null until assigned.
        /// </summary>
        public RegisterReslutData Data;
    }
    public class RegisterReslutData
    {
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
        private string _registerType;

        public string registerType
        {
            get { return _registerType; }
            set { _registerType = value; }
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
