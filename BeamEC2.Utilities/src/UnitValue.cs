using System;
using System.Text;
using BeamEC2.Utilities.Extensions;

namespace BeamEC2.Utilities
{
    /// <summary>
    ///     Represents a quantity with a numeric value and a unit.
    /// </summary>
    public record struct UnitValue
    {
        /// <summary>
        /// Positional parameters are capitalized to match the properties. FormatString is a .NET
        /// numeric format and is always applied with DoubleMixins.NumberFormat, not the current
        /// culture.
        /// </summary>
        public UnitValue(double Value, string Unit, string FormatString, string Comment = "")
        {
            this.Value = Value;
            this.Unit = Unit;
            this.FormatString = FormatString;
            this.Comment = Comment;
        }

        /// <summary>
        ///     The numeric value of the UnitValue.
        /// </summary>
        public double Value { get; set; }

        /// <summary>
        ///     The string representation of the unit of the UnitValue.
        /// </summary>
        public string Unit { get; set; }

        /// <summary>
        ///     The formatting string used for converting the UnitValue to string.
        /// </summary>
        public string FormatString { get; set; }
        
        /// <summary>
        ///     An optional comment appended to the string representations.
        /// </summary>
        public string Comment { get; set; }

        /// <summary>
        ///     Returns a string for the current instance containing the numeric value and the unit, in LaTeX language.
        /// </summary>
        /// <returns>A string representation of the current instance.</returns>
        public string ToLaTeX(bool includeUnit = true)
        {
            // A null Unit gives an empty string rather than a number without a unit.
            if (Unit == null)
                return "";
            
            if (double.IsNaN(Value))
                return "NaN";
            if (double.IsPositiveInfinity(Value))
                return @"\infty";
            if (double.IsNegativeInfinity(Value))
                return @"-\infty";
            
            // The dot-free unit is written back into Unit, so this call changes the instance as
            // well as the output. For example, "kN·m²" becomes "kNm²".
            Unit = Unit.Replace("·", "");
            
            // Only a trailing ², ³ or ⁴ becomes a LaTeX exponent, so "kNm²" gives "kNm^2". A
            // superscript elsewhere in the unit is left as it is.
            var unitString = Unit.EndsWith("²") ? Unit.Remove(Unit.Length-1) + "^2"
                
                : Unit.EndsWith("³") ? Unit.Remove(Unit.Length-1) + "^3"
                
                : Unit.EndsWith("⁴") ? Unit.Remove(Unit.Length-1) + "^4"
                
                : Unit;
                

            // Values below 100 000 in magnitude use FormatString. From 100 000 on, three
            // significant digits are shown, e.g. 123456 gives "1.23 \cdot 10^{ 5 }".
            var valueString = Math.Abs(Value) < 100_000
                ? Value.ToString(FormatString, DoubleMixins.NumberFormat)
                : Value.ToLatexEngineeringNotation();
            
            // NumberFormat groups thousands with a space, and that space becomes a LaTeX thin
            // space: "12 345.6" becomes "12\,345.6".
            return new StringBuilder()
                        .Append(valueString.Replace(" ", @"\,"))
                        .AppendIf(includeUnit, $@" \, \mathrm{{{unitString}}}")
                        .AppendIf(includeUnit, $@" \, \text{{{Comment}}}").ToString();
        }
        
        public string ToMathJax(bool includeUnit = true)
        {
            if (double.IsNaN(Value))
                return "NaN";
            if (double.IsPositiveInfinity(Value))
                return @"\infty";
            if (double.IsNegativeInfinity(Value))
                return @"-\infty";
            
            
            var valueString = Math.Abs(Value) < 100_000
                ? Value.ToString(FormatString, DoubleMixins.NumberFormat)
                : Value.ToLatexEngineeringNotation();

            // Same layout as ToLaTeX, but the group space becomes " \ " and the unit is used
            // unconverted. The comment is only added when it is not blank.
            return new StringBuilder()
                .Append(valueString.Replace(" ", @" \ "))
                .AppendIf(includeUnit ,$@"\,\mathrm{{{Unit}}}")
                .AppendIf(!string.IsNullOrWhiteSpace(Comment) ,$@"\,\text{{{Comment}}}").ToString();
        }

        /// <summary>
        ///     Returns a string for the current instance containing the numeric value and the unit.
        /// </summary>
        /// <returns>A string representation of the current instance.</returns>
        public string ToText(bool includeUnit = true)
        {
            if (double.IsNaN(Value))
                return "NaN";
            if (double.IsPositiveInfinity(Value))
                return Value.ToString();
            if (double.IsNegativeInfinity(Value))
                return Value.ToString();
            
            var valueString = Math.Abs(Value) < 100_000
                ? Value.ToString(FormatString, DoubleMixins.NumberFormat)
                : Value.ToLatexEngineeringNotation();
            
            // Plain text keeps the group space, and unit and comment are separated by single
            // spaces.
            return new StringBuilder()
                        .Append(valueString)
                        .AppendIf(includeUnit, $" {Unit}")
                        .AppendIf(!string.IsNullOrWhiteSpace(Comment), $" {Comment}").ToString();
        }

        /// <summary>
        /// Lets callers write var (value, unit, format, comment) = unitValue. It is readonly, so it
        /// can be called on readonly instances without changing them.
        /// </summary>
        public readonly void Deconstruct(out double Value, out string Unit, out string FormatString, out string Comment)
        {
            Value = this.Value;
            Unit = this.Unit;
            FormatString = this.FormatString;
            Comment = this.Comment;
        }
    }
}
