using System.Collections.Generic;

namespace Autodesk.Revit.Addin.ExportViewSelector
{
  // Contains several utility methods for EVS add-in.
   internal sealed class DialogUtility
   {
      /// <summary>
      /// Check whether the given string is duplicated in a string list.
      /// </summary>
      /// <param name="str">The given string to be checked.</param>
      /// <param name="existingStrings">The string list.</param>
      /// <returns>True if the string is duplicated in the list. False if
      /// the string is unique in the list.</returns>
      public static bool IsStringDuplicated(string str, List<string> existingStrings)
      {
         // A null or empty name, or a missing list, counts as duplicated, so callers reject it
         // rather than accept it.
         if (string.IsNullOrEmpty(str) || existingStrings == null)
         {
            return true;
         }

         // Names are compared case-insensitively and without leading or trailing whitespace, so "
         // Sheets " matches "sheets".
         string tempStr = TrimAndLowerString(str);
         foreach (string listStr in existingStrings)
         {
            if (TrimAndLowerString(listStr) == tempStr)
            {
               return true;
            }
         }
         return false;
      }

      /// <summary>
      /// Trim the white spaces of a given string and convert it to lower case
      /// string, which will provide the standard to compare two strings.
      /// </summary>
      /// <param name="str">The given string to be transformed.</param>
      /// <returns>The transformed string when str is not null or empty. 
      /// Otherwise, return string.Empty.</returns>
      public static string TrimAndLowerString(string str)
      {
         if (string.IsNullOrEmpty(str))
         {
            return string.Empty;
         }
         // ToLower() follows the current culture's casing rules.
         return str.Trim().ToLower();
      }
   }
}
