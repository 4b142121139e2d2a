using System;
using System.Collections;

namespace Com.Telleno.Serviceframe
{
    /// <summary>
    /// Object that holds a collection of name-vaue pairs.
    /// </summary>
    /// <remarks>
    /// The purpose of this object is to hold a set of name-vaule pairs encoded 
    /// according to a given versions encoding scheme. For example, position 3 
    /// (version 2) will have NameValuePairs encoded with the rules for CWA 
    /// version 2. One of the most common uses of this object is to hold the 
    /// cookies in a Browser Request packet.
    /// </remarks>
    public class NVRepository
    {
        /// <summary>
        /// Wrapped as synchronized, so single Add and Remove calls are thread-safe; loops over
        /// Size() and ElementAt() are not atomic as a whole.
        /// </summary>
        private ArrayList m_anvp;
        private int version = 0;

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="version">Initial encoding version.</param>
        public NVRepository(int version)
        {
            // The initial capacity of 10 only presizes the list; the list still grows past 10 as
            // needed.
            m_anvp = ArrayList.Synchronized(new ArrayList(10));
            this.version = version;
        }

        /// <summary>
        /// Gets or sets the encoding version. 
        /// </summary>
        /// <value>Encoding version.</value>
        public int Version
        {
            get { return version; }
            set { version = value; }
        }

        /// <summary>
        /// The number of bytes required to hold the encoded NVRepository.
        /// </summary>
        internal int Count
        {
            // Each pair's Version is overwritten with the repository's version before its Size is
            // read, so sizes always follow the repository's encoding.
            get
            {
                int iCount = 0;
                for (int i = 0, sz = Size(); i < sz; i++)
                {
                    NameValuePair nvp = ElementAt(i);
                    // This changes the stored pair itself, so reading Count has a side effect on
                    // every element.
                    nvp.Version = version;
                    iCount += nvp.Size;
                }
                if ((long)iCount > Int32.MaxValue)
                {
                    throw new SystemException();
                }

                return iCount;
            }
        }

        /// <summary>
        /// Adds a NameValuePair to the repository.
        /// </summary>
        /// <param name="nvp">NameValuePair to add.</param>
        public void Add(NameValuePair nvp)
        {
            m_anvp.Add(nvp);
        }

        /// <summary>
        /// Replaces a NameValuePair in the repository by looking for an name.
        /// </summary>
        /// <param name="nvp">NameValuePair to add and replace in the repository.</param>
        public void Replace(NameValuePair nvp)
        {
            // Names match case-insensitively, so "Path" replaces "path".
            String strName = nvp.Name;
            // Only the first matching pair is removed; any later duplicates stay.
            for (int i = 0, sz = Size(); i < sz; i++)
            {
                NameValuePair anvp = ElementAt(i);
                if (String.Compare(strName, anvp.Name, true) == 0)
                {
                    Remove(i);
                    break;
                }
            }
            // The new pair is always appended at the end, whether or not a match was removed, so
            // its position can change.
            Add(nvp);
        }

        /// <summary>
        /// Removes a NameValuePair from the repository.
        /// </summary>
        /// <param name="nvp">NameValuePair to remove.</param>
        public void Remove(NameValuePair nvp)
        {
            // Removes only the first occurrence, found by Equals; if no element matches, nothing
            // happens.
            m_anvp.Remove(nvp);
        }

        /// <summary>
        /// Removes a NameValuePair from the repository at a specific location.
        /// </summary>
        /// <param name="index">Index of the NameValuePair to remove.</param>
        public void Remove(int index)
        {
            // Throws ArgumentOutOfRangeException when index is outside 0..Size()-1.
            m_anvp.RemoveAt(index);
        }

        /// <summary>
        /// Gets the NameValuePair at the indicated location.
        /// </summary>
        /// <param name="index">Index of the NameValuePair to return.</param>
        /// <returns>The NameValuePair.</returns>
        public NameValuePair ElementAt(int index)
        {
            // The cast throws InvalidCastException if anything other than a NameValuePair was
            // stored.
            return (NameValuePair)m_anvp[index];
        }

        /// <summary>
        /// Gets the number of NameValuePairs held in the repository.
        /// </summary>
        /// <returns>Number of NameValuePairs held in the repository.</returns>
        public int Size()
        {
            return m_anvp.Count;
        }

        /// <summary>
        /// Returns an enumerator to enumerate the repository.
        /// </summary>
        /// <returns>An enumerator object.</returns>
        public IEnumerator Elements()
        {
            // The enumerator is not protected by the synchronized wrapper; if the list changes
            // during enumeration, the next MoveNext throws.
            return m_anvp.GetEnumerator();
        }

        /// <summary>
        /// Search the repository for the first NameValuePair with the Name.
        /// </summary>
        /// <param name="strName">Name to locate in the repository.</param>
        /// <returns>A NameValue repository object containing the located NameValuePair(s).
        ///			If no NameValuePair is found, the NameValue repository object be empty.</returns>
        public NVRepository find(String strName)
        {
            // The result shares pair objects with this repository rather than copying them, and it
            // takes this repository's version.
            NVRepository nvr = new NVRepository(version);
            // Collects every case-insensitive match, not only the first; when nothing matches, the
            // result is empty.
            for (int i = 0, sz = Size(); i < sz; i++)
            {
                NameValuePair anvp = ElementAt(i);
                if (String.Compare(strName, anvp.Name, true) == 0)
                {
                    nvr.Add(anvp);
                }
            }
            return nvr;
        }
    }
}
