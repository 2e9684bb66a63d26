/*
 * Holds a flat reply of two strings, Result and Type, with no nested payload, unlike the
 * Data-carrying reply types alongside it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Galdalio.elleRia.BookView
{
    public class JsonResult
    {
        private string _result;

        public string Result
        {
            get { return _result; }
            set { _result = value; }
        }
        private string _type;

        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }
    }
}
