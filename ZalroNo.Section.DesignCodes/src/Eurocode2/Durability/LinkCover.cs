using System;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Durability
{
    /// <summary>
    /// How the cover to the links is given. Each case carries only the data it needs.
    /// </summary>
    public abstract record LinkCover
    {
        /// <summary>
        /// Only the three nested cases can derive from LinkCover. In UnderTheBars, Cover is worked
        /// out each time it is read and is never stored. For example, 35 mm bar cover with a 10 mm
        /// link gives 25 mm. Nothing stops the result being zero or negative.
        /// </summary>
        private LinkCover() { }

        /// <summary>The cover to the links.</summary>
        public abstract Length Cover { get; }

        /// <summary>Links lying under the bars: the cover is the bar cover less the link diameter.</summary>
        public sealed record UnderTheBars(Length BarCover, Length LinkDiameter) : LinkCover { public override Length Cover => BarCover - LinkDiameter; }

        /// <summary>Link cover taken at its required value.</summary>
        public sealed record AtItsRequirement(Length RequiredCover) : LinkCover { public override Length Cover => RequiredCover; }

        /// <summary>Link cover as entered.</summary>
        public sealed record Entered(Length EnteredCover) : LinkCover { public override Length Cover => EnteredCover; }

        /// <summary>Calls the function that belongs to the current case and passes that case to it.</summary>
        public T Match<T>(Func<LinkCover.UnderTheBars, T> underTheBars, Func<LinkCover.AtItsRequirement, T> atItsRequirement, Func<LinkCover.Entered, T> entered) => this switch
        {
            UnderTheBars ax    => underTheBars(ax),
            AtItsRequirement ax => atItsRequirement(ax),
            Entered ax         => entered(ax),
            _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(this),
        };
    }
}
