/*
 * Maps typed handles to loaded content, a display name and the ContentManager that loaded it, so a
 * single entry can be released by unloading and disposing its own manager. Lookups that miss
 * return default values instead of throwing, and Unload() with no argument releases every stored
 * manager and empties the map.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ProjectB
{
    /* Simple dictionary to hold handles matched to their content or GameObject blueprints.
     * Takes care of loading and unloading of the content object.
     * Filling these have to be implemented in the derived GameObject classes.
     */
    public class ContentDictionary<T>
    {
        /// <summary>
        /// Each value bundles the data with the ContentManager whose Unload and Dispose calls
        /// release it.
        /// </summary>
        private Dictionary<Handle<T>, DataPackage> m_dataDictionary;

        public ContentDictionary()
        {
            // Keys compare through Handle<T>.Comparer rather than the default equality of
            // Handle<T>.
            m_dataDictionary = new Dictionary<Handle<T>, DataPackage>(Handle<T>.Comparer);
        }

        public bool Contains(Handle<T> handle)
        {
            return m_dataDictionary.ContainsKey(handle);
        }

        /// <summary>
        /// Gives the same answer as Contains.
        /// </summary>
        public bool Exists(Handle<T> handle)
        {
            if (m_dataDictionary.ContainsKey(handle))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A missing handle yields default(T), which is null for reference types, so callers must
        /// check the result.
        /// </summary>
        public T Get(Handle<T> handle)
        {
            if (m_dataDictionary.ContainsKey(handle))
            {
                return m_dataDictionary[handle].Data;
            }

            return default(T);
        }

        public string GetName(Handle<T> handle)
        {
            if (m_dataDictionary.ContainsKey(handle))
            {
                return m_dataDictionary[handle].Name;
            }

            return null;
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException when the handle is already present, and the
        /// package keeps the manager so a later Unload can release it.
        /// </summary>
        public void Add(Handle<T> handle, string name, T data, ContentManager cm)
        {
            m_dataDictionary.Add(handle, new DataPackage(data, name, cm));
        }


        public int Count
        {
            get
            {
                return m_dataDictionary.Count;
            }
        }

        /// <summary>
        /// Returns a new list of the keys, sized up front, so changing it leaves the dictionary
        /// alone; its order follows dictionary enumeration.
        /// </summary>
        public List<Handle<T>> GetList()
        {
            List<Handle<T>> keyList = new List<Handle<T>>();
            keyList.Capacity = m_dataDictionary.Count;

            foreach (var dataSet in m_dataDictionary)
            {
                keyList.Add(dataSet.Key);
            }

            return keyList;
        }

        /// <summary>
        /// A handle that is not present is ignored; otherwise the entry's manager is unloaded and
        /// disposed before the entry is removed.
        /// </summary>
        public void Unload(Handle<T> handle)
        {
            if(m_dataDictionary.ContainsKey(handle))
            {
                DataPackage package = m_dataDictionary[handle];
                package.ContentManager.Unload();
                package.ContentManager.Dispose();
                m_dataDictionary.Remove(handle);
            }
        }


        public void Unload()
        {
            foreach(var element in m_dataDictionary)
            {
                DataPackage package = element.Value;
                package.ContentManager.Unload();
                package.ContentManager.Dispose();
                
            }
            // Clear runs after the loop because removing entries while enumerating the dictionary
            // would throw.
            m_dataDictionary.Clear();
        }


        /// <summary>
        /// Read-only through its properties, though its fields are public and writable.
        /// </summary>
        public struct DataPackage
        {
            public DataPackage(T data, string name, ContentManager cm)
            {
                m_data = data;
                m_name = name;
                m_contentManager = cm;
            }

            public T Data
            {
                get { return m_data; }
            }

            public string Name
            {
                get { return m_name; }
            }

            public ContentManager ContentManager
            {
                get { return m_contentManager; }
            }


            public T m_data;
            public string m_name;
            public ContentManager m_contentManager;
        }
    }
}
