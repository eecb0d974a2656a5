// Stand-in for the I2 Localization plug-in (namespace I2.Loc): the project has no terms source, so
// GetTermTranslation gives back the term itself.
namespace I2.Loc
{
    public static class LocalizationManager
    {
        public static string GetTermTranslation(string Term)
        {
            return Term;
        }
    }
}
