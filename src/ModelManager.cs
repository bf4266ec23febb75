#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.Threading;
#endregion

namespace ProjectB
{
    /// <summary>
    /// Caches loaded models by handle; each model gets its own ContentManager so it can be unloaded
    /// on its own.
    /// </summary>
    public class ModelManager
    {
        /// <summary>
        /// Constructs a ModelManager instance, singleton design style but is ok.
        /// </summary>
        /// <param name="contentManager">The current content manager that can load objects from the content folder</param>
        public ModelManager(ContentManager contentManager)
        {
            m_contentMaster = contentManager;
            m_data = new ContentDictionary<Model>();
            // The fallback model is loaded first, so Get can return it for any missing handle.
            m_default = Load("mdl_def");
        }

        /// <summary>
        /// Return if a model exists in the manager or not
        /// </summary>
        public bool IsLoaded(Handle<Model> handle)
        {
            return m_data.Contains(handle);
        }

        /// <summary>
        /// Returns the current model associated with the handle, or a default if 
        /// the handle is invalid (models are unloaded)
        /// </summary>
        public Model Get(Handle<Model> handle)
        {
            Model data = null;
            if (m_data.Contains(handle))
            {
                data = m_data.Get(handle);
            }
            else
            {
                // If the default itself failed to load this lookup has nothing to return.
                data = m_data.Get(m_default);
            }
            return data;
        }

        /// <summary>
        /// Load a model from the given name. This function is called by Handle.
        /// </summary>
        /// <param name="name">Name of the model</param>
        public Handle<Model> Load(string name)
        {
            Handle<Model> handle = new Handle<Model>(name);
            // Loading a name that is already cached only returns its handle.
            if (!m_data.Contains(handle))
            {
                // create our own content manager so we can dispose of it later
                ContentManager contentManager = new ContentManager(m_contentMaster.ServiceProvider, m_contentMaster.RootDirectory);

                // retry a number of times if it fails...
                int attempts = 0;
                // Up to 10 attempts with a one-second sleep after each failure, so a missing model
                // blocks for about 10 seconds and then returns a handle with nothing cached.
                while (attempts < MaximumIoAttempts)
                {
                    try
                    {
                        Model data = contentManager.Load<Model>(name);

                        // add to the dictionary
                        m_data.Add(handle, name, data, contentManager);
                        break;
                    }
                    catch
                    {
                        ++attempts;
                        // add a delay - to try and restore the io stream
                        System.Threading.Thread.Sleep(1000);
                        continue;
                    }
                }

                // every attempt failed: nothing holds the content manager
                if (attempts == MaximumIoAttempts)
                {
                    contentManager.Dispose();
                }
            }
            return handle;
        }

        /// <summary>
        /// Reload an model
        /// </summary>
        /// <param name="name">Name of the model to reload</param>
        public Handle<Model> Reload(string name)
        {
            // unload first
            Unload(name);

            // then load
            return Load(name);
        }

        /// <summary>
        /// Unload an model from the cache
        /// </summary>
        /// <param name="name">Name of the model to unload from cache</param>
        public void Unload(string name)
        {
            Handle<Model> handle = new Handle<Model>(name);
            if (m_data.Contains(handle))
            {
                // dont unload the default
                if (!m_default.Equals(handle))
                {
                    m_data.Unload(handle);
                }
            }
        }

        /// <summary>
        /// Just unwind all our content manager references till theres nothing left...
        /// </summary>
        public void Unload()
        {
            // call for all content dictionaries to release their content managers
            m_data.Unload();
        }

        /// <summary>
        /// Number of attempts made to load a model before giving up
        /// </summary>
        private const int MaximumIoAttempts = 10;

        /// <summary>
        /// Data
        /// </summary>
        private ContentManager m_contentMaster;
        private ContentDictionary<Model> m_data;
        private Handle<Model> m_default;
    }
}
