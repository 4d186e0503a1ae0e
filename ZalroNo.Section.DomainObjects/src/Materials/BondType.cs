namespace ZalroNo.Section.DomainObjects.Materials
{
    /// <summary>
    /// The surface type of a reinforcement bar, which governs its bond to the surrounding concrete.
    /// </summary>
    public enum BondType
    {
        /// <summary>Ribbed surface (high bond).</summary>
        HighBond = 0,

        /// <summary>Plain (smooth) surface.</summary>
        Plain = 1,

        /// <summary>Indented or profiled surface.</summary>
        Profiled = 2,
    }
}
