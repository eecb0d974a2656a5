// Plain stand-in for a Product Link radio's own web page on the local network (a device: not rebuilt), which
// RemoteTroubleshoot opens at http://<device address>/LocalTroubleshoot/php/?connectionId=local.
using System.Net;

namespace StandIn
{
    public partial class StandInServer
    {
        void MapProductLink()
        {
            Map("GET", "/LocalTroubleshoot/php/", LocalTroubleshoot);
        }

        void LocalTroubleshoot(Call call)
        {
            call.Text("<html><body><h1>Product Link PL542: Local Troubleshoot</h1><p>Connection: "
                + WebUtility.HtmlEncode(call.Query["connectionId"] ?? "none") + "</p></body></html>", "text/html; charset=utf-8");
        }
    }
}
