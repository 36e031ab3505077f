/*
 * Saves an object as XML using its runtime type and reads it back as a given type. Reading turns a
 * missing or unparsable file into null instead of an exception.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace jp.torlatix.ex
{
    /// <summary>
    /// オブジェクトをXMLファイルに保存し、読み込みます。
    /// </summary>
    public static class EXMLSerializer
    {
        public static void saveXML(FileInfo file, object target)
        {
            // Creates the parent folder and any missing ancestors, so saving to a new path does
            // not fail.
            file.Directory.Create();
            // FileInfo.Create truncates an existing file, so old contents are replaced, not
            // appended to.
            using (FileStream stream = file.Create())
            {
                new XmlSerializer(target.GetType()).Serialize(stream, target);
            }
        }

        /// <summary>
        /// ファイルがないか、その型として読めないときは null を返します。
        /// </summary>
        public static object loadXML(FileInfo file, Type type)
        {
            if (File.Exists(file.FullName) == false)
                return null;
            try
            {
                using (FileStream stream = file.OpenRead())
                {
                    return new XmlSerializer(type).Deserialize(stream);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
