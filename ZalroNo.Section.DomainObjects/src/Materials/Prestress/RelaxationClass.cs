namespace ZalroNo.Section.DomainObjects.Materials.Prestress
{
    /// <summary>
    /// The relaxation class of a pre-stressing steel (EN 1992-1-1 clause 3.3.2). It selects the relaxation curve used
    /// in the time-dependent losses.
    /// </summary>
    public enum RelaxationClass
    {
        /// <summary>Class 1 – wire or strand, ordinary relaxation.</summary>
        Class1 = 1,

        /// <summary>Class 2 – wire or strand, low relaxation.</summary>
        Class2 = 2,

        /// <summary>Class 3 – hot rolled and processed bars.</summary>
        Class3 = 3,
    }
}
