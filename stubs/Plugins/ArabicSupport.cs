// Stand-in for the ArabicSupport plug-in (ArabicFixer), which reshapes Arabic text for a renderer without Arabic
// shaping. There is no glyph renderer here to prepare text for, so Fix gives back the text unchanged.
namespace ArabicSupport
{
    public static class ArabicFixer
    {
        public static string Fix(string str, bool showTashkeel, bool useHinduNumbers)
        {
            return str;
        }
    }
}
