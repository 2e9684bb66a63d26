/*
 * Plain data holder for a book category: an id, a name, a cover bitmap and a Visibility for a
 * shadow. Each is a private field behind a get/set property, with no checks and no change
 * notification.
 */
using System.Windows.Media.Imaging;
using System.Windows;

namespace Galdalio.elleRia
{
    public class BookTypeinfo
    {
        private Visibility shadow;
        private int bookTypeId;
        private string bookTypeName;
        private BitmapImage bookCover;

        public Visibility Shadow
        {
            get { return shadow; }
            set { shadow = value; }
        }

        public int BookTypeId
        {
            get { return bookTypeId; }
            set { bookTypeId = value; }
        }

        public string BookTypeName
        {
            get { return bookTypeName; }
            set { bookTypeName = value; }
        }

        public BitmapImage BookCover
        {
            get { return bookCover; }
            set { bookCover = value; }
        }

    }
}
