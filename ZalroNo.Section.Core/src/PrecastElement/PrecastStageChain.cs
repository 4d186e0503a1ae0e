using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;
using ZalroNo.DesignCodes.Eurocode2.Durability;
using ZalroNo.Section.Member;
using LifeClass = ZalroNo.DesignCodes.Eurocode2.Durability.LifeClass;

namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>
/// What a precast product has at each stage of its life.
/// <para>
/// The six intervals, in order:
/// <list type="number">
///   <item><description><see cref="Transfer"/> — standing on the bearers it is cast on.</description></item>
///   <item><description><see cref="Storage"/> — standing on the storage bearers.</description></item>
///   <item><description><see cref="Transport"/> — optional; when not checked it stands on the storage bearers and takes no time of its own.</description></item>
///   <item><description><see cref="Erection"/> — placing.</description></item>
///   <item><description><see cref="FinalShort"/> — short-term final state.</description></item>
///   <item><description><see cref="FinalLong"/> — long-term final state.</description></item>
/// </list>
/// </para>
/// </summary>
/// <remarks>
/// Stages do not repeat what they inherit: a bearing length that is carried stands on what the
/// stages before it state.
/// </remarks>
public sealed record PrecastStageChain
{
  /// <summary>
  /// Transfer has no start age of its own: StartAge_days takes it from the transfer basis.
  /// </summary>
  public required PrecastTransferStage Transfer { get; init; }

  public required PrecastStageAtAge Storage { get; init; }

  /// <summary>
  /// This is required even when transport is not checked. In that case it holds None.
  /// </summary>
  public required PrecastTransport Transport { get; init; }

  public required PrecastStageAtAge Erection { get; init; }

  public required PrecastStageAtAge FinalShort { get; init; }

  public required PrecastStageAtAge FinalLong { get; init; }

  /// <summary>
  /// Design Working Life, carried across by <see cref="ToChain"/>.
  /// </summary>
  public required LifeClass DesignWorkingLife { get; init; }

  /// <summary>
  /// Carries the stages onto the member's stage chain: per stage, what the beam stands on, the
  /// age it starts at and whether it is held against rotation there; the transfer basis and the
  /// creep's starting point; the design working life; and whether transport is checked, with its
  /// supports and dynamic factor when it is.
  /// </summary>
  public Member.StageChain ToChain()
  {
    // Only a checked transport hands over supports and a dynamic factor. An unchecked one hands
    // over nothing, not even the storage stand it falls back to.
    TransportCheck transportCheck = Transport switch
    {
      PrecastTransport.None => new TransportCheck.NotChecked(),
      PrecastTransport.Checked check => new TransportCheck.Checked(
        StageSupportsAt(Stage.Transport), check.DynamicFactor),
      var none => throw new SwitchExpressionException(none)
    };

    // Each stage goes through StageSupportsAt, so carried lengths reach the member chain as
    // numbers. Transport's start age is not passed on: it has no time of its own. Transfer's age
    // travels inside its basis.
    return new(
      new StageRecord.AtTransfer(Transfer.Basis, StageSupportsAt(Stage.Transfer))
      { CreepCountedFrom = Transfer.CreepCountedFrom },
      new StageRecord.AtAge(Storage.StartAge_days, StageSupportsAt(Stage.Storage))
      { HeldAgainstRotation = Storage.HeldAgainstRotation },
      new StageRecord.AtAge(Erection.StartAge_days, StageSupportsAt(Stage.Erection))
      { HeldAgainstRotation = Erection.HeldAgainstRotation },
      new StageRecord.AtAge(FinalShort.StartAge_days, StageSupportsAt(Stage.FinalShort))
      { HeldAgainstRotation = FinalShort.HeldAgainstRotation },
      new StageRecord.AtAge(FinalLong.StartAge_days, StageSupportsAt(Stage.FinalLong))
      { HeldAgainstRotation = FinalLong.HeldAgainstRotation },
      DesignWorkingLife,
      transportCheck);
  }
  /// <summary>
  /// Whether a stage is checked.
  /// </summary>
  /// <remarks>
  /// Every stage earlier than transport is always checked. Erection and the final stages are
  /// always checked: a structure is always built and always serves. Only transport may be
  /// unchecked.
  /// </remarks>
  public Boolean Checks(Stage stage) => stage switch
  {
    Stage.Transport => Transport is PrecastTransport.Checked,
    Stage.Transfer or Stage.Storage or Stage.Erection or Stage.FinalShort or Stage.FinalLong => true,
    var none => throw new SwitchExpressionException(none)
  };

  /// <summary>
  /// Turns the transport check on or off.
  /// </summary>
  public PrecastStageChain WithTransportChecked(Boolean isChecked) =>
    Transport switch
    {
      // Checking it stands it on the storage bearers, where the beam was in the yard.
      PrecastTransport.None when isChecked => this with { Transport = PrecastTransport.Checked.OnStorageBearers(Storage.Supports) },

      PrecastTransport.Checked when !isChecked => this with { Transport = new PrecastTransport.None() },
      PrecastTransport.None or PrecastTransport.Checked => this,
      var none => throw new SwitchExpressionException(none)
    };

  /// <summary>
  /// Sets the dynamic factor of a checked transport.
  /// </summary>
  public PrecastStageChain WithDynamicFactor(Double factor) =>
    Transport switch
    {
      PrecastTransport.Checked check => this with { Transport = check with { DynamicFactor = factor } },
      PrecastTransport.None => throw new ArgumentException("Transport is not checked, so it has no dynamic factor to set.", nameof(factor)),
      var none => throw new SwitchExpressionException(none)
    };

  /// <summary>
  /// What the beam stands on at the stage, with the length of bearing at each support. Transport
  /// falls back to the storage positions when it is not checked, and a bearing length carried
  /// from an earlier stage arrives as the earlier length.
  /// </summary>
  public StageSupports StageSupportsAt(Stage stage)
  {
    // The positions come from the stage's own supports. The lengths are resolved through
    // inheritance, so neither end is left carried.
    var supports = SupportsAt(stage);
    return new(
      new(supports.Left.X_m, BearingLength_m(stage, BearingEnd.Left)),
      new(supports.Right.X_m, BearingLength_m(stage, BearingEnd.Right)));
  }

  /// <summary>
  /// The length of bearing under an end of the beam at a stage: what the end itself states there,
  /// or the stated length it carries from the stages before it.
  /// </summary>
  public Double BearingLength_m(Stage stage, BearingEnd end) =>
    InheritedFrom(stage)
      .Select(at => EndOf(SupportsAt(at), end).BearingLength)
      .OfType<PrecastBearingLength.Stated>().First().Length_m;

  /// <summary>
  /// Yields the stage itself first, then each stage Stages.Inherits gives, and stops at the first
  /// null.
  /// </summary>
  private static IEnumerable<Stage> InheritedFrom(Stage stage)
  {
    // Nullable, so the walk can end when Stages.Inherits reports no earlier stage.
    Stage? at = stage;
    while (at is not null)
    {
      yield return at.Value;
      at = Stages.Inherits(at.Value);
    }
  }

  /// <summary>
  /// The supports in every stage, in order. Transport's are among them only when it is checked.
  /// </summary>
  public IEnumerable<PrecastSupports> Supports => Transport switch
  {
    PrecastTransport.Checked check =>
    [
      Transfer.Supports,
      Storage.Supports,
      check.Supports,
      Erection.Supports,
      FinalShort.Supports,
      FinalLong.Supports
    ],
    PrecastTransport.None => [Transfer.Supports, Storage.Supports, Erection.Supports, FinalShort.Supports, FinalLong.Supports],
    var none => throw new SwitchExpressionException(none)
  };

  /// <summary>
  /// What the beam stands on during a stage. Transport falls back to the storage positions
  /// when it is not checked.
  /// </summary>
  public PrecastSupports SupportsAt(Stage stage) => stage switch
  {
    Stage.Transfer => Transfer.Supports,
    Stage.Storage => Storage.Supports,
    Stage.Transport => Transport switch
    {
      PrecastTransport.Checked check => check.Supports,
      PrecastTransport.None => Storage.Supports,
      var none => throw new SwitchExpressionException(none)
    },
    Stage.Erection => Erection.Supports,
    Stage.FinalShort => FinalShort.Supports,
    Stage.FinalLong => FinalLong.Supports,
    var none => throw new SwitchExpressionException(none)
  };

  /// <summary>
  /// The age the beam starts a stage at. Transport takes no time of its own and starts when
  /// erection starts.
  /// </summary>
  public Double StartAge_days(Stage stage) => stage switch
  {
    Stage.Transfer => Transfer.Basis.AgeAtTransfer_days,
    Stage.Storage => Storage.StartAge_days,
    Stage.Transport or Stage.Erection => Erection.StartAge_days,
    Stage.FinalShort => FinalShort.StartAge_days,
    Stage.FinalLong => FinalLong.StartAge_days,
    var none => throw new SwitchExpressionException(none)
  };

  /// <summary>
  /// Moves a stage's supports. Transport's can be moved only when it is checked.
  /// </summary>
  public PrecastStageChain WithSupports(Stage stage, PrecastSupports supports) => stage switch
  {
    Stage.Transfer => this with { Transfer = Transfer with { Supports = supports } },
    Stage.Storage => this with { Storage = Storage with { Supports = supports } },
    Stage.Transport => Transport switch
    {
      PrecastTransport.Checked check => this with { Transport = check with { Supports = supports } },
      PrecastTransport.None => throw new ArgumentException("Transport is not checked, so it has no bearers to move.", nameof(stage)),
      var none => throw new SwitchExpressionException(none)
    },
    Stage.Erection => this with { Erection = Erection with { Supports = supports } },
    Stage.FinalShort => this with { FinalShort = FinalShort with { Supports = supports } },
    Stage.FinalLong => this with { FinalLong = FinalLong with { Supports = supports } },
    var none => throw new SwitchExpressionException(none)
  };

  /// <summary>
  /// Whether the beam is held against rotation while it stands at a stage. Transfer never is,
  /// and transport never is either.
  /// </summary>
  public Boolean IsHeldAgainstRotationIn(Stage stage) => stage switch
  {
    Stage.Transfer or Stage.Transport => false,
    Stage.Storage => Storage.HeldAgainstRotation,
    Stage.Erection => Erection.HeldAgainstRotation,
    Stage.FinalShort => FinalShort.HeldAgainstRotation,
    Stage.FinalLong => FinalLong.HeldAgainstRotation,
    var none => throw new SwitchExpressionException(none)
  };

  /// <summary>
  /// Only storage, erection and the two final stages can be set. Transfer and transport refuse,
  /// just as IsHeldAgainstRotationIn always answers false for them.
  /// </summary>
  public PrecastStageChain WithHeldAgainstRotation(Stage stage, Boolean held) => stage switch
  {
    Stage.Transfer => throw new ArgumentException("No slabs are placed at transfer, so the beam is not held against rotation there.", nameof(stage)),
    Stage.Transport => throw new ArgumentException("No slabs are placed on the truck, so the beam is not held against rotation in transport.", nameof(stage)),
    Stage.Storage => this with { Storage = Storage with { HeldAgainstRotation = held } },
    Stage.Erection => this with { Erection = Erection with { HeldAgainstRotation = held } },
    Stage.FinalShort => this with { FinalShort = FinalShort with { HeldAgainstRotation = held } },
    Stage.FinalLong => this with { FinalLong = FinalLong with { HeldAgainstRotation = held } },
    var none => throw new SwitchExpressionException(none)
  };

  /// <summary>
  /// The supports at a stage with one end's bearing length stated there.
  /// </summary>
  /// <param name="length_m">In metres.</param>
  public PrecastStageChain WithBearingLength(Stage stage, BearingEnd end, Double length_m) =>
    WithEnd(stage, end, EndOf(SupportsAt(stage), end) with { BearingLength = new PrecastBearingLength.Stated(length_m) });

  /// <summary>
  /// The supports at a stage with one end's bearing length <em>carried</em>: it stands on what
  /// the stages before it say.
  /// </summary>
  public PrecastStageChain WithBearingLengthCarried(Stage stage, BearingEnd end) =>
    WithEnd(stage, end, EndOf(SupportsAt(stage), end) with { BearingLength = new PrecastBearingLength.Carried() });

  /// <summary>
  /// This returns the length as the stage holds it, stated or carried. BearingLength_m resolves it
  /// to metres.
  /// </summary>
  public PrecastBearingLength BearingLengthAt(Stage stage, BearingEnd end) => EndOf(SupportsAt(stage), end).BearingLength;

  private static PrecastSupport EndOf(PrecastSupports supports, BearingEnd end) => end switch
  {
    BearingEnd.Left => supports.Left,
    BearingEnd.Right => supports.Right,
    var none => throw new SwitchExpressionException(none)
  };

  /// <summary>
  /// This goes through WithSupports, so setting or carrying a bearing length at an unchecked
  /// transport throws ArgumentException.
  /// </summary>
  private PrecastStageChain WithEnd(Stage stage, BearingEnd end, PrecastSupport support)
  {
    var supports = SupportsAt(stage);
    return WithSupports(
      stage,
      end switch
      {
        BearingEnd.Left => supports with { Left = support },
        BearingEnd.Right => supports with { Right = support },
        var none => throw new SwitchExpressionException(none)
      });
  }

  /// <summary>
  /// Moves a stage's start to an age, clamped at its predecessor's start, and takes the stages
  /// after it along by the amount it moved later. Transfer and transport cannot be moved.
  /// </summary>
  public PrecastStageChain MovingStart(Stage stage, Double startAge_days)
  {
    var index = Stages.OnTheChain.IndexOf(stage);
    // Index 0 has no predecessor, so index − 1 below would fall off the front. Rejecting it also
    // keeps transfer's start tied to its basis.
    if (index is 0)
    {
      throw new ArgumentException("Transfer starts at the age the transfer basis states; move it there.", nameof(stage));
    }

    // A negative index means the stage is not on OnTheChain. Transport is the one this message
    // covers.
    if (index < 0)
    {
      throw new ArgumentException("Transport takes no time of its own: it starts when Erection starts; move Erection.", nameof(stage));
    }

    // This clamps the stage at its predecessor's start, so a stage never starts before the one
    // ahead of it. Moving erection to 5 while storage starts at 10 sets erection to 10.
    var start = Math.Max(startAge_days, StartAge_days(Stages.OnTheChain[index - 1]));
    // StartAge_days(stage) here is read on this chain, before WithStartAge runs, so the shift is
    // the new start minus the old one. For example, with storage at 10, erection at 28, short-term
    // final at 30 and long-term final at 60, moving erection to 35 shifts the later stages by 7,
    // to 37 and 67. Moving it to 20 shifts nothing, so the later stages keep their starts.
    return WithStartAge(stage, start).ShiftingLater(stage, start - StartAge_days(stage));
  }

  /// <summary>
  /// Takes the stages after a stage later by the same number of days; nothing moves when the
  /// number is not positive.
  /// </summary>
  public PrecastStageChain ShiftingLater(Stage stage, Double by_days) =>
    by_days <= 0d
      ? this
      : Stages.OnTheChain
        .SkipWhile(earlier => earlier != stage)
        .Skip(1)
        .Aggregate(this, (chain, later) => chain.WithStartAge(later, StartAge_days(later) + by_days));

  /// <summary>
  /// Sets a stage's start to an exact age. Transfer's comes from its basis and transport's from
  /// erection's, so neither can be set here.
  /// </summary>
  public PrecastStageChain WithStartAge(Stage stage, Double startAge_days) => stage switch
  {
    Stage.Transfer => throw new ArgumentException("Transfer starts at the age the transfer basis states; set it there.", nameof(stage)),
    Stage.Storage => this with { Storage = Storage with { StartAge_days = startAge_days } },
    Stage.Transport => throw new ArgumentException("Transport takes no time of its own: it starts when Erection starts; set Erection's start.", nameof(stage)),
    Stage.Erection => this with { Erection = Erection with { StartAge_days = startAge_days } },
    Stage.FinalShort => this with { FinalShort = FinalShort with { StartAge_days = startAge_days } },
    Stage.FinalLong => this with { FinalLong = FinalLong with { StartAge_days = startAge_days } },
    var none => throw new SwitchExpressionException(none)
  };

  /// <summary>
  /// Moves every stage's supports to the right by the same distance.
  /// </summary>
  public PrecastStageChain ShiftingRightSupports(Double by_m) => this with
  {
    Transfer = Transfer with { Supports = Transfer.Supports.ShiftingRight(by_m) },
    Storage = Storage with { Supports = Storage.Supports.ShiftingRight(by_m) },
    Transport = Transport switch
    {
      PrecastTransport.Checked check => check with { Supports = check.Supports.ShiftingRight(by_m) },
      PrecastTransport.None none => none,
      var none => throw new SwitchExpressionException(none)
    },
    Erection = Erection with { Supports = Erection.Supports.ShiftingRight(by_m) },
    FinalShort = FinalShort with { Supports = FinalShort.Supports.ShiftingRight(by_m) },
    FinalLong = FinalLong with { Supports = FinalLong.Supports.ShiftingRight(by_m) }
  };
}

/// <summary>
/// The route between storage and erection: unchecked transport keeps the storage stand,
/// checked transport stands on its own bearers with a dynamic factor.
/// </summary>
[JsonDerivedType(typeof(None), "none")]
[JsonDerivedType(typeof(Checked), "checked")]
public abstract record PrecastTransport
{
  /// <summary>
  /// The private constructor limits the derived types to None and Checked, the two arms every
  /// switch on Transport lists. The fall-through arm is then reached only by null.
  /// </summary>
  private PrecastTransport()
  {
  }

  /// <summary>
  /// Not checked: present on the storage bearers, with no supports or dynamic factor of its own.
  /// </summary>
  public sealed record None : PrecastTransport;

  /// <summary>
  /// Checked: the bearers transport keeps the beam on, and the dynamic factor k_dyn of the route.
  /// </summary>
  public sealed record Checked : PrecastTransport
  {
    /// <summary>
    /// The dynamic factor a newly checked transport starts with.
    /// </summary>
    public const Double DefaultDynamicFactor = 1.3;

    public required PrecastSupports Supports { get; init; }

    public required Double DynamicFactor
    {
      get;
      // This is a field-backed init, so the check runs on construction and on every
      // with-expression that sets the factor.
      init
      {
        // The pattern also rejects NaN, which fails both comparisons. With the default 1.3, 2 −
        // k_dyn is 0.7. Because with-expressions run this init, WithDynamicFactor throws the same
        // ArgumentOutOfRangeException for a factor outside the range.
        if (value is not (>= 1d and < 2d))
        {
          throw new ArgumentOutOfRangeException(nameof(value), value, "Transport's dynamic factor k_dyn lies from 1 up to below 2, so that 2 − k_dyn stays above zero.");
        }

        field = value;
      }
    }

    /// <summary>
    /// Positions are copied from storage, and both ends are set to carried. The lengths therefore
    /// keep following the stages transport inherits from, rather than being frozen at storage's
    /// current values.
    /// </summary>
    public static Checked OnStorageBearers(PrecastSupports storage) =>
      new()
      {
        Supports = new()
        {
          Left = storage.Left with { BearingLength = new PrecastBearingLength.Carried() },
          Right = storage.Right with { BearingLength = new PrecastBearingLength.Carried() }
        },
        DynamicFactor = DefaultDynamicFactor
      };
  }
}
