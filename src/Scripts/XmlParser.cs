using System.Collections.Generic;

// Reads the parts XML that the parts search receives into records. Written from its caller; its behaviour comes with
// the parts search job.
public class XmlParser
{
    public List<List<Dictionary<string, string>>> GetLevel(string xml)
    {
        return new List<List<Dictionary<string, string>>>();
    }
}
