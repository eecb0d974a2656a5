using System.Collections.Generic;
using System.Xml;

// Reads the parts XML that the parts search receives into records: [0] holds one record per <part> element, in
// document order, from each child element's name to its inner text.
public class XmlParser
{
    public List<List<Dictionary<string, string>>> GetLevel(string xml)
    {
        XmlDocument doc = new XmlDocument();
        // LoadXml throws XmlException on malformed input. Nothing here catches it.
        doc.LoadXml(xml);
        List<Dictionary<string, string>> parts = new List<Dictionary<string, string>>();
        foreach (XmlNode part in doc.GetElementsByTagName("part"))
        {
            Dictionary<string, string> record = new Dictionary<string, string>();
            // Only element children count. A repeated child name keeps its last value.
            foreach (XmlNode child in part.ChildNodes)
                if (child.NodeType == XmlNodeType.Element)
                    record[child.Name] = child.InnerText;
            parts.Add(record);
        }
        return new List<List<Dictionary<string, string>>> { parts };
    }
}
