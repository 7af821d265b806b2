using System.IO;
using System.Xml.Serialization;

namespace BrariTro.Util
{
    /// <summary>
    /// Deep copies of the level configs.
    /// </summary>
    public static class ObjectCopier
    {
        /// <summary>
        /// Copies an object by writing it to XML and reading it back.
        /// </summary>
        public static T Clone<T>(T source)
        {
            XmlSerializer xs = new XmlSerializer(typeof(T));
            using (MemoryStream stream = new MemoryStream())
            {
                xs.Serialize(stream, source);
                stream.Position = 0;
                return (T)xs.Deserialize(stream);
            }
        }
    }
}
