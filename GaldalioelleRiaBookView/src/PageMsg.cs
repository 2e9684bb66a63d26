/*
 * Pairs an Action string with a MsgData payload of Message, Title and Type strings; no member is
 * checked or defaulted, and Data, a public field, is null until set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Galdalio.elleRia.BookView
{
    public class PageMsg
    {
        private string _action;

        public string Action
        {
            get { return _action; }
            set { _action = value; }
        }
        public MsgData Data;
    }

    public class MsgData
    {
        private string _message;

        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }
        private string _title;

        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }
        private string _type;

        /// <summary>
        /// Type is free text here; nothing in this code limits it to a fixed set of values.
        /// </summary>
        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }
    }
}
