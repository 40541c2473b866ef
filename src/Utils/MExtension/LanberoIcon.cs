/*
 * XAML markup extension that turns an icon code into the one-character string for that Unicode
 * code point; GetValue does the same conversion for code. Values outside the valid code-point
 * range make char.ConvertFromUtf32 throw.
 */
using System;
using System.Windows.Markup;

namespace SetupLanbero.Utils.MExtension
{
    [MarkupExtensionReturnType(typeof(string))]
    public class LanberoIcon : MarkupExtension
    {
        public LanberoIconCode Icon { get; set; }

        public static string GetValue(LanberoIconCode icon)
        {
            return char.ConvertFromUtf32((int)icon);
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return char.ConvertFromUtf32((int)this.Icon);
        }
    }
}
