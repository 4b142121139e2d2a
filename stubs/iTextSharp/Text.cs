// Stand-in for iTextSharp 5's iTextSharp.text types that the parts call; each hands on to iTextSharp.LGPLv2.Core.
extern alias lgpl;
using System.Reflection;
using L = lgpl::iTextSharp.text;

namespace iTextSharp.text
{
    public class Rectangle
    {
        internal readonly L.Rectangle Inner;

        internal Rectangle(L.Rectangle inner) { Inner = inner; }

        public Rectangle(float llx, float lly, float urx, float ury) : this(new L.Rectangle(llx, lly, urx, ury)) { }

        public float Width { get { return Inner.Width; } }

        public float Height { get { return Inner.Height; } }
    }

    public class PageSize
    {
        public static readonly Rectangle A4 = new Rectangle(L.PageSize.A4);

        /// <summary>
        /// A named size in any case, or "width height". LGPLv2.Core's own lookup upper-cases the name
        /// and so misses its mixed-case fields such as Letter; those are read here.
        /// </summary>
        public static Rectangle GetRectangle(string name)
        {
            var field = typeof(L.PageSize).GetField(name.Trim(), BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            return new Rectangle(field != null ? (L.Rectangle)field.GetValue(null) : L.PageSize.GetRectangle(name));
        }
    }

    public class Document
    {
        internal readonly L.Document Inner;

        public Document(Rectangle pageSize) { Inner = new L.Document(pageSize.Inner); }

        public Rectangle PageSize { get { return new Rectangle(Inner.PageSize); } }

        public bool SetMargins(float left, float right, float top, float bottom) { return Inner.SetMargins(left, right, top, bottom); }

        public void Open() { Inner.Open(); }

        public void Close() { Inner.Close(); }
    }

    public class BaseColor
    {
        internal readonly L.BaseColor Inner;

        public BaseColor(int red, int green, int blue) { Inner = new L.BaseColor(red, green, blue); }
    }

    public class Font
    {
        internal readonly L.Font Inner;

        internal Font(L.Font inner) { Inner = inner; }

        public Font(pdf.BaseFont bf, float size, int style, BaseColor color) : this(new L.Font(bf.Inner, size, style, color == null ? null : color.Inner)) { }

        public pdf.BaseFont BaseFont { get { return Inner.BaseFont == null ? null : new pdf.BaseFont(Inner.BaseFont); } }
    }

    /// <summary>
    /// Not sealed, so a caller can override GetFont; the base form asks LGPLv2.Core's font factory.
    /// </summary>
    public class FontFactoryImp
    {
        public virtual Font GetFont(string fontname, string encoding, bool embedded, float size, int style, BaseColor color, bool cached)
        {
            return new Font(L.FontFactoryImp.GetFont(fontname, encoding, embedded, size, style, color == null ? null : color.Inner, cached));
        }
    }
}
