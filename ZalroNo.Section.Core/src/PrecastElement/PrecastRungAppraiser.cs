using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using ZalroNo.Section.Core.SectionPicker;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.ViewModels.PrecastElement;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DomainObjects.Materials.Prestress;
using ZalroNo.Section.Member;
using ZalroNo.Section.PrefabCatalog;

namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>
/// Reads an offered rung as a PrecastMember reduced to one shelf shape: topping
/// off, slab count out, strand position, fill, strength, pre-stress 1/2, stress 1/2, deflection.
///
/// On "at most two at a time": RunAsync FIRST takes a slot, after which it frees it.
/// FromAsync sees the subscription at once, calls Task.Run, and the pool is asked - while every
/// free thread is already holding a task waiting for a slot, and a task waiting for a slot holds
/// no thread, so the pool reads demand that is not there and adds more. They all clear in the
/// quarter of a second it takes to add one.
/// </summary>
public sealed class PrecastRungAppraiser : IStrandRungAppraiser
{
    /// <summary>
    /// How many reads run at once, pinned rather than left to the machine's core count - the run pool
    /// sizes its own slots from this.
    /// </summary>
    public const int RunsAtATime = 2;

    private readonly IPrecastMemberRunner _runner;
    private readonly PrecastMember _member;
    private readonly PrecastBasis _basis;
    private readonly StrandDetailing _strandDetailing;
    private readonly IScheduler _landing;
    /// <summary>
    /// Capped at RunsAtATime, so a Release with no matching wait throws rather than widening the
    /// pool.
    /// </summary>
    private readonly SemaphoreSlim _slots = new(RunsAtATime, RunsAtATime);

    public int ConcurrentRuns => RunsAtATime;

    public PrecastRungAppraiser(
        IPrecastMemberRunner runner,
        PrecastMember member,
        PrecastBasis basis,
        StrandDetailing strandDetailing,
        IScheduler landing)
    {
        _runner = runner ?? throw new ArgumentNullException(nameof(runner));
        _member = member ?? throw new ArgumentNullException(nameof(member));
        _basis = basis ?? throw new ArgumentNullException(nameof(basis));
        _strandDetailing = strandDetailing ?? throw new ArgumentNullException(nameof(strandDetailing));
        _landing = landing ?? throw new ArgumentNullException(nameof(landing));
    }

    public IObservable<RungStanding> Appraise(OfferedRung rung)
    {
        ArgumentNullException.ThrowIfNull(rung);

        // Each subscription starts its own run. Running is emitted at once on subscribe, the
        // answer arrives on the landing scheduler, and unsubscribing cancels the token passed to
        // RunAsync.
        return Observable
            .FromAsync(ct => Task.Run(() => RunAsync(rung, ct), ct))
            .ObserveOn(_landing)
            .StartWith(new RungStanding.Running());
    }

    /// <summary>What the bed deducts for this strand pattern.</summary>
    public AwaitedPremises Awaited(HollowCoreProfile profile, StrandPatternRef pattern) =>
        _member.PreviewProfile(profile, pattern, _basis).Member.Awaited();

    /// <summary>
    /// The pin the member carries for the fields optimisation leaves open - pre-stress 1/2 and stress 1/2 - when one
    /// is quoted at the stage level: the lines typed on the Pre-stress page, the Transfer basis a design-value pin.
    ///
    /// Stress 1/2 reads only a layout with one number for every slot, and only while the member does not await it,
    /// or - for a layout with no slots yet - `DefaultInitialStress_MPa` once a stress has been typed.
    /// </summary>
    public RungPremises Own
    {
        get
        {
            var prestressing = _member.Section.Prestressing;
            // Example: slots typed 1100 and 1100 give 1100; 1100 and 1200 give null, as does any
            // layout the member awaits a stress for.
            var initialStress = prestressing.Layout.IsEmpty
                ? !PrestressPremises.InitialStressIsTyped(prestressing) ? null : (double?)prestressing.DefaultInitialStress_MPa
                : !_member.Awaited().InitialStress
                    ? prestressing.Layout.InitialStresses_MPa.Distinct().ToList() is [var stress] ? stress : null
                    : null;

            return new RungPremises(
                initialStress,
                _member.Stages.Transfer.Basis is TransferBasis.ByStrength { CharacteristicStrength_MPa: var strength }
                    ? strength
                    : null);
        }
    }

    private async Task<RungStanding> RunAsync(OfferedRung rung, CancellationToken ct)
    {
        // The wait sits outside the try, so a wait cancelled before a slot is taken never reaches
        // the Release below.
        await _slots.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            var member = _member.PreviewProfile(rung.Profile, rung.Pattern, _basis).Member.TakingPremises(rung.Typed);
            // Ignored: section progress from an appraisal is not reported anywhere.
            var state = MemberRunState.Of(_runner.Run(member, _basis, _strandDetailing, SectionsSolved.Ignored, ct));
            return MemberVerdictSurface.Of(MemberStanding.Of(member, _basis, state)).Rung;
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            return new RungStanding.NotMeasured();
        }
        finally
        {
            _slots.Release();
        }
    }
}
