/*
 * Keeps a Font's family name, size, style and unit as plain fields, and converts implicitly in
 * both directions, so a Font can be stored and later rebuilt from those four values.
 */
using System.Drawing;

namespace bravevex
{
 public struct XML_font
  {
   public string FontFamily;
   public GraphicsUnit GraphicsUnit;
   public float Size; 
   public FontStyle Style;
  public XML_font(Font f)
   {
    FontFamily= f.FontFamily.Name;
    GraphicsUnit= f.Unit;
    Size = f.Size;
    Style = f.Style;
   } // XML_font

 public static implicit operator Font(XML_font XML_font_new_obj)
  {
    return new Font(XML_font_new_obj.FontFamily,XML_font_new_obj.Size,
                    XML_font_new_obj.Style,XML_font_new_obj.GraphicsUnit);
  }

  public static implicit operator XML_font(Font font_new_obj)
  {
    return new XML_font(font_new_obj);
  }
  } // XML_font
} // ns;
