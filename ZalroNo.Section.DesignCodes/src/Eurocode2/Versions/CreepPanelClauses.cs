using System;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Versions
{
    /// <summary>
    /// One edition's creep and shrinkage panel clause references, with its notional-size block
    /// and the figure content the panel holds.
    /// </summary>
    public sealed record CreepPanelClauses
    {
        /// <summary>
        /// Every reference is required, so an object initializer that leaves one unset does not
        /// compile, and no edition gets a default clause text.
        /// </summary>
        public required string CreepBand { get; init; }
        public required string CreepCoefficient { get; init; }
        public required string CreepCoefficientResult { get; init; }
        public required string ShrinkageBand { get; init; }
        public required string ShrinkageStrain { get; init; }
        public required string ShrinkageStrainResult { get; init; }
        public required string EffectiveModulus { get; init; }
        public required string Deflection { get; init; }
        /// <summary>The h<sub>0</sub> / h<sub>n</sub> block.</summary>
        public required NotionalSizeClause NotionalSize { get; init; }
        /// <summary>The figure content.</summary>
        public required CreepPanelFigures BandFigures { get; init; }
    }

    /// <summary>
    /// The creep-and-shrinkage panel's notional size h<sub>0</sub> / h<sub>n</sub> block.  The 2004
    /// and 2023 editions hold different clauses for it: 3.1.4(5> against B.5(3).
    /// </summary>
    public sealed record NotionalSizeClause
    {
        /// <summary>h<sub>0</sub> in 2004, h<sub>n</sub> in 2023.</summary>
        public required string Symbol { get; init; }
        /// <summary>the LaTeX rendering of <see cref="Symbol"/>.</summary>
        public string SymbolLaTeX => new SymbolDef( Symbol, null, true ).ToLaTeX( null );
        /// <summary>the result's citation.</summary>
        public required string Reference { get; init; }
        /// <summary>the cited clause of the drying-perimeter step.</summary>
        public required string DryingPerimeterStepReference { get; init; }
        /// <summary>the notional size, headlined.</summary>
        public required string Result { get; init; }

        /// <summary>3.1.4(5) — notional size, 2004 edition.</summary>
        public static readonly NotionalSizeClause Ec2004 = new()
        {
            Symbol = "h_0",
            Reference = "EC2 §3.1.4(5)",
            DryingPerimeterStepReference = "EC2 3.1.4(5)",
            Result = "Notional size (3.1.4(5))",
        };

        /// <summary>B.5(3) — notional size, 2023 edition.</summary>
        public static readonly NotionalSizeClause Ec2023 = new()
        {
            Symbol = "h_n",
            Reference = "EC2 Annex B.5(3)",
            DryingPerimeterStepReference = "EC2 B.5(3)",
            Result = "Notional size (B.5(3))",
        };
    }

    /// <summary>
    /// The figure content of the creep-and-shrinkage panel — a closed set, so each overlay reads it exhaustively.
    /// </summary>
    public abstract record CreepPanelFigures
    {
        /// <summary>
        /// A private constructor means only the nested records can derive, which keeps the set
        /// closed so that Match covers every variant.
        /// </summary>
        private CreepPanelFigures() { }

        /// <summary>No figure is held for this panel.</summary>
        public sealed record NoFigureHeld : CreepPanelFigures
        {
            /// <summary>
            /// Construction is reachable only through Instance. Having no fields, all values of
            /// this variant compare equal anyway.
            /// </summary>
            private NoFigureHeld() { }

            /// <summary>The shared value every consumer projects over.</summary>
            public static readonly NoFigureHeld Instance = new();

            /// <summary>
            /// Only the noFigureHeld delegate is invoked here. The other delegate is never called,
            /// so it may be a placeholder that would throw.
            /// </summary>
            public override T Match<T>( Func<T> ec2004Fig31Tables32And33, Func<T> noFigureHeld ) => noFigureHeld();
        }

        /// <summary>
        /// EC2 (2004) Fig 3.1 with Tables 3.2 and 3.3.
        /// </summary>
        public sealed record Ec2004Fig31Tables32And33 : CreepPanelFigures
        {
            /// <summary>
            /// As with NoFigureHeld, Instance is the single shared value and carries no data.
            /// </summary>
            private Ec2004Fig31Tables32And33() { }

            /// <summary>The shared value every consumer projects over.</summary>
            public static readonly Ec2004Fig31Tables32And33 Instance = new();

            /// <summary>
            /// Only the 2004 delegate is invoked. Callers must still pass both delegates, because
            /// Match has no default branch.
            /// </summary>
            public override T Match<T>( Func<T> ec2004Fig31Tables32And33, Func<T> noFigureHeld ) => ec2004Fig31Tables32And33();
        }

        /// <summary>Folds exhaustively over every variant.</summary>
        public abstract T Match<T>( Func<T> ec2004Fig31Tables32And33, Func<T> noFigureHeld );
    }
}
