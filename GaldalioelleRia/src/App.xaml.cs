/*
 * Hosts the application object, which builds the transition frame, seeds isolated storage on first
 * launch and carries state across tombstoning. On launch the Save* methods each write a default
 * only when its settings key is missing, and SaveDefaultBook copies the bundled books and their
 * covers out of the package and registers them. Deactivation puts the open book's file name and
 * every TombstoneObjects entry into PhoneApplicationService state, and activation reads them back
 * and removes them. When a debugger is attached, the constructor also walks the isolated store and
 * the error handlers break into the debugger.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Resources;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

using Galdalio.elleRia.BookView;

namespace Galdalio.elleRia
{
    public partial class App : Application
    {
        private const String appSettingsFilename = "elleRia.settings";

        public BookInfo CurrentBook { get; set; }
        /// <summary>
        /// Values kept across deactivation; SaveSettings stores each one in page state as
        /// "tombstoneObjects" plus its key, and LoadSettings strips that prefix again.
        /// </summary>
        public IDictionary<String, Object> TombstoneObjects { get; set; }
        public PhoneApplicationFrame RootFrame { get; private set; }

        /// <summary>
        /// Guards InitializePhoneApplication so the frame and its handlers are created only once.
        /// </summary>
        private bool phoneApplicationInitialized = false;
        
        public App()
        {
            // Global handler for uncaught exceptions.
            UnhandledException += Application_UnhandledException;

            // Show graphics profiling information while debugging.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // Display the current frame rate counters.
                Application.Current.Host.Settings.EnableFrameRateCounter = true;
            }

            // InitializeComponent loads App.xaml before the frame is built, so the lifetime event
            // handlers wired there are in place.
            InitializeComponent();

            InitializePhoneApplication();

            if (System.Diagnostics.Debugger.IsAttached)
            {
                // The store is disposed as soon as the walk ends, because the walk only reads
                // names.
                using (var isoStorage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    DumpDirectories(isoStorage, "*.*", 0);
                }
            }
        }

        /// <summary>
        /// Walks the isolated store depth first, with the pattern carrying the path so far; indent
        /// grows by one per level.
        /// </summary>
        private void DumpDirectories(IsolatedStorageFile isoStorage, string pattern, int indent)
        {
            DumpFiles(isoStorage, pattern, indent);

            string[] dirNames = null;
            try
            {
                dirNames = isoStorage.GetDirectoryNames(pattern);
            }
            catch 
            { 
                // A directory whose names cannot be read ends only this branch; its siblings are
                // still walked by the caller's loop.
                return;
            }
            // Sorting gives a stable, alphabetical walk order between runs.
            Array.Sort(dirNames);


            foreach (string dir in dirNames)
            {
                // The child pattern is the parent's path, the directory name and the file part of
                // the pattern, so "Books" becomes "Books\*.*" and its "Old" "Books\Old\*.*".
                DumpDirectories(isoStorage, Path.Combine(Path.Combine(Path.GetDirectoryName(pattern), dir), Path.GetFileName(pattern)), indent + 1);
            }
        }

        private void DumpFiles(IsolatedStorageFile isoStorage, string pattern, int indent)
        {
            string[] fileNames = null;
            try
            {
                // The pattern is relative to the store root, so "*.*" lists the top-level files
                // and "Books\*.*" the files in Books.
                fileNames = isoStorage.GetFileNames(pattern);
            }
            catch 
            {
                return;
            }
            Array.Sort(fileNames);
        }



        // Code to execute when the application is launching (eg, from Start)
        // This code will not execute when the application is reactivated
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            // Passing false only gives TombstoneObjects a fresh empty dictionary, since a new
            // launch has no saved page state.
            LoadSettings(false);
            
            // Each of these calls writes only when its settings key is absent, so later launches
            // keep whatever the user changed; BookList.InitData runs after all seeding is done.
            SaveTheme();
            SaveSet();
            SaveBookType();
            SaveDefaultBook();
            BookList.InitData();
        }

        private void SetDefaultType()
        { }

        // Code to execute when the application is activated (brought to foreground)
        // This code will not execute when the application is first launched
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            // True makes LoadSettings reopen the book and restore the objects saved at
            // deactivation.
            LoadSettings(true);
            BookList.InitData();
        }

        // Code to execute when the application is deactivated (sent to background)
        // This code will not execute when the application is closing
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            BookList.AddNewTask();
            // True stores the current book and TombstoneObjects in page state, which exists only
            // while the app can be reactivated.
            SaveSettings(true);
            
        }

        // Code to execute when the application is closing (eg, user hit Back)
        // This code will not execute when the application is deactivated
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
            BookList.AddNewTask();
            // With false nothing goes into page state, because a closed app starts again through
            // Application_Launching.
            SaveSettings(false);
        }

        private void LoadSettings(bool tombstoning)
        {
            // Replaced on every launch or activation, so entries never carry over except through
            // page state.
            TombstoneObjects = new Dictionary<String, Object>();
            if (tombstoning)
            {
                var state = PhoneApplicationService.Current.State;
                if (state.ContainsKey("currentBookID"))
                {
                    string bookId = (string)state["currentBookID"];
                     // The key is removed before the book is read, so it is consumed once and a
                     // later activation will not reopen it unless it is saved again.
                     state.Remove("currentBookID");
                    CommonHelper.ReadBook(bookId);
                }
                // Matching keys are copied first and removed in a second loop, since removing from
                // State while enumerating its Keys would break the enumeration. Substring(16)
                // drops the 16-character prefix, so "tombstoneObjectsFoo" becomes "Foo".
                foreach (String key in state.Keys)
                    if (key.StartsWith("tombstoneObjects"))
                        TombstoneObjects.Add(key.Substring(16), state[key]);

                foreach (String key in TombstoneObjects.Keys)
                    state.Remove("tombstoneObjects" + key);
            }      
        }

        private void SaveSettings(Boolean tombstoning)
        {
            BookList.AddNewTask();
            if (tombstoning)
            {
                var state = PhoneApplicationService.Current.State;
                // The book last opened, unless it has been deleted since.
                if (CurrentBookInfo.bookinfo != null && IsolatedStorageFile.GetUserStoreForApplication().FileExists(CurrentBookInfo.bookinfo.FileName))
                    state["currentBookID"] = CurrentBookInfo.bookinfo.FileName;
                // Keys are written with the same prefix LoadSettings looks for, so only these
                // entries are picked up again.
                if (TombstoneObjects.Count > 0)
                {
                    foreach (String key in TombstoneObjects.Keys)
                        state.Add("tombstoneObjects" + key, TombstoneObjects[key]);
                }
            }
        }

        private void SaveDefaultBook()
        {

            IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication();
            // The "DefaultBook" flag makes the bundled books copy only once, on the first launch.
            if (!IsolatedStorageSettings.ApplicationSettings.Contains("DefaultBook"))
            {
                // The second argument is the book's ID and the third its type ID, which
                // SaveBookFile also uses to set IsSeries.
                SaveBookFile("《金陵十三钗》.ebk3",0,2);
                SaveBookFile("《看懂世界格局的第一本书2》.ebk3",0,2);
                SaveBookFile("《近身保镖》.ebk3",   1012717,1);
                SaveBookFile("《三个皇上一个妃》.ebk3",1025118,1);
                IsolatedStorageSettings.ApplicationSettings["DefaultBook"] = true;
            }
            storage.Dispose();
        }

      
        /// <summary>
        /// Copies a packaged book and its cover, which shares its name with .jpg in place of .ebk3,
        /// into the store root and registers its BookInfo through BookInfoOpera.CreateInfo.
        /// </summary>
        private void SaveBookFile(string bookFileName,int BookId,int bookTypeId)
        {
            //复制书籍和封面到本地存储
            CopyFromContentToStorage("Galdalio.elleRia", bookFileName);
            CopyFromContentToStorage("Galdalio.elleRia", bookFileName.Replace(".ebk3", ".jpg"));
            BookInfoOpera bookinfoopera = new BookInfoOpera();
            BookInfo bookInfo = new BookInfo { 
                ID=BookId,
                BookTypeId = bookTypeId,
                PaginationVersion = 1,
            };
            // Type ID 1 matches the second entry that SaveBookType seeds; every other ID gives a
            // non-series book.
            if (bookTypeId == 1)
            {
                bookInfo.IsSeries = true;
            }
            else
            {
                bookInfo.IsSeries = false;
            }
            // The pagination fields and zeroed reading position give a new book its first-open
            // layout at the first chapter and page.
            bookInfo.PaginationPageSize = new Size(480, 710);
            bookInfo.PaginationFontFamily = "Arial";
            bookInfo.PaginationFontSize = 25;
            bookInfo.BlankLinesBetweenChapters = 3;
            bookInfo.CurrentChapterIndex = 0;
            bookInfo.CurrentPageIndex = 0;
            bookInfo.IsChapterAndPageInvalid = false;
            bookInfo.CurrentCharacterOffset = 0;
            bookInfo.Creation = DateTime.Now;
            bookInfo.FileName = bookFileName;
            bookInfo.IsDownCharge = false;
            bookinfoopera.CreateInfo(bookInfo);
        }
        private void CopyFromContentToStorage(string assemblyName, string fileName)
        {
            IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication();

            // The file is read from the package's Books folder, so "a.ebk3" resolves to
            // "/Galdalio.elleRia;component/Books/a.ebk3".
            StreamResourceInfo resourseStreamInfo = Application.GetResourceStream(new Uri("/" + assemblyName + ";component/Books/" + fileName, UriKind.Relative));
            Stream resource_Stream = resourseStreamInfo.Stream;

            // The stored file has the same name as the packaged one, at the store root, which is
            // where SaveSettings checks FileExists.
            IsolatedStorageFileStream fileStream = new IsolatedStorageFileStream(fileName, FileMode.OpenOrCreate, FileAccess.Write, storage);

            try
            {
                // Rewinds in case the resource stream was handed over already advanced, so the
                // whole file is copied.
                resource_Stream.Position = 0;
                CopyStream(resource_Stream, fileStream);
                fileStream.Flush();
            }
            finally
            {
                fileStream.Close();
                resource_Stream.Close();
                fileStream.Dispose();
                storage.Dispose();
            }
                
        }

        /// <summary>
        /// Copies in 32 KB chunks until Read returns 0, then puts the input back at the position it
        /// had on entry, so a caller can read it again from the same place.
        /// </summary>
        private static void CopyStream(Stream input, IsolatedStorageFileStream output)
        {
            byte[] buffer = new byte[32768];
            long seekPosition = input.Position;
            int bytesRead;
            do
            {
                bytesRead = input.Read(buffer, 0, buffer.Length);
                if (bytesRead > 0)
                {
                    output.Write(buffer, 0, bytesRead);
                }
            } while (bytesRead > 0);

            input.Position = seekPosition;
        }

      
        
        private void SaveSet()
        {
            // Both values are written whenever either key is missing, so a lost key also resets
            // its partner to the default.
            if (!IsolatedStorageSettings.ApplicationSettings.Contains("ProtecteEyeTime") || !IsolatedStorageSettings.ApplicationSettings.Contains("LockScreenTime"))
            {
                IsolatedStorageSettings.ApplicationSettings["ProtecteEyeTime"] = 45;
                IsolatedStorageSettings.ApplicationSettings["LockScreenTime"] = 3;
                IsolatedStorageSettings.ApplicationSettings.Save();
            }
        }
        private void SaveTheme()
        {
          
            // Four built-in themes are seeded; the first is the only one with IsCurrent set, so it
            // is the starting theme. Each gets a new Guid, so the IDs differ between installs.
            if (!IsolatedStorageSettings.ApplicationSettings.Contains("Theme"))
            {
               List<Theme> themeList = new List<Theme>();
                themeList.Add(new Theme
                {
                    Guid = System.Guid.NewGuid().ToString(),
                    Name = "柔和护眼",
                    ThemeType = true,
                    IsCurrent = true,
                    PageTransition = TransitionWay.左右滑动,
                    Background = "/Images/Background/b1.jpg",
                    Foreground = System.Windows.Media.Color.FromArgb(255, 0, 37, 85),
                    FontSize = 25,
                    Brightness = 100
                });
                themeList.Add(new Theme
                {
                    Guid = System.Guid.NewGuid().ToString(),
                    Name = "网页模式",
                    ThemeType = true,
                    IsCurrent = false,
                    PageTransition = TransitionWay.上下滑动,
                    Background = "/Images/Background/b2.jpg",
                    Foreground = System.Windows.Media.Colors.Black,
                    FontSize = 25,
                    Brightness = 100
                });

                themeList.Add(new Theme
                {
                    Guid = System.Guid.NewGuid().ToString(),
                    Name = "怀旧仿古",
                    ThemeType = true,
                    IsCurrent = false,
                    PageTransition = TransitionWay.左右滑动,
                    Background = "/Images/Background/b3.jpg",
                    Foreground = System.Windows.Media.Color.FromArgb(255, 11, 55, 0),
                    FontSize = 25,
                    Brightness = 100
                });
                

                themeList.Add(new Theme
                {
                    Guid = System.Guid.NewGuid().ToString(),
                    Name = "夜间模式",
                    ThemeType = true,
                    IsCurrent = false,
                    PageTransition = TransitionWay.左右滑动,
                    Background = "/Images/Background/b5.jpg",
                    Foreground = System.Windows.Media.Color.FromArgb(255, 102, 99, 88),
                    FontSize = 25,
                    Brightness = 100
                });

                IsolatedStorageSettings.ApplicationSettings["Theme"] = themeList;
                IsolatedStorageSettings.ApplicationSettings.Save();
            }
        }
         private void SaveBookType()
        {
           
            // ID 0 is the first entry, and books seeded by SaveBookFile use IDs 1 and 2.
            if (!IsolatedStorageSettings.ApplicationSettings.Contains("BookType"))
            {
                List<BookType> booktypeList = new List<BookType>();
                booktypeList.Add(new BookType{BookTypeID=0,BookTypeName="全部"});
                booktypeList.Add(new BookType { BookTypeID = 1, BookTypeName = "连载" });
                booktypeList.Add(new BookType { BookTypeID = 2, BookTypeName = "小说" });

                IsolatedStorageSettings.ApplicationSettings["BookType"] = booktypeList;
                IsolatedStorageSettings.ApplicationSettings.Save();
            }
        }
      


        /// <summary>
        /// As with unhandled exceptions, BookList.AddNewTask runs first and a debugger, if
        /// attached, then stops here.
        /// </summary>
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            BookList.AddNewTask();
            if (System.Diagnostics.Debugger.IsAttached)
            {
                System.Diagnostics.Debugger.Break();
            }
        }

        /// <summary>
        /// e.Handled is left false, so the runtime still ends the app after this handler runs.
        /// </summary>
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            BookList.AddNewTask();
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // The message box appears only while debugging, before the break.
                MessageBox.Show(e.ExceptionObject.Message);
                System.Diagnostics.Debugger.Break();
                
            }
        }

        #region Phone application initialization
        private void InitializePhoneApplication()
        {
            if (phoneApplicationInitialized)
                return;

            // A TransitionFrame, rather than a plain PhoneApplicationFrame, is what lets pages
            // animate in and out.
            RootFrame = new TransitionFrame();
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            phoneApplicationInitialized = true;
        }

        /// <summary>
        /// The splash screen stays up until the first navigation completes; only then does the
        /// frame become RootVisual, and the handler unhooks itself so later navigations skip it.
        /// </summary>
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;
            
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }
        #endregion
    }
}
