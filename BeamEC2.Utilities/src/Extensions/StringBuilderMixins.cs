/*
 * Adds conditional appends to StringBuilder that return the same builder, so calls can be chained.
 */
using System;
using System.Text;

namespace BeamEC2.Utilities.Extensions;
public static class StringBuilderMixins {
    /// <summary>
    /// The condition sees the builder's current state, e.g. append a separator only when Length
    /// &gt; 0.
    /// </summary>
    public static StringBuilder AppendIf(this StringBuilder @this, Func<StringBuilder, bool> condition, string text) => condition(@this) ? @this.Append(text) : @this;

    public static StringBuilder AppendIf(this StringBuilder @this, bool condition, string text) => condition ? @this.Append(text) : @this;

    public static StringBuilder AppendLineIf(this StringBuilder @this, bool condition, string text) => condition ? @this.AppendLine(text) : @this;
}
