/*
 * Holds view-model state as private fields marked [Reactive]. The ReactiveUI source generator
 * turns each one into a public property that raises a change notification when set, so bound views
 * refresh. For example, _isRunning becomes IsRunning. Every member in this part of the partial
 * class is such a field, and none of them has logic.
 */
using System.Collections.Immutable;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.ViewModels.Strands;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

public sealed partial class MemberTabViewModel : PrecastTabViewModel, IDisposable, IStrandRowEdits, IStrandPatternHost, IBuildsAhead
{
    /// <summary>
    /// String fields start as null until something assigns them, so a bound view reads null rather
    /// than an empty string before the first set.
    /// </summary>
    [Reactive] private string _toppingFinalShortMoved;
    [Reactive] private string _toppingRefusal;
    [Reactive] private string _ownStrandsRefusal;
    [Reactive] private bool _offersOwnStrands;
    [Reactive] private bool _showsOwnStrandDebonding;
    [Reactive] private bool _hasOwnStrandRows;
    [Reactive] private GeometryState _ownStrandsSection;
    [Reactive] private StrandRowViewModel _selectedOwnStrand;
    [Reactive] private string _initialStressHint;
    [Reactive] private bool _showsStageInputs;
    [Reactive] private bool _showsComputed;
    [Reactive] private bool _needsInputs;
    [Reactive] private bool _readsReleaseTensileStrength;
    [Reactive] private bool _needsHumidity;
    [Reactive] private bool _needsCementClass;
    [Reactive] private bool _needsFreeEdges;
    [Reactive] private string _humidityFigure;
    [Reactive] private string _humidityTag;
    [Reactive] private string _humidityByStage;
    [Reactive] private bool _humidityNotStated;
    /// <summary>
    /// Until assigned, this holds a default ImmutableArray rather than an empty one. Its IsDefault
    /// is true and enumerating it throws, so code reading the generated property must expect that
    /// state.
    /// </summary>
    [Reactive] private ImmutableArray<HumiditySourceOption> _humiditySources;
    [Reactive] private StagesLead _stagesLead;
    [Reactive] private bool _canMoveUp;
    [Reactive] private bool _canMoveDown;
    [Reactive] private string _moveUpLabel;
    [Reactive] private string _moveDownLabel;
    [Reactive] private string _removeLabel;
    [Reactive] private MemberReading _reading;
    [Reactive] private bool _showsCard;
    [Reactive] private bool _cardCoversTheDrawing;
    [Reactive] private PrecastMember _member;
    [Reactive] private MemberRunState _run;
    [Reactive] private bool _isRunning;
    [Reactive] private PrecastBasis _basis;
    [Reactive] private string _nameRefusal;
    [Reactive] private string _length;
    [Reactive] private bool _isLengthOpen;
    [Reactive] private string _lengthRefusal;
    [Reactive] private bool _selectsLength;
    [Reactive] private string _profile;
    [Reactive] private string _profileSource;
    [Reactive] private string _producerAfterProfile;
    [Reactive] private string _strands;
    /// <summary>
    /// Like the humidity sources above, this and the chip parts below start as default
    /// ImmutableArray values, not empty ones.
    /// </summary>
    [Reactive] private ImmutableArray<TextPart> _strandsParts;
    [Reactive] private bool _hasNoStrands;
    [Reactive] private ImmutableArray<TextPart> _strandsChipParts;
    [Reactive] private string _initialStressSource;
    [Reactive] private string _initialStressOffer;
    [Reactive] private string _initialStressNote;
    [Reactive] private bool _initialStressNotStated;
    [Reactive] private string _strandGradeSource;
    [Reactive] private string _transferStrengthSource;
    [Reactive] private string _transferAgeSource;
    [Reactive] private bool _offersProducersOwnPattern;
}
