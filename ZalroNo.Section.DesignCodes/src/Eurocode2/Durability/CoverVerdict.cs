using System;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Durability
{
    /// <summary>
    /// The three states a cover verdict can be in. A check that was not run is kept
    /// apart from one that came out short.
    /// </summary>
    public abstract record CoverVerdict
    {
        /// <summary>
        /// Only the nested cases can derive from CoverVerdict. From gives only Adequate or
        /// Inadequate, so NotVerified must be chosen explicitly. Match takes notVerified last, not
        /// in the order the cases are declared.
        /// </summary>
        private CoverVerdict() { }

        /// <summary>Cover is adequate.</summary>
        public sealed record Adequate : CoverVerdict { public static readonly Adequate Instance = new(); };

        /// <summary>A cover check could not be run.</summary>
        public sealed record NotVerified : CoverVerdict { public static readonly NotVerified Instance = new(); };

        /// <summary>Cover is inadequate.</summary>
        public sealed record Inadequate : CoverVerdict { public static readonly Inadequate Instance = new(); };

        /// <summary>Turns the result of a check into a verdict.</summary>
        public static CoverVerdict From(bool isAdequate) => isAdequate ? Adequate.Instance : Inadequate.Instance;

        /// <summary>Calls the function that belongs to the current case; the others are not run.</summary>
        public T Match<T>(Func<T> adequate, Func<T> inadequate, Func<T> notVerified) => this switch
        {
            Adequate    => adequate(),
            Inadequate  => inadequate(),
            NotVerified => notVerified(),
            _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(this),
        };
    }
}
