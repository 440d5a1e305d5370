/*
 * Keeps a Color together with a Base64 string made by convert.ToBase64String, so the color can be
 * carried as text in the public binary_string field. Reading the object as a Color decodes
 * binary_string and also stores the result in the private field. A new instance holds white.
 */
using System.Drawing;

namespace bravevex
{
 public class serializable_color
  {
   private Color ARGB_structure;
   public string binary_string;
   public serializable_color()
   {
    ARGB_structure = Color.White;
    binary_string = convert.ToBase64String(ARGB_structure);
   }
   public serializable_color(Color color_new_obj)
   {
    ARGB_structure = color_new_obj;
    binary_string = convert.ToBase64String(ARGB_structure);
   }
   public static implicit operator Color(serializable_color serializable_color_new_obj)
   {
    serializable_color_new_obj.ARGB_structure =
    (Color)convert.FromBase64String(serializable_color_new_obj.binary_string);
    return serializable_color_new_obj.ARGB_structure;
   }
   public static implicit operator serializable_color(Color color_new_obj)
   {
    return new serializable_color(color_new_obj);
   }
  } // serializable_color

} // ns
