using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;

namespace ProjectB
{
    /// <summary>
    /// Caches content by handle, each item with its own ContentManager so it can be unloaded on its
    /// own; what a Load makes from the content is up to the manager that derives from it.
    /// </summary>
    public class ContentCache<T>
    {
        protected ContentCache(ContentManager contentManager, Func<ContentManager, string, T> create)
        {
            m_contentMaster = contentManager;
            m_create = create;
            m_data = new ContentDictionary<T>();
        }

        public bool IsLoaded(Handle<T> handle)
        {
            return m_data.Contains(handle);
        }

        /// <summary>
        /// The item, or the default item when the handle is not loaded (null when there is none).
        /// </summary>
        public T Get(Handle<T> handle)
        {
            return m_data.Contains(handle) ? m_data.Get(handle) : m_data.Get(m_default);
        }

        public List<Handle<T>> GetList()
        {
            return m_data.GetList();
        }

        public string GetName(Handle<T> handle)
        {
            return m_data.GetName(handle);
        }

        /// <summary>
        /// Loads the named content once; a name already cached only returns its handle.
        /// </summary>
        public Handle<T> Load(string name)
        {
            Handle<T> handle = new Handle<T>(name);
            if (!m_data.Contains(handle))
            {
                ContentManager contentManager = new ContentManager(m_contentMaster.ServiceProvider, m_contentMaster.RootDirectory);
                m_data.Add(handle, name, m_create(contentManager, name), contentManager);
            }
            return handle;
        }

        public Handle<T> Reload(string name)
        {
            Unload(name);
            return Load(name);
        }

        public void Unload(string name)
        {
            m_data.Unload(new Handle<T>(name));
        }

        public void Unload()
        {
            m_data.Unload();
        }

        protected Handle<T> m_default;
        private ContentManager m_contentMaster;
        private Func<ContentManager, string, T> m_create;
        private ContentDictionary<T> m_data;
    }
}
