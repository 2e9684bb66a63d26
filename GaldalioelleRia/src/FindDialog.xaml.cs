/*
 * A find panel that collects search text and a direction, raises FindText when Find is pressed and
 * raises DialogDismissed with Cancel set when cancelled. The Find button is enabled only while the
 * text box holds text. ShowNoMoreFinds disables that button and shows buttonHider until AllowFinds
 * runs again on a text edit or on the redefine button. SaveState and RestoreState keep the text
 * and the direction under keys built from a caller-supplied prefix.
 */
#region Using directives

using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections.Generic;

using Galdalio.elleRia.BookView;
#endregion

namespace Galdalio.elleRia
{

    public partial class FindDialog : UserControl, ITombstonable
    {
        public event EventHandler<CancelEventArgs> DialogDismissed;
        public event EventHandler<FindTextEventArgs> FindText;

        public FindDialog()
        {
            InitializeComponent();
            // Sets the starting button state: with empty text, Find starts disabled and
            // buttonHider is collapsed.
            AllowFinds();

            Loaded += delegate
            {
                // Focuses the box only when it holds no text yet, for example when no text was
                // restored into it.
                if (whatTextBox.Text.Length == 0)
                    whatTextBox.Focus();
            };
        }

        public void SaveState(string prefix, IDictionary<string, object> state)
        {
            state[prefix + "what"] = whatTextBox.Text;
            state[prefix + "goUp"] = goUpRadioButton.IsChecked.Value;
        }

        public void RestoreState(string prefix, IDictionary<string, object> state)
        {
            // Both keys must exist, as SaveState writes them; a missing key makes the dictionary
            // indexer throw, and a non-bool "goUp" value fails the cast.
            whatTextBox.Text = state[prefix + "what"] as string;
            goUpRadioButton.IsChecked = (bool)state[prefix + "goUp"];
        }

        public void ShowNoMoreFinds()
        {
            buttonHider.Visibility = Visibility.Visible;
            findButton.IsEnabled = false;
        }

        void AllowFinds()
        {
            // The null checks let this run even when the named elements are not assigned yet.
            if (buttonHider != null)
                buttonHider.Visibility = Visibility.Collapsed;

            if (findButton != null)
                findButton.IsEnabled = whatTextBox.Text.Length > 0;
        }

        void OnTextBoxGotFocus(object sender, RoutedEventArgs args)
        {
            // Move the popup up so that it's visible.
            Popup popup = Parent as Popup;

            if (popup != null)
                popup.VerticalOffset = 0;
        }

        void OnTextBoxTextChanged(object sender, TextChangedEventArgs args)
        {
            AllowFinds();
        }

        void OnButtonRedefineSearch(object sender, RoutedEventArgs args)
        {
            AllowFinds();
        }

        void OnFindButtonClick(object sender, RoutedEventArgs args)
        {
            // With no subscribers the click does nothing.
            if (FindText != null)
            {
                FindTextEventArgs findargs = new FindTextEventArgs
                {
                    Text = whatTextBox.Text,
                    GoUp = goUpRadioButton.IsChecked.Value
                };

                FindText(this, findargs);
            }
        }

        void OnCancelButtonClick(object sender, RoutedEventArgs args)
        {
            if (DialogDismissed != null)
                DialogDismissed(this, new CancelEventArgs(true));
        }
        
    }

}
