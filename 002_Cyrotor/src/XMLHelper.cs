/*
 * Reads and writes lists of any XML-serializable type from files or text assets, always under a
 * root element named Datatable, so a file written by SerializeXML can be read back by
 * DeserializeXML.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Cyrotor;
using UnityEngine;

public static class XMLHelper
{
    public static List<T> DeserializeXML<T>(string path)
    {
        TextReader textStream = File.OpenText(path);
        return ReadTextFromXml<T>(textStream);
    }

    public static List<T> DeserializeXML<T>(TextAsset textAsset)
    {
        // A null asset gives an empty list after an error is logged, not an exception.
        if (textAsset == null)
        {
            Diagnostics.LogError("The argument 'textAsset' must be non null.");
            return new List<T>();
        }

        TextReader textStream = new StringReader(textAsset.text);
        return ReadTextFromXml<T>(textStream);
    }

    public static void SerializeXML<T>(List<T> data, string path)
    {
        // StreamWriter creates the file or overwrites an existing one.
        TextWriter textStream = new StreamWriter(path);
        XmlSerializer XmlSerializer;
        XmlSerializer = new XmlSerializer(typeof(List<T>), new XmlRootAttribute() { ElementName = "Datatable" });
        XmlSerializer.Serialize(textStream, data);
        textStream.Close();
    }

    private static List<T> ReadTextFromXml<T>(TextReader textStream)
    {
        XmlSerializer XmlSerializer;
        XmlSerializer = new XmlSerializer(typeof(List<T>), new XmlRootAttribute() { ElementName = "Datatable" });
        // With XmlResolver set to null, the reader does not fetch external resources such as DTDs
        // or entities.
        XmlReader xmlReader = XmlReader.Create(textStream, new XmlReaderSettings() { XmlResolver = null });
        List<T> result = (List<T>)XmlSerializer.Deserialize(xmlReader);
        // This closes the reader that was passed in, so callers must not reuse it.
        textStream.Close();
        return result;
    }
}
