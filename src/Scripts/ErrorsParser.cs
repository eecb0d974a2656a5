/*
 * Flattens the child elements of every Data element in an XML string into rows of Col1..ColN text
 * entries, and starts a new row after indexMax values.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml;

public class ErrorsParser : MonoBehaviour
{
    Dictionary<string, string> obj;

    private bool HasErrored { get; set; }


    /// <summary>
    /// levels and index live on the component, so a later call appends to the same list and
    /// continues numbering where the last call stopped.
    /// </summary>
    List<Dictionary<string, string>> levels = new List<Dictionary<string, string>>();

    int index = 1;

    public List<Dictionary<string, string>> GetLevel(string data, int indexMax)
    {
        XmlDocument doc = new XmlDocument();
        // LoadXml throws on malformed XML before any row is built.
        doc.LoadXml(data);
        XmlNodeList nodes = doc.GetElementsByTagName("Data");
        obj = new Dictionary<string, string>();

        foreach (var node in nodes)
        {
            foreach (XmlNode level in ((XmlNode)node).ChildNodes)
            {
                // With indexMax 3 and children a, b, c, d, Col1 to Col3 take a, b and c. At d the
                // index is 4, so that row is stored and d becomes Col1 of a new row. The Add after
                // the loops then stores that row.
                if (index > indexMax)
                {
                    levels.Add(obj);
                    obj = new Dictionary<string, string>();
                    index = 1;
                }

                string column = "Col" + index.ToString();
                obj.Add(column, level.InnerText);
                ++index;
            }
        }

        levels.Add(obj);

        return levels;
    }
}
