namespace ZalroNo.Section.Core.Services.Design;

/// <summary>One run of main bars in a section, described in millimetres from the profile's left
/// and bottom faces. Three cases share one record so callers can treat every run the same way: a
/// row along the bottom or top of the bounding box (<see cref="Row"/>), a run between two given
/// ordinates (<see cref="Faces"/>), and a run along a circle (<see cref="Ring"/>).</summary>
public abstract record BarRun
{
    /// <summary>
    /// The constructor is private protected, so only types in this assembly can derive from BarRun.
    /// That keeps the cases fixed at Row, Faces and Ring, which is what lets Match promise a
    /// handler for every case.
    /// </summary>
    private protected BarRun()
    {
    }

    /// <summary>Projects the active case to a single result: the caller supplies one handler per
    /// case and receives the result of the one that fits, so no ladder of <c>is</c> checks and no
    /// casts. A new case adds a handler and forces every call site to supply it.</summary>
    /// <typeparam name="TResult">The projected result type, inferred from the handlers.</typeparam>
    /// <param name="row">Invoked for <see cref="Row"/>.</param>
    /// <param name="faces">Invoked for <see cref="Faces"/>.</param>
    /// <param name="ring">Invoked for <see cref="Ring"/>.</param>
    public abstract TResult Match<TResult>(
        Func<Row, TResult> row,
        Func<Faces, TResult> faces,
        Func<Ring, TResult> ring);
    /// <summary>A row along the bottom or top of the bounding box, with covers measured off the
    /// bounding box faces.</summary>
    public sealed record Row : BarRun
    {
        /// <summary>The run's left end abscissa, in millimetres from the profile's left
        /// face.</summary>
        public required double LeftFaceX_mm { get; init; }

        /// <summary>The run's right end abscissa, in millimetres from the profile's left
        /// face.</summary>
        public required double RightFaceX_mm { get; init; }

        /// <summary>The line's ordinate measured from the profile's bottom face: the cover for the
        /// bottom row, the bounding box height less the cover for the top row.</summary>
        public required double FaceY_mm { get; init; }

        /// <summary><c>+1</c> for the bottom row, <c>−1</c> for the top row.</summary>
        public required int InwardSign { get; init; }

        /// <summary>The distance between the bottom and top rows, <c>height − 2 × cover</c>.</summary>
        public required double Depth_mm { get; init; }

        /// <summary>Invokes <c>row</c> with this case and returns its result.</summary>
        public override TResult Match<TResult>(
            Func<Row, TResult> row,
            Func<Faces, TResult> faces,
            Func<Ring, TResult> ring) => row(this);
    }
    /// <summary>A run between two given ordinates, such as a side run between two bar-centre
    /// lines.</summary>
    public sealed record Faces : BarRun
    {
        /// <summary>The left side abscissa, in millimetres from the profile's left face.</summary>
        public required double LeftFaceX_mm { get; init; }

        /// <summary>The right side abscissa, in millimetres from the profile's left face.</summary>
        public required double RightFaceX_mm { get; init; }

        /// <summary>Ordinate of the run's start, in millimetres from the profile's bottom face: the
        /// lower bar's centre.</summary>
        public required double LowerBarCentreY_mm { get; init; }

        /// <summary>Ordinate of the run's end on the same axis: the upper bar's centre.</summary>
        public required double UpperBarCentreY_mm { get; init; }

        /// <summary>Invokes <c>faces</c> with this case and returns its result.</summary>
        public override TResult Match<TResult>(
            Func<Row, TResult> row,
            Func<Faces, TResult> faces,
            Func<Ring, TResult> ring) => faces(this);
    }
    /// <summary>A run of bars laid along a circle rather than along a face.</summary>
    public sealed record Ring : BarRun
    {
        /// <summary>The circle's centre abscissa in the profile's <c>(X, Y)</c> frame.</summary>
        public required double CentreX_mm { get; init; }

        /// <summary>The circle's centre ordinate, in millimetres from the profile's bottom face.</summary>
        public required double CentreY_mm { get; init; }

        /// <summary>The circle's radius, in millimetres.</summary>
        public required double CoverRadius_mm { get; init; }
        /// <summary>Invokes <c>ring</c> with this case and returns its result.</summary>
        public override TResult Match<TResult>(
            Func<Row, TResult> row,
            Func<Faces, TResult> faces,
            Func<Ring, TResult> ring) => ring(this);
    };
    /// <summary>
    /// Builds the bottom row, inset by the cover on the left, right and bottom faces. For example,
    /// width 300, height 500 and cover 40 give ends at 40 and 260, FaceY 40 and Depth 420. Nothing
    /// here checks the inputs, so a cover over half the height yields a negative depth.
    /// </summary>
    public static Row BottomOfBoundingBox(double width_mm, double height_mm, double cover_mm) =>
        new() {
            LeftFaceX_mm = cover_mm,
            RightFaceX_mm = width_mm - cover_mm,
            FaceY_mm = cover_mm,
            InwardSign = 1,
            Depth_mm = height_mm - 2d * cover_mm,
        };

    /// <summary>
    /// Mirrors BottomOfBoundingBox and gives the same Depth, so the two rows pair up. With height
    /// 500 and cover 40, FaceY is 460, and stepping Depth 420 against InwardSign −1 lands on the
    /// bottom row's 40.
    /// </summary>
    public static Row TopOfBoundingBox(double width_mm, double height_mm, double cover_mm) =>
        new() {
            LeftFaceX_mm = cover_mm,
            RightFaceX_mm = width_mm - cover_mm,
            FaceY_mm = height_mm - cover_mm,
            InwardSign = -1,
            Depth_mm = height_mm - 2d * cover_mm,
        };

    /// <summary>
    /// The abscissas match those of the rows, so the side runs line up with the rows' end bars. The
    /// two ordinates are stored as given and are not derived from the cover or from each other.
    /// </summary>
    public static Faces SidesOfBoundingBox(
        double width_mm,
        double cover_mm,
        double lowerBarCentreY_mm,
        double upperBarCentreY_mm) =>
        new() {
            LeftFaceX_mm = cover_mm,
            RightFaceX_mm = width_mm - cover_mm,
            LowerBarCentreY_mm = lowerBarCentreY_mm,
            UpperBarCentreY_mm = upperBarCentreY_mm,
        };
}
