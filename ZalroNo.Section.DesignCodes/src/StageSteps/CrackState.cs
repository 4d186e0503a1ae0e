using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.StageSteps
{
    /// <summary>
    /// A stage's crack status: a closed set with one case per status, either
    /// <see cref="Uncracked"/> or <see cref="Cracked"/>.
    /// </summary>
    public abstract record CrackState
    {
        /// <summary>
        /// The private constructor lets only the nested records derive, so Uncracked and Cracked
        /// are the only cases a switch on CrackState has to handle.
        /// </summary>
        private CrackState()
        {
        }

        /// <summary>Not cracked.</summary>
        public sealed record Uncracked : CrackState;

        /// <summary>Cracked: <paramref name="SetInStage"/> (the stage in which the section
        /// cracked), the <paramref name="Face"/> that was crossed, the carried
        /// <paramref name="CarriedRatio"/> (<b>k</b>), and <paramref name="Chain"/>, the
        /// stage's chain with its cracked concretes marked.</summary>
        public sealed record Cracked(
            int SetInStage, CrackedFace Face, CalcExpr CarriedRatio,
            ChainState Chain) : CrackState;
    }
}
