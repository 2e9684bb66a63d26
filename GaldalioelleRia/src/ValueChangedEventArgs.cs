/*
 * Event data holding one double value, set in the constructor and still writable afterwards
 * through Value.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Galdalio.elleRia
{
    public class ValueChangedEventArgs : EventArgs
    {
        public ValueChangedEventArgs(double value)
        {
            m_Value = value;
        }
        private double m_Value;
        public double Value
        {
            get { return m_Value; }
            set { m_Value = value; }
        }

    }
}
