/*
 * Holds only an Action string, the same member the other request types here carry alongside their
 * Data payloads.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Galdalio.elleRia.BookView
{
    public class JsonAction
    {
        private string _action;

        public string Action
        {
            get { return _action; }
            set { _action = value; }
        }
    }
}
