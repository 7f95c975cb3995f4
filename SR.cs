using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Resources;
using System.Text;
using System.Globalization;

namespace FamiliesSync
{
    /// <summary>A strongly-typed resource class, for looking up localized strings, etc.</summary>
    public class SR
    {
        #region Constructors
        /// <summary>Initializes a new instance of the <see cref="SR" /> class with the specified resourceName.</summary>
        /// <param name="resourceName">Name of the resource.</param>
        private SR(string resourceName)
        {
            _rm = new System.Resources.ResourceManager(resourceName, this.GetType().Assembly);
        }
        #endregion

        #region Properties
        /// <summary>Gets the resource manager.</summary>
        private ResourceManager Resources
        {
            get { return _rm; }
        }
        #endregion

        #region Methods
        #region GetLoader
        /// <summary>Gets the loader for the specified resource.</summary>
        /// <param name="resourceName">Name of the resource.</param>
        private static SR GetLoader(string resourceName)
        {
            if (!_loaders.ContainsKey(resourceName))
            {
                lock (_lock)
                {
                    // The key is checked again under the lock so that two threads that both missed
                    // it create only one loader.
                    if (!_loaders.ContainsKey(resourceName))
                        _loaders[resourceName] = new SR(resourceName);
                }
            }

            return _loaders[resourceName];
        }
        #endregion

        #region GetString

        /// <summary>Gets the string with the given name from all localization resources.</summary>
        /// <param name="name">The name.</param>
        public static string GetString(string name)
        {
            // A null culture makes ResourceManager use the current UI culture.
            return GetString((CultureInfo)null, name);
        }

        /// <summary>Gets the string wrapped at given number of charecters per line</summary>
        /// <param name="name"> The name.</param> 
        /// <param name="maxCharactersInLine"> The maximum number of charecters per line</param> 
        public static string GetString(string name, int maxCharactersInLine)
        {
            string[] words = GetString((CultureInfo)null, name).Split('\n');
            StringBuilder wrappedLines = new StringBuilder();
            for (int i = 0; i < words.Length; i++)
            {
                string trimmedLine = words[i].Trim();
                // Lines that already fit are kept as they are, only trimmed.
                if (trimmedLine.Length <= maxCharactersInLine)
                    wrappedLines.AppendLine(trimmedLine);
                else
                {
                    StringBuilder actualLine = new StringBuilder();
                    foreach (string word in trimmedLine.Split(' '))
                    {
                        // The line breaks before a word only when the line already holds text and
                        // adding a space and the word would go past the limit. With a limit of 10,
                        // "aaa bbb ccc" becomes "aaa bbb" and "ccc". A single word longer than the
                        // limit stays on its own line unbroken.
                        if (actualLine.Length > 0 && actualLine.Length + 1 + word.Length > maxCharactersInLine)
                        {
                            wrappedLines.AppendLine(actualLine.ToString());
                            actualLine.Length = 0;
                        }
                        if (actualLine.Length > 0)
                            actualLine.Append(" ");
                        actualLine.Append(word);
                    }
                    if (actualLine.Length > 0)
                        wrappedLines.AppendLine(actualLine.ToString());
                }
            }
            // This drops the trailing newline left by the last AppendLine.
            return wrappedLines.ToString().TrimEnd();
        }
        /// <summary>Gets the string with the given name and culture from all localization resources.</summary>
        /// <param name="culture">The culture.</param>
        /// <param name="name">The name.</param>
        public static string GetString(CultureInfo culture, string name)
        {
            // An empty or null key gives an empty text, not the key.
            if (String.IsNullOrEmpty(name)) return String.Empty;

            // Get the loaders for the project and base resources
            var srF = GetLoader("FamiliesSync.Families");
            var srB = GetLoader("FamiliesSync.FamiliesSync");

            string rtn = null;

            // Now lets get the resource specific to this project
            rtn = srF.Resources.GetString(name, culture);
            // The project's own resources win over the shared ones. A missing key is returned as
            // the text itself.
            if (rtn == null)
                rtn = srB.Resources.GetString(name, culture);   // Lets find the requested resource from the base project

            // If its not there as well, then return the name itself
            if (rtn == null)
                rtn = name;

            return rtn;
        }
        #endregion
        #region GetForGenderString

        /// <summary>Gets the male or female part of a slash-separated localized string.</summary>
        public static string GetForGender(string name, bool male)
        {
            // Only the first two slash-separated parts are used. A text without a slash is
            // returned whole for both genders, so "he/she" gives "he" or "she" and "they" gives
            // "they".
            string[] split = GetString(name).Trim().Split('/');

            if (split.Length < 2)
                return split[0].Trim();

            return (male ? split[0] : split[1]).Trim();
        }

        #endregion
        #endregion


        #region Private Fields
        private System.Resources.ResourceManager _rm;
        #endregion
        #region Static Fields
        private static ConcurrentDictionary<string, SR> _loaders = new ConcurrentDictionary<string, SR>();
        private static object _lock = new object();
        #endregion
    }
}
