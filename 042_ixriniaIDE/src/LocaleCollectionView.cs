/*
 * Offers "All Locales" followed by the English name of each installed Win32 culture. The list is
 * built once, when the object is constructed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace ixrinia.IDE
{
    public class LocaleCollectionView : IEnumerable, IEnumerator
    {
        public LocaleCollectionView()
        {
            CultureInfo[] cultures = CultureInfo.GetCultures(CultureTypes.InstalledWin32Cultures);
            m_LocaleStrings = new List<string>();
            m_LocaleStrings.Add("All Locales");
            foreach (CultureInfo cultureInfo in cultures)
                m_LocaleStrings.Add(cultureInfo.EnglishName);
            m_IEnumerator = m_LocaleStrings.GetEnumerator();
        }

        /// <summary>
        /// Returns a fresh list enumerator on each call, independent of the cursor behind Current,
        /// MoveNext and Reset.
        /// </summary>
        public virtual IEnumerator GetEnumerator()
        {
            return m_LocaleStrings.GetEnumerator();
        }

        public virtual Object Current
        {
            get
            {
                return m_IEnumerator.Current;
            }
        }
        public virtual Boolean MoveNext()
        {
            return m_IEnumerator.MoveNext();
        }
        public virtual void Reset()
        {
            m_IEnumerator.Reset();
        }

        /// <summary>
        /// A shared cursor created in the constructor. Every caller of Current, MoveNext and Reset
        /// moves this same position.
        /// </summary>
        private IEnumerator m_IEnumerator;
        private List<string> m_LocaleStrings;
    }
}
