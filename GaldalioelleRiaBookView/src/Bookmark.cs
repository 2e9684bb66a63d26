/*
 * Holds one bookmark: label, offset of the selected character, progress text, chapter index and
 * title, and time. Only Label changes raise PropertyChanged; the other properties change silently.
 */
using System;
using System.ComponentModel;
namespace Galdalio.elleRia.BookView {
	/// <summary>
	/// 记录书签的类，
	/// </summary>
	public class Bookmark : INotifyPropertyChanged, IEquatable<Bookmark> {
		private string label;
		public string Label {
			get {
				return label;
			}
			set {
				// Setting the same label again raises no event.
				if (label != value) {
					label = value;
					OnPropertyChanged("Label");
				}
			}
		}
		//被选中的字的offset
		private int _CharacterOffset;
		public int CharacterOffset {
			get => _CharacterOffset;
			set => _CharacterOffset = value;
		}
		//进度
		private string _Percentage;
		public string Percentage {
			get => _Percentage;
			set => _Percentage = value;
		}
		//当前章的序号
		private int _ChapterIndex;
		public int ChapterIndex {
			get => _ChapterIndex;
			set => _ChapterIndex = value;
		}
		private string _ChapterTitle;
		public string ChapterTitle {
			get => _ChapterTitle;
			set => _ChapterTitle = value;
		}
		//时间
		private DateTime _DateTime;
		public DateTime DateTime {
			get => _DateTime;
			set => _DateTime = value;

		}
		/// <summary>
		/// Label, percentage and chapter are ignored, so two bookmarks at the same offset and time
		/// are equal even with different labels.
		/// </summary>
		public bool Equals(Bookmark that) {
			return CharacterOffset == that.CharacterOffset && DateTime == that.DateTime;
		}

		public event PropertyChangedEventHandler PropertyChanged;
		private void OnPropertyChanged(string propertyName) {
			if (PropertyChanged != null) {
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
