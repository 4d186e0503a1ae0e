/*
 * Models the hollow-core face kinds as a closed set of four singleton cases. Each case is a
 * private nested record that overrides Match to call only its own callback, so callers branch by
 * passing one function per face. FaceClearances carries clearance values with the nearest face.
 */
namespace ZalroNo.Section.Core.Validation;

public abstract record HollowCoreFace
{
    /// <summary>
    /// Callers reach faces only through these four instances, because every case type is private.
    /// </summary>
    public static HollowCoreFace Exposed { get; } = new ExposedFace();
    public static HollowCoreFace Joint   { get; } = new JointFace();
    public static HollowCoreFace Core    { get; } = new CoreFace();
    public static HollowCoreFace Sawn    { get; } = new SawnFace();

    /// Folds the four faces into one value; naming all four obliges every caller that discriminates.
    public abstract TResult Match<TResult>(
        Func<TResult> exposed,
        Func<TResult> joint,
        Func<TResult> core,
        Func<TResult> sawn);

    /// <summary>
    /// Only the matching callback runs, so the other three branches' work is never done.
    /// </summary>
    private sealed record ExposedFace : HollowCoreFace
    {
        public override TResult Match<TResult>(Func<TResult> exposed, Func<TResult> joint, Func<TResult> core, Func<TResult> sawn)
            => exposed();
    }

    private sealed record JointFace : HollowCoreFace
    {
        public override TResult Match<TResult>(Func<TResult> exposed, Func<TResult> joint, Func<TResult> core, Func<TResult> sawn)
            => joint();
    }

    private sealed record CoreFace : HollowCoreFace
    {
        public override TResult Match<TResult>(Func<TResult> exposed, Func<TResult> joint, Func<TResult> core, Func<TResult> sawn)
            => core();
    }

    private sealed record SawnFace : HollowCoreFace
    {
        public override TResult Match<TResult>(Func<TResult> exposed, Func<TResult> joint, Func<TResult> core, Func<TResult> sawn)
            => sawn();
    }

    /// <summary>
    /// A private constructor keeps derivation to the nested cases, so Match always covers every
    /// face.
    /// </summary>
    private HollowCoreFace() { }
}

/// The clearances of a hollow-core section per face kind, with the nearest face and its distance.
public readonly record struct FaceClearances(
    double Exposed_mm,
    double Nearest_mm,
    HollowCoreFace NearestFace,
    double Sawn_mm);
