using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

namespace AlignmentApp.Core;
public static class EnumExtensions
{
   /// <summary>
   /// Gets the <c>Display(Name="")</c> name specified for a particular enum value. Otherwise returns <c>null</c>.
   /// </summary>
   /// <param name="enumValue">The enum value for which to get the display name.</param>
   /// <returns>The display name specified for the passed enum value, or <c>null</c>.</returns>
   public static string GetDisplayName(this Enum enumValue)
   {
      // First() throws if the value has no named member, such as a combined flags value or an
      // undefined number; a member without the attribute gives null.
      return enumValue.GetType()
               .GetMember(enumValue.ToString())
               .First()
               .GetCustomAttribute<DisplayAttribute>()
               ?.GetName();
   }
}
