using System;

namespace ZalroNo.Section.Core.Models.Design
{
    public abstract record DesignRunStanding
    {
        /// <summary>
        /// Private, so only the nested records can derive from it; the three cases below are the
        /// whole set a switch must cover.
        /// </summary>
        private DesignRunStanding()
        {
        }

        /// <summary>
        /// This editor's run is standing at the design the searcher arrived at.
        /// </summary>
        public sealed record AtTheSearchedDesign : DesignRunStanding
        {
            /// <summary>
            /// Has no members, so any two instances compare equal; this shared one spares
            /// allocations.
            /// </summary>
            public static readonly AtTheSearchedDesign Instance = new AtTheSearchedDesign();
        }

        /// <summary>
        /// The searcher returned this proposal and the editor holds it.
        /// </summary>
        public sealed record Applied(
            DesignProposal Proposal,
            Guid Id) : DesignRunStanding;

        /// <summary>
        /// The editor's run no longer stands at the design the searcher arrived at.
        /// </summary>
        public sealed record DesignMoved : DesignRunStanding
        {
            public static readonly DesignMoved Instance = new DesignMoved();
        }
    }
}
