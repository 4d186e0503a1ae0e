using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.Core.State;
using static ZalroNo.Section.DesignCodes.Checks.StrandDetailing;

namespace ZalroNo.Section.Core.Services.Design;


#region DesignVerificationMemory
/// <summary>
///   One verification per distinct layout of the section, shared by every caller.
///
///   A verdict is recalled only while the check inputs hash is unchanged, so a
///   recalled verdict equals the one a fresh calculation would return as long as
///   that hash tracks every check input.
///
///   Boundedness: opening a run with a changed inputs hash clears everything; a
///   miss beyond capacity evicts the oldest arrivals first.
/// </summary>
public sealed class DesignVerificationMemory
{
  public const int DefaultCapacity = 1024;

  private readonly int _capacity;
  private readonly System.Threading.Lock _gate = new();
  private readonly Dictionary<string, Entry> _entries = new(StringComparer.Ordinal);
  /// <summary>
  /// Each key is queued once, on first arrival, and replacing an entry does not queue it again.
  /// Eviction therefore follows first arrival, and the queue and dictionary keys always match one
  /// to one.
  /// </summary>
  private readonly Queue<string> _arrivals = new();
  /// <summary>
  /// Null until the first OpenRun, so that first call always clears.
  /// </summary>
  private int? _inputsHash;
  private int _fresh;
  private int _recalled;

  public DesignVerificationMemory() : this(DefaultCapacity) { }
  public DesignVerificationMemory(int capacity)
  {
    // With a capacity below one, the entry just added would be evicted at once.
    System.ArgumentOutOfRangeException.ThrowIfLessThan(capacity, 1);
    _capacity = capacity;
  }

  public int Count { get { lock (_gate) return _entries.Count; } }

  // How many verifications were calculated afresh, and how many verdicts were recalled.
  public int FreshVerifications => Volatile.Read(ref _fresh);

  public int RecalledVerdicts => Volatile.Read(ref _recalled);

  /// <summary>
  ///   A new run is opening on <paramref name="state" />: when its check inputs
  ///   hash differs from the last one seen, every remembered verdict is dropped.
  /// </summary>
  public void OpenRun(ApplicationState state)
  {
    var hash = state.ComputeCheckInputsHash();
    lock (_gate)
    {
      if (_inputsHash == hash) return;
      _inputsHash = hash;
      _entries.Clear();
      _arrivals.Clear();
    }
  }

  /// <summary>
  ///   The verification of <paramref name="design" />: recalled while
  ///   <paramref name="layoutKey" /> holds an entry with the same inputs hash, else
  ///   calculated afresh and remembered (a concurrent miss may calculate twice).
  /// </summary>
  public async Task<DesignCheckRun?> VerifyAsync(IDesignCheckService checks, ApplicationState design,
    string layoutKey, System.Collections.Immutable.ImmutableList<SlsStressCase> slsCases)
  {
    // Each entry stores its own hash, so an entry from other inputs is never recalled, even
    // without OpenRun.
    var inputsHash = design.ComputeCheckInputsHash();

    lock (_gate)
      if (_entries.TryGetValue(layoutKey, out var cached) && cached.InputsHash == inputsHash)
      {
        Interlocked.Increment(ref _recalled);
        return cached.Run;
      }

    // Calculated outside the lock, so a slow check blocks no other caller. Two concurrent misses
    // may both calculate, and the last to store wins.
    var run = await DesignVerification.RunAsync(checks, design, slsCases, CancellationToken.None);
    Interlocked.Increment(ref _fresh);
    // A null run is counted as fresh but never stored, so that layout is recalculated on every
    // call.
    if (run is null) return null;

    lock (_gate)
    {
      if (_entries.TryAdd(layoutKey, new(inputsHash, run))) _arrivals.Enqueue(layoutKey);
      else _entries[layoutKey] = new(inputsHash, run);
      while (_entries.Count > _capacity) _entries.Remove(_arrivals.Dequeue());
    }

    return run;
  }

  private readonly record struct Entry(int InputsHash, DesignCheckRun Run);
}
#endregion
