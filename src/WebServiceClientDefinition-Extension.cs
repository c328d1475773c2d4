/*
 * Builds a WebServiceClientDefinition from an XML file or reader: the path overload opens the file
 * and passes a reader over it to the reader overload, which deserializes the document and runs
 * Init on the result before returning it.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace WebServiceClientGenerator
{
    // Root element.
	public partial class WebServiceClientDefinition
	{
        public static WebServiceClientDefinition Load(string xmlFilePath)
        {
            using (FileStream fs = File.OpenRead(xmlFilePath))
            {
                // The reader wraps the open stream, so the stream has to stay open until
                // deserialization finishes.
                WebServiceClientDefinition wsDef = Load(XmlReader.Create(fs));
                fs.Close();
                return wsDef;
            }
        }

        public static WebServiceClientDefinition Load(XmlReader reader)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(WebServiceClientDefinition));
            // Deserialize expects the web-service root element in the namespace declared on the
            // class; other input makes it throw InvalidOperationException.
            WebServiceClientDefinition wsDef = (WebServiceClientDefinition)serializer.Deserialize(reader);
            //调用Init完成对父元素的赋值
            wsDef.Init();
            return wsDef;
        }
	}
}
