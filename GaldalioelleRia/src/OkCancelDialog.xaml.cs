/*
 * A dialog control with a title, a message and OK/Cancel buttons that report back through
 * DialogDismissed. Title and Message are dependency properties, and their change callbacks copy
 * each new value into the matching text block, so setting or binding either updates the shown
 * text. Cancel raises the event with Cancel set to true and OK raises it with Cancel false, so
 * listeners tell the buttons apart by that flag. SaveState and RestoreState keep title, message
 * and Tag under keys built from a caller-given prefix, so several dialogs can share one state
 * dictionary.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Galdalio.elleRia.BookView;
namespace Galdalio.elleRia
{
    public partial class OkCancelDialog : UserControl, ITombstonable
    {
        public event EventHandler<CancelEventArgs> DialogDismissed;
        public OkCancelDialog()
        {
            InitializeComponent();
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        /// <summary>
        /// The default is an empty string, so the change callback runs only once a different value
        /// is set. Until then the text block keeps whatever the XAML gave it.
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(OkCancelDialog), new PropertyMetadata("", OnTitlePropertyChanged));

        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register("Message", typeof(string), typeof(OkCancelDialog), new PropertyMetadata("", OnMessagePropertyChanged));

        public void SaveState(string prefix, IDictionary<string, object> state)
        {
            state[prefix + "title"] = Title;
            state[prefix + "message"] = Message;
            // Tag is stored as an object, so whatever the caller put there must itself be storable
            // in the state dictionary.
            state[prefix + "tag"] = Tag;
        }

        public void RestoreState(string prefix, IDictionary<string, object> state)
        {
            // The indexer throws if a key is missing, so RestoreState needs an earlier SaveState
            // with the same prefix. The "as string" cast turns a non-string entry into null.
            Title = state[prefix + "title"] as string;
            Message = state[prefix + "message"] as string;
            Tag = state[prefix + "tag"];
        }

        /// <summary>
        /// Handler to sync the dependency property with the actual control
        /// </summary>
        private static void OnTitlePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (obj as OkCancelDialog).titleTextBlock.Text = args.NewValue as string;
        }

        private static void OnMessagePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (obj as OkCancelDialog).messageTextBlock.Text = args.NewValue as string;
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs args)
        {
            if(DialogDismissed != null) DialogDismissed(this, new CancelEventArgs(true));
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs args)
        {
            if (DialogDismissed != null) DialogDismissed(this, new CancelEventArgs());
        }
    }
}
