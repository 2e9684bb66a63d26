/*
 * Keeps the book categories as a List<BookType> stored under the "BookType" application setting,
 * and edits that list in place. Each method that changes the list saves the settings afterwards,
 * and the key must already hold such a list. Deleting a category also calls Update(0) on every
 * book that has its ID, and ID 0 cannot be deleted.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;

namespace Galdalio.elleRia.BookView
{
    public class BookTypeService
    {
        public void Insert(BookType bookType)
        {
            List<BookType> list = IsolatedStorageSettings.ApplicationSettings["BookType"] as List<BookType>;

            // The ID is computed before Add, so the new item is not counted. With IDs 0, 3 and 5,
            // the new item gets 6, and gaps are never reused.
            bookType.BookTypeID = this.NewBookTypeId();
            list.Add(bookType);

            IsolatedStorageSettings.ApplicationSettings.Save();
        }

        public void Delete(int id)
        {
            if (id == 0)
            {
                MessageBox.Show("默认全部分类不能删。");
                return;
            }
            List<BookType> list = IsolatedStorageSettings.ApplicationSettings["BookType"] as List<BookType>;

            foreach (BookType bookType in list)
            {
                if (bookType.BookTypeID == id)
                {
                    // The break is required because continuing a foreach after removing from the
                    // List would throw. Only the first matching entry is removed.
                    list.Remove(bookType);
                    break;
                }
            }

            // This runs after the removal, so books in the removed category are passed to
            // Update(0).
            DefaultBookType(id);
            IsolatedStorageSettings.ApplicationSettings.Save();
        }

        public void DefaultBookType(int id)
        {

            // Matching books are visited newest LastRead first, over a copy of the collection.
            var query = new ObservableCollection<Book>(BookList.DataCollection.OrderByDescending(m => m.LastRead))
                .Where(o => o.BookTypeId == id);

            foreach (Book book in query)
            {
                book.Update(0);
            }
        }

        public void UpdateTypeNameById(BookType bookType, int id)
        {
            List<BookType> list = IsolatedStorageSettings.ApplicationSettings["BookType"] as List<BookType>;

            foreach (BookType bt in list)
            {
                if (bt.BookTypeID == id)
                {
                    bt.BookTypeName = bookType.BookTypeName;
                }
            }

            IsolatedStorageSettings.ApplicationSettings.Save();
        }

        public List<BookType> GetAllBookType()
        {
            List<BookType> list = IsolatedStorageSettings.ApplicationSettings["BookType"] as List<BookType>;
            return list;
        }

        //获取最大ID
        public int GetMaxBookTypeId()
        {
            List<BookType> list = IsolatedStorageSettings.ApplicationSettings["BookType"] as List<BookType>;
            // First throws on an empty list, so at least one category must exist. The same holds
            // for NewBookTypeId.
            return (from o in list orderby o.BookTypeID descending select o).First().BookTypeID;
        }

        //获取新添加的类型列表ID
        private int NewBookTypeId()
        {
            List<BookType> list = IsolatedStorageSettings.ApplicationSettings["BookType"] as List<BookType>;
            return (from o in list orderby o.BookTypeID descending select o).First().BookTypeID + 1;
        }
    }
}
