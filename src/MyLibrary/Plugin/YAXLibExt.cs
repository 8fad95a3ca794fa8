using System.IO;
using System.Xml.Serialization;

namespace MyLibrary.Plugin
{
    /// <summary>
    /// XML 序列化擴充
    /// </summary>
    public static class YAXLibExt
    {
        /// <summary>
        /// 將 XML 字串反序列化成物件
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="pXml">XML 字串</param>
        /// <returns></returns>
        public static T GetDeserializeData<T>(string pXml)
        {
            using (var jReader = new StringReader(pXml))
            {
                // The root element must match T, for example ArrayOfTaskModel for List<TaskModel>.
                return (T)new XmlSerializer(typeof(T)).Deserialize(jReader);
            }
        }
    }
}
