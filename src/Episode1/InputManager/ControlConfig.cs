/*
 * Stores one player's key bindings as a list of seven keys in fixed slots, in DefaultKeySet order:
 * up, left, down, right, attack, defence, reset. Named properties map to those slots. Setting a
 * key through a property moves it out of any slot that already held it. Custom XML reading and
 * writing keep the player name as an attribute beside the keys. Save and Load keep one file per
 * user name in isolated storage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Input;
using System.IO.IsolatedStorage;
using System.Xml.Serialization;
using System.IO;
using System.Xml;
using System.Xml.Schema;

namespace BrariTro.Episode1.Controller
{
    /// <summary>
    /// Name of the root element when a ControlConfig is serialized on its own.
    /// </summary>
    [XmlRoot("ArrayOfKeys")]
    public class ControlConfig : List<Keys>, IXmlSerializable
    {
        /// <summary>
        /// gets or sets the key set for up, left, down, right, attack, defence, reset
        /// </summary>
        public static Keys[] DefaultKeySet = { Keys.Up, Keys.Left, Keys.Down, Keys.Right, Keys.RightControl, Keys.RightShift,
                                                 Keys.Back };
        /// <summary>
        /// Not part of the list; WriteXml and ReadXml carry it as an attribute, and it is left out
        /// when null.
        /// </summary>
        public string PlayerName { get; set; }

        
        /// <summary>
        /// up key
        /// </summary>
        [XmlIgnore]
        public Keys Up
        {
            get
            {
                // Every property indexes a fixed slot, so on a list shorter than seven (e.g. one
                // from the parameterless constructor) both get and set throw
                // ArgumentOutOfRangeException.
                return this[0];
            }
            set
            {
                InsertKey(0, value);
            }
        }
        /// <summary>
        /// down key
        /// </summary>
        [XmlIgnore]
        public Keys Down
        {
            get
            {
                // Down is slot 2 and Left slot 1, following DefaultKeySet order, not the order of
                // the properties here.
                return this[2];
            }
            set
            {
                InsertKey(2, value);
            }
        }
        /// <summary>
        /// left key
        /// </summary>
        [XmlIgnore]
        public Keys Left
        {
            get
            {
                return this[1];
            }
            set
            {
                InsertKey(1, value);
            }
        }
        /// <summary>
        /// right key
        /// </summary>
        [XmlIgnore]
        public Keys Right
        {
            get
            {
                return this[3];
            }
            set
            {
                InsertKey(3, value);
            }
        }

        [XmlIgnore]
        public Keys Attack
        {
            get
            {
                return this[4];
            }
            set
            {
                InsertKey(4, value);
            }
        }

        [XmlIgnore]
        public Keys Defence
        {
            get
            {
                return this[5];
            }
            set
            {
                InsertKey(5, value);
            }
        }

        [XmlIgnore]
        public Keys Reset
        {
            get
            {
                return this[6];
            }
            set
            {
                InsertKey(6, value);
            }
        }

        /// <summary>
        /// IndexOf finds only the first slot holding the key. Example: slots start Up, Left, ...;
        /// setting slot 0 to Left finds it at 1, and since slot 0 holds Up, slot 1 gets Up and slot
        /// 0 gets Left, so the two swap. If Left were already in both slots 0 and 1, slot 1 would
        /// become None instead.
        /// </summary>
        private void InsertKey(int pos, Keys keys)
        {
            int dupIndex = IndexOf(keys);
            if (dupIndex >= 0 && pos != dupIndex)
            {
                //one holds this key already so we must swap the keys
                if (keys == this[pos])
                {
                    //a duplicate in it self so remove key
                    this[dupIndex] = Keys.None;
                    //just set it to none
                }
                else
                {
                    //swap the keys
                    this[dupIndex] = this[pos];
                }

            }
            //insert changes
            this[pos] = keys;
        }

        public ControlConfig() { }

        public ControlConfig(Keys[] keys)
            : base(keys)
        {
        }

        /// <summary>
        /// True when any key here is also bound in config; Keys.None in both lists counts as an
        /// overlap.
        /// </summary>
        public bool Intersects(ControlConfig config)
        {
            foreach (Keys item in this)
            {
                if (config.Contains(item))
                    return true;
            }
            return false;
        }

        private static string Filename(string username)
        {
            // E.g. "player1" gives "player1.controls".
            return string.Format("{0}.controls", username);
        }

        /// <summary>
        /// Saves this control configuration to a file
        /// </summary>
        /// <param name="username">the username of the control configuration</param>
        public void Save(string username)
        {
            // FileMode.Create replaces an earlier save for the same user name.
            XmlSerializer sr = new XmlSerializer(this.GetType());
            using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForDomain())
            {
                using (IsolatedStorageFileStream stream = file.OpenFile(Filename(username), FileMode.Create,
                FileAccess.Write))
                {
                    sr.Serialize(stream, this);
                }
            }

        }

        public static ControlConfig Load(string username)
        {
            XmlSerializer sr = new XmlSerializer(typeof(ControlConfig));
            using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForDomain())
            {
                using (IsolatedStorageFileStream stream = file.OpenFile(Filename(username), FileMode.Open,
                FileAccess.Read))
                {
                    return sr.Deserialize(stream) as ControlConfig;
                }
            }
        }

        XmlSchema IXmlSerializable.GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads the keys and the player name (a list alone would keep only its keys)
        /// </summary>
        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            // The attribute is read before moving into the element; an absent attribute yields
            // null, matching WriteXml, which omits it when null.
            PlayerName = reader.GetAttribute("PlayerName");
            // An empty element holds no keys; Read steps past it, because ReadEndElement would
            // fail after ReadStartElement on an empty element.
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }
            reader.ReadStartElement();
            while (reader.IsStartElement("Keys"))
            {
                // Each element holds an enum name; Enum.Parse throws on an unknown name. Keys are
                // appended after any already in the list.
                Add((Keys)Enum.Parse(typeof(Keys), reader.ReadElementContentAsString()));
            }
            reader.ReadEndElement();
        }

        /// <summary>
        /// Writes inside the element the serializer has already opened; the element name "Keys"
        /// must match what ReadXml looks for.
        /// </summary>
        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            if (PlayerName != null)
            {
                writer.WriteAttributeString("PlayerName", PlayerName);
            }
            foreach (Keys key in this)
            {
                writer.WriteElementString("Keys", key.ToString());
            }
        }
    }
}
