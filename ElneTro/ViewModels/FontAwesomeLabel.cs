/*
 * A Label whose font family is set to the FontAwesome name by both constructors; a call with no
 * argument picks the parameterless one, and the other also sets Text.
 */
using Xamarin.Forms;

namespace ElneTro.ViewModels
{
    public class FontAwesomeLabel : Label
    {
        public static readonly string FontAwesomeName = "FontAwesome";

        public FontAwesomeLabel()
        {
            FontFamily = FontAwesomeName;
        }

        public FontAwesomeLabel(string fontAwesomeLabel = null)
        {
            FontFamily = FontAwesomeName;
            Text = fontAwesomeLabel;
        }
    }
}
