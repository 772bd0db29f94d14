namespace CaldeNex.Model
{
   /// <summary>
   /// Numbered from 0: English 0, French 1, Italian 2; the default value is English.
   /// </summary>
   public enum Language
   {
      English = 0,
      French,
      Italian,
   }
} // namespace CaldeNex.Model
