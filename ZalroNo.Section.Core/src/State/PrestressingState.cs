using System;
using System.Text.Json.Serialization;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.DomainObjects.Materials.Prestress;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// The user's prestressing input: where the tendons are, what they are made of and
/// what they are stressed to.
/// </summary>
public sealed record PrestressingState
{
    /// <summary>
    /// The strand grade a new state starts with.
    /// </summary>
    public const string DefaultStrandGrade = "Y1860S";

    /// <summary>
    /// The per-strand initial stress a new state starts with: 1395 MPa, 75% of the
    /// 1860 MPa grade ultimate.
    /// </summary>
    public const double DefaultStrandInitialStress_MPa = 1395;

    private readonly PrestressLayout _layout = new DiscreteStrands();

    /// <summary>
    /// Where the tendons are. Replacing a stated pattern's layout with a different
    /// arrangement resets <see cref="ProducersOwn"/> to not stated.
    /// </summary>
    public PrestressLayout Layout
    {
        get => _layout;
        // In an object initializer or with-expression, init accessors run in written order.
        // Setting ProducersOwn before Layout lets a changed arrangement reset it, while setting it
        // after Layout keeps the given value.
        init
        {
            // This compares against the layout held before this assignment. In a with-expression,
            // that is the copied layout, so an equivalent arrangement keeps a stated pattern.
            if (_producersOwn is ProducersOwnPattern.Stated && !_layout.IsTheSameArrangementAs(value))
            {
                _producersOwn = new ProducersOwnPattern.NotStated();
            }
            // This assignment must follow the comparison, which reads the previous layout.
            _layout = value;
        }
    }

    /// <summary>Pre-tensioned or post-tensioned.</summary>
    public TendonSystem System { get; init; } = new TendonSystem.PreTensioned();

    public string StrandGrade { get; init; } = DefaultStrandGrade;

    /// <summary>
    /// The per-strand initial stress a freshly added row adopts.
    /// </summary>
    public double DefaultInitialStress_MPa { get; init; } = DefaultStrandInitialStress_MPa;

    public TransferBasis TransferBasis { get; init; } = ZalroNo.Section.DomainObjects.Materials.Prestress.TransferBasis.Default;

    public RelaxationClass RelaxationClass { get; init; } = RelaxationClass.Class2;

    public LossDetermination Losses { get; init; } = new LossDetermination.Computed();

    public TransferLoading TransferLoading { get; init; } = new TransferLoading.None();

    public StrandPatternOrigin StrandPattern { get; init; }

    public InitialStressOrigin InitialStressOrigin { get; init; }

    public StrengthAtTransferOrigin StrengthAtTransferOrigin { get; init; }

    public AppDefaultStrandGrade AppDefaultStrandGrade { get; init; }

    /// <summary>
    /// Distance from the member end, in millimetres. <c>null</c> when unknown; it
    /// cannot be negative.
    /// </summary>
    public double? DistanceFromMemberEnd_mm
    {
        get;
        // Zero is accepted. NaN fails the pattern, so it throws too.
        init => field = value is >= 0 or null ? value
            : throw new ArgumentOutOfRangeException(nameof(value), value, "The distance from the member end cannot be negative.");
    }

    /// <summary>
    /// The tensile strength at release, in MPa. <c>null</c> means unknown; when set it
    /// must be positive.
    /// </summary>
    public double? ReleaseTensileStrength_MPa
    {
        get;
        // Zero and NaN both throw.
        init => field = value is > 0 or null ? value
            : throw new ArgumentOutOfRangeException(nameof(value), value, "The tensile strength at release must be positive.");
    }

    /// <summary>
    /// How strand is released into the member.
    /// </summary>
    public StrandRelease StrandRelease { get; init; }

    /// <summary>
    /// Field initializers run before any init accessor, so the Layout check on a new state always
    /// sees NotStated.
    /// </summary>
    private readonly ProducersOwnPattern _producersOwn = new ProducersOwnPattern.NotStated();

    /// <summary>
    /// Who assembled the prestress input; not stated on a new state.
    /// </summary>
    public ProducersOwnPattern ProducersOwn
    {
        get => _producersOwn;
        init => _producersOwn = value;
    }

    /// <summary>A new state with the default settings.</summary>
    public static PrestressingState Empty => new();

    /// <summary>Whether the layout holds any tendons.</summary>
    [JsonIgnore]
    public bool IsPrestressed => !Layout.IsEmpty;

    /// <summary>
    /// The prestress state's computed hash, independent of runtime identity.
    /// </summary>
    public int ComputeHash()
    {
        var hash = new HashCode();
        hash.Add(Layout.ComputeHash());
        hash.Add(this.System);
        hash.Add(StrandGrade);
        hash.Add(DefaultInitialStress_MPa);
        hash.Add(TransferBasis);
        hash.Add(RelaxationClass);
        hash.Add(Losses);
        hash.Add(this.TransferLoading);
        hash.Add(StrandPattern);
        // A distance of 0 is allowed, and a null nullable and 0.0 both hash as 0. Adding HasValue
        // keeps an unknown distance apart from one at the member end.
        hash.Add(DistanceFromMemberEnd_mm.HasValue);
        hash.Add(DistanceFromMemberEnd_mm);
        hash.Add(ReleaseTensileStrength_MPa);
        hash.Add(StrandRelease);
        hash.Add(ProducersOwn);
        return hash.ToHashCode();
    }

    /// <summary>Number of tendons.</summary>
    [JsonIgnore]
    public int StrandCount => Layout.StrandCount;

    /// <summary>Σ A_p over the layout.</summary>
    [JsonIgnore]
    public double TotalStrandArea => Layout.TotalStrandArea_mm2;

    /// <summary>Initial prestress force in kN.</summary>
    [JsonIgnore]
    public double PrestressForce_kN => Layout.InitialPrestressForce_N / 1000.0;
}
