namespace ZalroNo.Section.PrefabCatalog;

/// <summary>
/// The basis on which a catalogue entry's dimensions were established. Closed: the
/// kind of claim a record makes travels with the record as a value, under one exhaustive
/// <c>Match</c>, rather than being a string compared somewhere for equality.
/// </summary>
public abstract record ProfileVerification
{
    /// <summary>
    /// The private constructor lets only the records nested below derive. The seven cases are
    /// therefore the whole set, and every instance reaches exactly one arm of Match.
    /// </summary>
    private ProfileVerification()
    {
    }

    /// <summary>
    /// One delegate per case, in this fixed order, and only the one for the instance's case is
    /// invoked. A new case means a new parameter here, so every caller fails to compile until it
    /// handles it. All parameters share one type, so swapping two arguments still compiles and
    /// silently mislabels both cases.
    /// </summary>
    public abstract TResult Match<TResult>(
        Func<TResult> tracedGeometry,
        Func<TResult> tracedGeometryAndSelfWeight,
        Func<TResult> tracedGeometryAndWeighedSelfWeight,
        Func<TResult> tracedGeometrySelfWeightAndPublishedProperties,
        Func<TResult> tracedGeometryWeighedSelfWeightAndPublishedProperties,
        Func<TResult> tracedGeometryWeighedSelfWeightPublishedPropertiesAndCapacities,
        Func<TResult> tracedGeometryWeighedSelfWeightAndReportedProperties);

    /// <summary>
    /// The traced boundary only, checked against nothing the manufacturer publishes.
    /// </summary>
    public static ProfileVerification TracedGeometry { get; } =
        new TracedBoundaryAlone();

    /// <summary>
    /// The traced boundary checked against the manufacturer's published self-weight.
    /// </summary>
    public static ProfileVerification TracedGeometryAndSelfWeight { get; } =
        new TracedBoundaryAndSelfWeight();

    /// <summary>
    /// The traced boundary, with the manufacturer's factory-weighed self-weight shown
    /// beside ours and not treated as a check.
    /// </summary>
    public static ProfileVerification TracedGeometryAndWeighedSelfWeight { get; } =
        new TracedBoundaryAndWeighedSelfWeight();

    /// <summary>
    /// The traced boundary checked against the manufacturer's published self-weight and
    /// section properties.
    /// </summary>
    public static ProfileVerification TracedGeometrySelfWeightAndPublishedProperties { get; } =
        new TracedBoundarySelfWeightAndProperties();

    /// <summary>
    /// The traced boundary checked against the manufacturer's published section
    /// properties, with the factory-weighed self-weight shown beside ours and not treated
    /// as a check.
    /// </summary>
    public static ProfileVerification TracedGeometryWeighedSelfWeightAndPublishedProperties { get; } =
        new TracedBoundaryWeighedSelfWeightAndProperties();

    /// <summary>
    /// The traced boundary checked against the manufacturer's published section
    /// properties, with the published resistances and the factory-weighed self-weight
    /// shown beside ours, not checked against them.
    /// </summary>
    public static ProfileVerification TracedGeometryWeighedSelfWeightPublishedPropertiesAndCapacities { get; } =
        new TracedBoundaryWeighedSelfWeightPropertiesAndCapacities();

    /// <summary>
    /// The traced boundary with the published section properties and resistances and the
    /// factory-weighed self-weight shown beside ours, none of them checked against.
    /// </summary>
    public static ProfileVerification TracedGeometryWeighedSelfWeightAndReportedProperties { get; } =
        new TracedBoundaryWeighedSelfWeightAndReportedProperties();

    /// <summary>
    /// No case carries data, so equality is by type alone. Two instances of the same case compare
    /// equal and different cases never do, whether or not they come from the shared properties
    /// above.
    /// </summary>
    private sealed record TracedBoundaryAlone : ProfileVerification
    {
        /// <summary>
        /// The other six delegates are ignored, so a null passed for any of them is never touched.
        /// </summary>
        public override TResult Match<TResult>(
            Func<TResult> tracedGeometry,
            Func<TResult> tracedGeometryAndSelfWeight,
            Func<TResult> tracedGeometryAndWeighedSelfWeight,
            Func<TResult> tracedGeometrySelfWeightAndPublishedProperties,
            Func<TResult> tracedGeometryWeighedSelfWeightAndPublishedProperties,
            Func<TResult> tracedGeometryWeighedSelfWeightPublishedPropertiesAndCapacities,
            Func<TResult> tracedGeometryWeighedSelfWeightAndReportedProperties) =>
            tracedGeometry();
    }

    private sealed record TracedBoundaryAndSelfWeight : ProfileVerification
    {
        public override TResult Match<TResult>(
            Func<TResult> tracedGeometry,
            Func<TResult> tracedGeometryAndSelfWeight,
            Func<TResult> tracedGeometryAndWeighedSelfWeight,
            Func<TResult> tracedGeometrySelfWeightAndPublishedProperties,
            Func<TResult> tracedGeometryWeighedSelfWeightAndPublishedProperties,
            Func<TResult> tracedGeometryWeighedSelfWeightPublishedPropertiesAndCapacities,
            Func<TResult> tracedGeometryWeighedSelfWeightAndReportedProperties) =>
            tracedGeometryAndSelfWeight();
    }

    /// <summary>
    /// The weighed self-weight is shown, not checked, unlike the published self-weight of the case
    /// above. Keeping them as separate cases stops the statement from claiming a check.
    /// </summary>
    private sealed record TracedBoundaryAndWeighedSelfWeight : ProfileVerification
    {
        public override TResult Match<TResult>(
            Func<TResult> tracedGeometry,
            Func<TResult> tracedGeometryAndSelfWeight,
            Func<TResult> tracedGeometryAndWeighedSelfWeight,
            Func<TResult> tracedGeometrySelfWeightAndPublishedProperties,
            Func<TResult> tracedGeometryWeighedSelfWeightAndPublishedProperties,
            Func<TResult> tracedGeometryWeighedSelfWeightPublishedPropertiesAndCapacities,
            Func<TResult> tracedGeometryWeighedSelfWeightAndReportedProperties) =>
            tracedGeometryAndWeighedSelfWeight();
    }

    /// <summary>
    /// Both self-weight and section properties are checked here. In the next case the self-weight
    /// is a weighed one and is only shown.
    /// </summary>
    private sealed record TracedBoundarySelfWeightAndProperties : ProfileVerification
    {
        public override TResult Match<TResult>(
            Func<TResult> tracedGeometry,
            Func<TResult> tracedGeometryAndSelfWeight,
            Func<TResult> tracedGeometryAndWeighedSelfWeight,
            Func<TResult> tracedGeometrySelfWeightAndPublishedProperties,
            Func<TResult> tracedGeometryWeighedSelfWeightAndPublishedProperties,
            Func<TResult> tracedGeometryWeighedSelfWeightPublishedPropertiesAndCapacities,
            Func<TResult> tracedGeometryWeighedSelfWeightAndReportedProperties) =>
            tracedGeometrySelfWeightAndPublishedProperties();
    }

    private sealed record TracedBoundaryWeighedSelfWeightAndProperties : ProfileVerification
    {
        public override TResult Match<TResult>(
            Func<TResult> tracedGeometry,
            Func<TResult> tracedGeometryAndSelfWeight,
            Func<TResult> tracedGeometryAndWeighedSelfWeight,
            Func<TResult> tracedGeometrySelfWeightAndPublishedProperties,
            Func<TResult> tracedGeometryWeighedSelfWeightAndPublishedProperties,
            Func<TResult> tracedGeometryWeighedSelfWeightPublishedPropertiesAndCapacities,
            Func<TResult> tracedGeometryWeighedSelfWeightAndReportedProperties) =>
            tracedGeometryWeighedSelfWeightAndPublishedProperties();
    }

    /// <summary>
    /// Differs from the last case only in that the published section properties are a check here.
    /// There they are only shown.
    /// </summary>
    private sealed record TracedBoundaryWeighedSelfWeightPropertiesAndCapacities : ProfileVerification
    {
        public override TResult Match<TResult>(
            Func<TResult> tracedGeometry,
            Func<TResult> tracedGeometryAndSelfWeight,
            Func<TResult> tracedGeometryAndWeighedSelfWeight,
            Func<TResult> tracedGeometrySelfWeightAndPublishedProperties,
            Func<TResult> tracedGeometryWeighedSelfWeightAndPublishedProperties,
            Func<TResult> tracedGeometryWeighedSelfWeightPublishedPropertiesAndCapacities,
            Func<TResult> tracedGeometryWeighedSelfWeightAndReportedProperties) =>
            tracedGeometryWeighedSelfWeightPublishedPropertiesAndCapacities();
    }

    private sealed record TracedBoundaryWeighedSelfWeightAndReportedProperties : ProfileVerification
    {
        public override TResult Match<TResult>(
            Func<TResult> tracedGeometry,
            Func<TResult> tracedGeometryAndSelfWeight,
            Func<TResult> tracedGeometryAndWeighedSelfWeight,
            Func<TResult> tracedGeometrySelfWeightAndPublishedProperties,
            Func<TResult> tracedGeometryWeighedSelfWeightAndPublishedProperties,
            Func<TResult> tracedGeometryWeighedSelfWeightPublishedPropertiesAndCapacities,
            Func<TResult> tracedGeometryWeighedSelfWeightAndReportedProperties) =>
            tracedGeometryWeighedSelfWeightAndReportedProperties();
    }
}
