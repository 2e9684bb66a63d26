/*
 * Models a list-style message: JsonUrl carries an Action, an int Basceurl, a Key and a JsonData,
 * and JsonData holds a list of JsonInfo entries, each with key, Title, Url and PicUrl strings.
 * JsonData creates its list in its constructor, so a new instance has an empty, non-null Items
 * ready for Add.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Galdalio.elleRia.BookView
{
    public class JsonUrl
    {
        private string _action;

        public string Action
        {
            get { return _action; }
            set { _action = value; }
        }
        /// <summary>
        /// Basceurl is an int, so an unset value reads as 0.
        /// </summary>
        private int _basceurl;

        public int Basceurl
        {
            get { return _basceurl; }
            set { _basceurl = value; }
        }
        private string _key;

        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }
        private JsonData _data;

        public JsonData Data
        {
            get { return _data; }
            set { _data = value; }
        }
    }

    public class JsonData
    {
        /// <summary>
        /// Items starts as an empty list so callers can add to it at once; the setter still accepts
        /// null and would undo that.
        /// </summary>
        public JsonData()
        {
            Items = new List<JsonInfo>();
        }
        private List<JsonInfo> _items;

        public List<JsonInfo> Items
        {
            get { return _items; }
            set { _items = value; }
        }
    }
        /// <summary>
        /// Declared at namespace level despite its indentation, so it is used as JsonInfo, not
        /// JsonData.JsonInfo.
        /// </summary>
        public class JsonInfo
        {
            private string _key;

            public string key
            {
                get { return _key; }
                set { _key = value; }
            }
            private string _title;

            public string Title
            {
                get { return _title; }
                set { _title = value; }
            }
            private string _url;

            public string Url
            {
                get { return _url; }
                set { _url = value; }
            }
            private string _picUrl;

            public string PicUrl
            {
                get { return _picUrl; }
                set { _picUrl = value; }
            }
        }
    }
