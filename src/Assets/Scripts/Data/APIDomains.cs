// Base URLs of the web services for the environment in use (no trailing slash: callers append paths that start
// with "/"). Login.Start sets them for Production or QA; a host that runs neither sets them itself.
public static class APIDomains
{
	public static string BackEndDomain;
	public static string CDSDomain;
	public static string SISFilesDomain;
	public static string SISAPIsDomain;
	public static string DevcatcomDomain;
}
