// Replacement of the app's SIS files service (APIDomains.SISFilesDomain): /sisfiles/... paths.
// The app sends "Cookie: SSOCookie=<Token.cookies>", but no server ever gives it a cookie (Token.cookies stays ""),
// so the cookie is not checked: the app's CheckCookies only asks whether the warning gif loads.
namespace StandIn
{
    public partial class StandInServer
    {
        void MapSisFiles()
        {
            Map("GET", "/sisfiles/sisweb/images/warn.gif", call => call.Bytes(BlankGif, "image/gif"));
        }

        /// <summary>A 1x1 transparent GIF: a blank placeholder.</summary>
        static readonly byte[] BlankGif =
        {
            0x47, 0x49, 0x46, 0x38, 0x39, 0x61, 0x01, 0x00, 0x01, 0x00, 0x80, 0x00, 0x00, 0x00, 0x00, 0x00,
            0xFF, 0xFF, 0xFF, 0x21, 0xF9, 0x04, 0x01, 0x00, 0x00, 0x00, 0x00, 0x2C, 0x00, 0x00, 0x00, 0x00,
            0x01, 0x00, 0x01, 0x00, 0x00, 0x02, 0x02, 0x44, 0x01, 0x00, 0x3B,
        };
    }
}
