/*
 * A user control for editing a bookmark's label, meant to be shown as a dialog and closed through
 * DialogDismissed. The Bookmark setter loads the label into the text box and sets the OK button's
 * starting state. Text changes then keep OK enabled only while the trimmed text is non-empty. OK
 * writes the trimmed text back into the bookmark after remembering the old label, so SetLabel()
 * can put it back. SaveState and RestoreState save and restore the bookmark, the text being edited
 * and the selection under keys that start with a caller-supplied prefix.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Galdalio.elleRia.BookView;

namespace Galdalio.elleRia
{
    /// <summary>
    /// 书签
    /// </summary>
    public partial class BookmarkDialog : UserControl, ITombstonable
    {
        private Bookmark bookmark;

        /// <summary>
        /// Cancel raises this with Cancel set to true and a successful OK raises it with Cancel
        /// false, so handlers can tell the two apart by args.Cancel.
        /// </summary>
        public event EventHandler<CancelEventArgs> DialogDismissed;

        /// <summary>
        /// 构造函数
        /// </summary>
        public BookmarkDialog()
        {
            InitializeComponent();

            this.Loaded += delegate(object sender, RoutedEventArgs args)
            {
                labelTextBox.Focus();
            };
        }

        /// <summary>
        /// 书签
        /// </summary>
        public Bookmark Bookmark
        {
            get
            {
                return this.bookmark;
            }
            set
            {
                // Must not be null; the label must also be non-null, since its trimmed length sets
                // whether OK starts enabled.
                this.bookmark = value;
                this.labelTextBox.Text = this.bookmark.Label;
                // Puts the caret after the last character with nothing selected, so typing adds to
                // the existing label.
                labelTextBox.Select(labelTextBox.Text.Length, 0);
                if (this.bookmark.Label.Trim().Length == 0)
                {
                    this.okButton.IsEnabled = false;
                }
                else
                {
                    okButton.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Changes are pushed into captionTextBlock by OnCaptionPropertyChanged, so the caption
        /// also updates when set through a binding or style.
        /// </summary>
        public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register("Caption", typeof(string), typeof(BookmarkDialog),
            new PropertyMetadata(OnCaptionPropertyChanged));


        /// <summary>
        /// 标题
        /// </summary>
        public string Caption
        {
            get
            {
                return (string)GetValue(CaptionProperty);
            }
            set
            {
                SetValue(CaptionProperty, value);
            }
        }


        /// <summary>
        /// 保存状态
        /// </summary>
        /// <param name="prefix"></param>
        /// <param name="state"></param>
        public void SaveState(string prefix, IDictionary<string, object> state)
        {
            // Each value is stored under prefix plus a fixed key, so several dialogs can share one
            // state dictionary if their prefixes differ.
            state[prefix + "bookmark"] = this.Bookmark;
            state[prefix + "text"] = this.labelTextBox.Text;
            state[prefix + "selectionStart"] = this.labelTextBox.SelectionStart;
            state[prefix + "selectionLength"] = this.labelTextBox.SelectionLength;
        }


        /// <summary>
        /// 还原状态
        /// </summary>
        /// <param name="prefix"></param>
        /// <param name="state"></param>
        public void RestoreState(string prefix, IDictionary<string, object> state)
        {
            // Bookmark must be assigned first, because its setter overwrites the text box with the
            // saved label. The saved in-progress text then replaces it, and the selection is
            // applied last so it refers to that text. All four keys must be present, and the two
            // int casts require the stored values to be boxed ints.
            this.Bookmark = state[prefix + "bookmark"] as Bookmark;
            this.labelTextBox.Text = state[prefix + "text"] as string;
            this.labelTextBox.SelectionStart = (int)state[prefix + "selectionStart"];
            this.labelTextBox.SelectionLength = (int)state[prefix + "selectionLength"];
        }


        /// <summary>
        /// 当标题改变事件
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="args"></param>
        private static void OnCaptionPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            // Only ever registered on BookmarkDialog, so the cast yields this dialog instance.
            BookmarkDialog dialog = obj as BookmarkDialog;
            dialog.captionTextBlock.Text = args.NewValue as string;
        }

        /// <summary>
        /// 当取消事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnCancelButtonClick(object sender, RoutedEventArgs args)
        {
            if (DialogDismissed != null) this.DialogDismissed(this, new CancelEventArgs(true));
        }

        /// <summary>
        /// OK事件 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnOkButtonClick(object sender, RoutedEventArgs args)
        {
            // Recorded before validation, so even a rejected empty entry updates the label that
            // SetLabel() restores.
            previousLabel = Bookmark.Label;
            if (labelTextBox.Text.Trim().Length == 0)
            {
                // Blank or whitespace-only text shows a toast and leaves the dialog open;
                // DialogDismissed is not raised.
                CommonHelper.Toast(CommonHelper.ToastTitle, "不可为空。");
            }
            else
            {
                this.Bookmark.Label = this.labelTextBox.Text.Trim();
                if (DialogDismissed != null) this.DialogDismissed(this, new CancelEventArgs());
            }
        }

        /// <summary>
        /// 文本改变事件 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnLabelTextBoxTextChanged(object sender, TextChangedEventArgs args)
        {
            // Runs on every edit; for example, "  " trims to length 0 and disables OK, while " a"
            // enables it.
            this.okButton.IsEnabled = (sender as TextBox).Text.Trim().Length > 0;
        }

        /// <summary>
        /// Assigns the text exactly as given, with no trimming or empty check, unlike the OK path.
        /// </summary>
        public void SetLabel(string txt)
        {
            Bookmark.Label = txt;    
        }

        /// <summary>
        /// Stays "" until OK has been clicked once, so calling SetLabel() before that sets the
        /// label to an empty string.
        /// </summary>
        private string previousLabel = "";
        public void SetLabel()
        {
            Bookmark.Label = previousLabel;
        }
    }
}
