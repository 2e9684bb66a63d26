/*
 * Manages the Theme list stored under the "Theme" application setting: adding, editing, removing
 * and finding themes by Guid, Name or the IsCurrent flag. Every method fetches that same list
 * instance from settings. The mutating ones change it in place and then call Save. The key must
 * already hold a List<Theme>; otherwise the indexer throws or the as cast yields null. Lookups
 * return a new empty Theme instead of null when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Windows.Media.Imaging;

namespace Galdalio.elleRia.BookView
{
    public class ThemeService
    {

        public void Insert(Theme theme)
        {
            // The theme is appended as given, with no check for a duplicate Guid or Name.
            List<Theme> list = IsolatedStorageSettings.ApplicationSettings["Theme"] as List<Theme>;
            list.Add(theme);
            IsolatedStorageSettings.ApplicationSettings.Save();
        }

        /// <summary>
        /// Copies five fields onto the first theme with that Guid, leaving its Guid and Name alone.
        /// With no match nothing changes, but Save still runs.
        /// </summary>
        public void Update(Theme theme,string themeId)
        {
            List<Theme> list = IsolatedStorageSettings.ApplicationSettings["Theme"] as List<Theme>;
            foreach (Theme t in list)
            {
                if (t.Guid == themeId)
                {
                    t.Foreground = theme.Foreground;
                    t.PageTransition = theme.PageTransition;
                    t.FontSize = theme.FontSize;
                    t.Background = theme.Background;
                    t.Brightness = theme.Brightness;
                    break;
                }
            }
            IsolatedStorageSettings.ApplicationSettings.Save();
        }
        /// <summary>
        /// Unlike Update, this changes every theme with that name, since there is no break. It
        /// copies four fields, leaving Brightness unchanged.
        /// </summary>
        public void UpdataByName(Theme theme, string name)
        {
            List<Theme> list = IsolatedStorageSettings.ApplicationSettings["Theme"] as List<Theme>;
            foreach (Theme t in list)
            {
                if (t.Name == name)
                {
                    t.Foreground = theme.Foreground;
                    t.PageTransition = theme.PageTransition;
                    t.FontSize = theme.FontSize;
                    t.Background = theme.Background;
                }
            }
            IsolatedStorageSettings.ApplicationSettings.Save();
        }

        public void Delete(string themeId)
        {
            List<Theme> list = IsolatedStorageSettings.ApplicationSettings["Theme"] as List<Theme>;
            foreach (Theme t in list)
            {
                if (t.Guid == themeId)
                {
                    // Removing during enumeration works only because the break leaves the loop
                    // straight away. Deleting the file named by Background also removes the
                    // theme's image.
                    list.Remove(t);
                    DeleteFile(t.Background);
                    break;
                }
            }
            IsolatedStorageSettings.ApplicationSettings.Save();
        }

        /// <summary>
        /// Does nothing when the file does not exist.
        /// </summary>
        private void DeleteFile( string fileName)
        {
            using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if(file.FileExists(fileName))
                {
                    file.DeleteFile(fileName);
                }
            }
        }

        public Theme SelectById(string themeId)
        {
            List<Theme> list = IsolatedStorageSettings.ApplicationSettings["Theme"] as List<Theme>;
            Theme theme = new Theme();
            foreach (Theme t in list)
            {
                if (t.Guid == themeId)
                {
                    // The stored instance is returned, so a caller's edits change the list in
                    // memory and are persisted by the next Save. With no match, a fresh Theme
                    // outside the list is returned.
                    theme = t;
                    break;
                }
            }
            return theme;
        }

        public Theme SelectByName(string themeName)
        {
            List<Theme> list = IsolatedStorageSettings.ApplicationSettings["Theme"] as List<Theme>;
            Theme theme = new Theme();
            foreach (Theme t in list)
            {
                if (t.Name == themeName)
                {
                    theme = t;
                    break;
                }
            }
            return theme;
        }
        /// <summary>
        /// Returns the first theme with IsCurrent set. SetCurrentTheme leaves at most one flagged,
        /// unless Guids repeat.
        /// </summary>
        public Theme GetCurrentTheme()
        {
            List<Theme> list = IsolatedStorageSettings.ApplicationSettings["Theme"] as List<Theme>;
            Theme theme = new Theme();
            foreach (Theme t in list)
            {
                if (t.IsCurrent == true)
                {
                    theme = t;
                    break;
                }
            }
            return theme;
        }

        public List<Theme> GetAllTheme()
        {
            List<Theme> list = IsolatedStorageSettings.ApplicationSettings["Theme"] as List<Theme>;
            // Returns the stored list itself, not a copy.
            return list;
        }
        
      
        public BitmapImage GetBitmapImageByName(string name)
        {
            using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // 不存在文件则从ExecutionPath裡面 拿数据文件
                if (file.FileExists(name))
                {
                    // The file was just found, so OpenOrCreate opens it. SetSource reads the
                    // stream before the using block disposes it.
                    using (IsolatedStorageFileStream fs = file.OpenFile(name, System.IO.FileMode.OpenOrCreate))
                    {
                        BitmapImage _b = new BitmapImage();
                        _b.SetSource(fs);
                        return _b;
                    }
                }
                else
                {
                   // Otherwise the name is used as a relative or absolute URI.
                   return  new BitmapImage(new Uri(name, UriKind.RelativeOrAbsolute)); ;
                }

            }
        }

        /// <summary>
        /// Flags each theme whose Guid matches and clears every other. If the Guid is not in the
        /// list, none is current and GetCurrentTheme returns an empty Theme.
        /// </summary>
        public void SetCurrentTheme(Theme theme)
        {
            List<Theme> list = IsolatedStorageSettings.ApplicationSettings["Theme"] as List<Theme>;
            foreach (Theme t in list)
            {
                if (t.Guid == theme.Guid)
                {
                    t.IsCurrent = true;
                }
                else
                {
                    t.IsCurrent = false;
                }
            }
            IsolatedStorageSettings.ApplicationSettings.Save();
        }
    }
}
