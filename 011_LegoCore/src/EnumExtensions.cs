/*
 * Reads the Description attribute declared on a TrayTestResults member, and returns an empty
 * string when that member has none.
 */
using System;
using System.ComponentModel;

namespace Lego.Core
{
    public static class EnumExtensions
    {
        public static string GetDescription(this TrayTestResults val)
        {
            var attributes = (DescriptionAttribute[])val.GetType().GetField(val.ToString())
                .GetCustomAttributes(typeof(DescriptionAttribute), false);
            return attributes.Length > 0 ? attributes[0].Description : String.Empty;
        }
    }
}
