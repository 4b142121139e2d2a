/*
 * Font factory for iTextSharp that returns SimSun for every request; the font name, encoding,
 * embedding and caching arguments are ignored, and only size, style and color are kept.
 */
using System;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace Fly.PDF.BLL
{
   public class UnicodeFontFactory : iTextSharp.text.FontFactoryImp
    {
        /// <summary>
        /// Points at simsun.ttc in the Windows fonts folder, and the ",1" suffix picks the font at
        /// index 1 inside that collection.
        /// </summary>
        private static readonly string simsunFontPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Fonts) + "\\simsun.ttc" + ",1";
        public override Font GetFont(string fontname, string encoding, bool embedded, float size, int style, BaseColor color, bool cached)
        {
            // Identity-H encoding lets any Unicode character be mapped, and false means the font
            // is not embedded.
            BaseFont bf = BaseFont.CreateFont(simsunFontPath, BaseFont.IDENTITY_H, false);
            return new Font(bf, size, style, color);
        }
    }
}
