// Stand-in for the FloodedRenderEngine renderer (not available here): scene deserializer that only registers template names.
using System;
using System.IO;
using System.Xml;

namespace FloodedRenderEngine.Serialization
{
    public static class SceneSerializer
    {
        /// <summary>
        /// Registers a template in the scene for every element with a Name attribute in the file
        /// (path relative to the program folder). A missing file registers nothing: the scene makes
        /// templates on demand.
        /// </summary>
        public static void DeSerializeScene(string xmlPath, FloodedScene scene)
        {
            string path = Path.Combine(AppContext.BaseDirectory, xmlPath);
            if (scene == null || !File.Exists(path))
                return;

            using (XmlReader reader = XmlReader.Create(path))
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        string name = reader.GetAttribute("Name");
                        if (!string.IsNullOrEmpty(name))
                            scene.RegisterTemplate(name);
                    }
                }
            }
        }
    }
}
