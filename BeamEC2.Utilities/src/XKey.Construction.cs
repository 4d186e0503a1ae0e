using System;
using System.Globalization;
using UnitsNet;

namespace BeamEC2.Utilities
{
    public readonly partial struct XKey
    {
        /// <summary>
        /// Positions are rounded to 0.01 mm; a key without a side is a middle key; the key string and the hash rest on the rounded
        /// position and the side.
        /// </summary>
        public XKey(Length x, SectionSide sectionSide = SectionSide.Middle)
        {
            X = x;
            SectionSide = sectionSide;
            X_Rounded = Length.FromMillimeters(Math.Round(x.Millimeters, 2));
            KeyString = string.Create(CultureInfo.InvariantCulture, $"{X_Rounded.Millimeters:0.00} mm {sectionSide}");
            _hashCode = KeyString.GetHashCode();
        }
    }
}
