using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace ProjectB
{
    /// <summary>
    /// Keeps a database of strings (text and data).
    /// </summary>
    public class StringManager
    {
        /// <summary>
        /// Intializes a new manager.
        /// </summary>
        public StringManager()
        {
            m_data = new Dictionary<Handle<string>, string>(Handle<string>.Comparer);
            m_text = new Dictionary<Handle<string>, string>(Handle<string>.Comparer);

            //setup default data
            this.Add("IT'S MAGIC IN HERE");

            //setup default text
            this.AddText("txt_def", "This is default text");
        }

        /// <summary>
        /// Gets the data.
        /// </summary>
        public string Get(Handle<string> handle)
        {
            // Returns null when the handle is absent, instead of throwing.
            string s = null;
            if (m_data.ContainsKey(handle))
                s = m_data[handle];
            return s;
        }

        /// <summary>
        /// Gets the text.
        /// </summary>
        public string GetText(Handle<string> handle)
        {
            string s = null;
            if (m_text.ContainsKey(handle))
                s = m_text[handle];
            return s;
        }

        /// <summary>
        /// Inserts the data.
        /// </summary>
        public Handle<string> Add(string name)
        {
            var handle = new Handle<string>(name);

            //throws exception if not set to the same thing
            if (m_data.ContainsKey(handle))
            {
                if (!object.Equals(m_data[handle], name))
                    throw new Exception();
            }
            else
            {
                m_data.Add(handle, name);
            }
            
            //return it
            return handle;
        }

        /// <summary>
        /// Adds the text.
        /// </summary>
        public Handle<string> AddText(string name, string text)
        {
            var handle = new Handle<string>(name);
            // Unlike Add, an existing text entry is overwritten without any error.
            if(m_text.ContainsKey(handle))
            {
                m_text[handle] = text;
            }
            else
            {
                m_text.Add(handle, text);
            }            

            return handle;
        }

        private Dictionary<Handle<string>, string> m_data;
        private Dictionary<Handle<string>, string> m_text;
    }
}
