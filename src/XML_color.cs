/*
 * Turns a Color into one colon-separated string and back, so a color can be stored as a single
 * text field. Named colors keep only their name, and all others keep their four ARGB bytes. The
 * implicit operators let Color and XML_color be assigned to each other.
 */
using System;
using System.Drawing;

namespace bravevex
{
 public struct XML_color
  {
   public enum ColorFormat
   {
    NamedColor, ARGBColor
   }

   public string values;
   public XML_color(Color color_new_obj)
   {
     if (color_new_obj.IsNamedColor)
     {
      values = string.Format("{0}:{1}", ColorFormat.NamedColor, color_new_obj.Name);
      return;
     }
     // Example: Color.FromArgb(128, 255, 0, 0) is not a named color, so it becomes
     // "ARGBColor:128:255:0:0".
     values = string.Format("{0}:{1}:{2}:{3}:{4}", ColorFormat.ARGBColor,
                                       color_new_obj.A, color_new_obj.R, color_new_obj.G, color_new_obj.B);
}

public static implicit operator Color(XML_color XML_color_new_obj)
  {
   var colorString = XML_color_new_obj.values;
   var tokens = colorString.Split(':');
   // Case is ignored when the format name is read.
   var format = (ColorFormat)Enum.Parse(typeof(ColorFormat),tokens[0],true);
   switch(format)
     {
      case ColorFormat.NamedColor:
	      { 
	         return Color.FromName(tokens[1]);
	      } 
      case ColorFormat.ARGBColor:
          {        
	       var a = byte.Parse(tokens[1]);
             var r = byte.Parse(tokens[2]);
             var g = byte.Parse(tokens[3]);
             var b = byte.Parse(tokens[4]);
	       return Color.FromArgb(a,r,g,b);
	      }
	 // Reached only by a numeric first token that matches neither format, because Enum.Parse also
	 // accepts numbers.
	 default:
	  {
	   return Color.Empty;
	  }
	} // switch (format)
   }

  public static implicit operator XML_color(Color color_new_obj)
  {
    return new XML_color(color_new_obj);
  }
  }
} // ns
