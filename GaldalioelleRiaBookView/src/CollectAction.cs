/*
 * Holds a request made of an Action string plus a CollectData payload carrying a Url and a bid;
 * every member is a string with no checks, and Data starts out null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Galdalio.elleRia.BookView
{
    public class CollectAction
    {
        private string _action;

        public string Action
        {
            get { return _action; }
            set { _action = value; }
        }
        public CollectData Data;
    }

    public class CollectData
    {
        private string _url;

        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }
        private string _bid;

        public string bid
        {
            get { return _bid; }
            set { _bid = value; }
        }
    }
}
