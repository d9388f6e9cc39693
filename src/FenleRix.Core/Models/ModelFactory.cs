using System.IO;
using System.Xml.Serialization;

namespace FenleRix.Models
{
    public static class ModelFactory<T> where T : class
    {
        /// <summary>
        /// Reads &lt;folder&gt;/&lt;name&gt;.xml from the first folder that has it; null when none has it.
        /// </summary>
        public static T CreateModel(string name, string[] folders)
        {
            foreach (string folder in folders)
            {
                string file = Path.Combine(folder, name + ".xml");
                if (File.Exists(file))
                {
                    // Delete is shared, so that a save may put a new file in place while this one is read.
                    using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete))
                    {
                        return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
                    }
                }
            }
            return null;
        }
    }
}
