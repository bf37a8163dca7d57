using System.IO;
using System.Xml.Serialization;

namespace BelsaTra.Utils
{
    public static class XmlSerializerHelper
    {
        /// <summary>
        /// Reads an object of type T from the XML file. When the file is missing or unreadable,
        /// returns default(T) if returnDefaultOnError is set and throws otherwise.
        /// </summary>
        public static T Deserialize<T>(string path, bool returnDefaultOnError)
        {
            try
            {
                using (var stream = File.OpenRead(path))
                {
                    return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
                }
            }
            catch (System.Exception ex) when (returnDefaultOnError && (ex is IOException || ex is System.InvalidOperationException || ex is System.UnauthorizedAccessException))
            {
                Logger.Instance().WriteLog(LogLevels.Warning, "XmlSerializerHelper: cannot read " + path + ": " + ex.Message);
                return default(T);
            }
        }
    }
}
