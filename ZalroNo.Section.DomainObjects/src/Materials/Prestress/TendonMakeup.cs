namespace ZalroNo.Section.DomainObjects.Materials.Prestress;

/// <summary>What one tendon of a schedule is made of - sum closed: <see cref="Single"/> (one strand/wire/bar) and <see cref="Bundle"/> (a multi-strand bundle).</summary>
public abstract record TendonMakeup
{
    /// <summary>
    /// Private, so Single and Bundle are the only cases.
    /// </summary>
    private TendonMakeup() { }

    /// <summary>
    /// BundledWhen returns this same Single for counts of 1 or less. Above that, the product is not
    /// carried into the Bundle.
    /// </summary>
    public sealed record Single(PrestressingSteelProduct Product) : TendonMakeup;

    /// <summary>A multi-strand bundle (derived via <see cref="TendonMakeup.BundledWhen"/>).</summary>
    public sealed record Bundle : TendonMakeup;

    /// <summary><see cref="Bundle"/> when the tendon holds more than one strand, else this member itself.</summary>
    public TendonMakeup BundledWhen(int strandCount) =>
        strandCount > 1 ? new Bundle() : this;
}
