/*
 * Returns an enum value's Description attribute text, found by reflecting on the member named by
 * ToString. It falls back to ToString itself when no such member or attribute exists, e.g. for
 * combined flag values that name no single member.
 */
using System;
using System.ComponentModel;

namespace BeamEC2.Utilities.Extensions
{
    public static class EnumMixins
    {
        public static string GetDescriptionAttribute(this Enum @this)
        {
            var type = @this.GetType();
            var info = type.GetMember(@this.ToString());
            
            if (info.Length > 0)
            {
                var attr = info[0].GetCustomAttributes(typeof(DescriptionAttribute), false);

                if (attr.Length > 0)
                    return ((DescriptionAttribute) attr[0]).Description;
            }

            return @this.ToString();
        }
    }
}
