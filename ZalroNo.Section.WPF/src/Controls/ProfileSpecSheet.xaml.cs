using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using  ZalroNo.Section.Core.SectionPicker;
using ZalroNo.Section.Core.ViewModels.Geometry;
using ZalroNo.Section.WPF.Controls.StatusPatterns;

namespace ZalroNo.Section.WPF.Controls;

/// <summary>
/// The profile's minimal editable specification: the reference geometry the section is stated to
/// follow, with its notes, correction offer and strand options.
/// </summary>
public partial class ProfileSpecSheet : UserControl
{
	/// <summary>
	/// The picked sheet to render as a specification.
	/// </summary>
	public static readonly DependencyProperty SheetProperty = DependencyProperty.Register(
		nameof(Sheet), typeof(PickedProfileSheet), typeof(ProfileSpecSheet));

	/// <summary>
	/// The standing write-back note.
	/// </summary>
	public static readonly DependencyProperty StandingNoteProperty = DependencyProperty.Register(
		nameof(StandingNote), typeof(string), typeof(ProfileSpecSheet));

	/// <summary>
	/// The note on losing member geometry.
	/// </summary>
	public static readonly DependencyProperty WithdrawalNoteProperty = DependencyProperty.Register(
		nameof(WithdrawalNote), typeof(string), typeof(ProfileSpecSheet));

	/// <summary>
	/// The optional correction offer.
	/// </summary>
	public static readonly DependencyProperty CorrectionOfferProperty = DependencyProperty.Register(
		nameof(CorrectionOffer), typeof(ProfileCorrectionOffer), typeof(ProfileSpecSheet));

	/// <summary>
	/// Fires when the <see cref="CorrectionOffer"/> is accepted.
	/// </summary>
	public static readonly DependencyProperty CorrectionActionCommandProperty = DependencyProperty.Register(
		nameof(CorrectionActionCommand), typeof(ICommand), typeof(ProfileSpecSheet));

	/// <summary>
	/// Fires when the <see cref="CorrectionOffer"/> is dismissed.
	/// </summary>
	public static readonly DependencyProperty CorrectionDismissCommandProperty = DependencyProperty.Register(
		nameof(CorrectionDismissCommand), typeof(ICommand), typeof(ProfileSpecSheet));

	/// <summary>
	/// Whether derivations are shown.
	/// </summary>
	public static readonly DependencyProperty ShowDerivationsProperty = DependencyProperty.Register(
		nameof(ShowDerivations), typeof(bool), typeof(ProfileSpecSheet), new PropertyMetadata(false));

	/// <summary>
	/// The concrete grade currently in force, null when none.
	/// </summary>
	public static readonly DependencyProperty CurrentConcreteGradeProperty = DependencyProperty.Register(
		nameof(CurrentConcreteGrade), typeof(string), typeof(ProfileSpecSheet));

	/// <summary>
	/// The concrete warning note.
	/// </summary>
	public static readonly DependencyProperty ConcreteWarningProperty = DependencyProperty.Register(
		nameof(ConcreteWarning), typeof(string), typeof(ProfileSpecSheet));

	/// <summary>
	/// The strand ladder, null when none.
	/// </summary>
	public static readonly DependencyProperty StrandLadderProperty = DependencyProperty.Register(
		nameof(StrandLadder), typeof(StrandLadderStrip), typeof(ProfileSpecSheet));

	/// <summary>
	/// The strand premises entry.
	/// </summary>
	public static readonly DependencyProperty StrandPremisesProperty = DependencyProperty.Register(
		nameof(StrandPremises), typeof(StrandPremisesEntry), typeof(ProfileSpecSheet));

	/// <summary>
	/// The command raised for a picked strand ladder rung.
	/// </summary>
	public static readonly DependencyProperty StrandRungCommandProperty = DependencyProperty.Register(
		nameof(StrandRungCommand), typeof(ICommand), typeof(ProfileSpecSheet));

	/// <summary>
	/// The command raised for a strand alternative.
	/// </summary>
	public static readonly DependencyProperty StrandAlternativeCommandProperty = DependencyProperty.Register(
		nameof(StrandAlternativeCommand), typeof(ICommand), typeof(ProfileSpecSheet));

	/// <summary>
	/// Whether the sheet is condensed for a narrow column.
	/// </summary>
	public static readonly DependencyProperty IsCondensedProperty = DependencyProperty.Register(
		nameof(IsCondensed), typeof(bool), typeof(ProfileSpecSheet));

	/// <summary>
	/// Initializes a new instance of the <see cref="ProfileSpecSheet"/> class.
	/// </summary>
	public ProfileSpecSheet() => InitializeComponent();

	/// <summary>
	/// gets or assigns the picked sheet to render
	/// </summary>
	public PickedProfileSheet? Sheet
	{
		// Registered without a default, so this reads null until a sheet is assigned; the nullable
		// cast reflects that.
		get { return (PickedProfileSheet?)GetValue(SheetProperty); }
		// XAML and bindings set the value through SetValue directly, bypassing this setter, so
		// logic added here would be skipped. Use a change callback in the registration instead.
		set { SetValue(SheetProperty, value); }
	}

	/// <summary>
	/// gets or assigns the write-back note
	/// </summary>
	public string? StandingNote
	{
		get { return (string?)GetValue(StandingNoteProperty); }
		// Calling SetValue from code replaces any local value, including a one-way binding
		// attached to this property.
		set { SetValue(StandingNoteProperty, value); }
	}

	/// <summary>
	/// gets or assigns the note on losing member geometry
	/// </summary>
	public string? WithdrawalNote
	{
		get { return (string?)GetValue(WithdrawalNoteProperty); }
		set { SetValue(WithdrawalNoteProperty, value); }
	}

	/// <summary>
	/// gets or assigns the correction offer
	/// </summary>
	public ProfileCorrectionOffer? CorrectionOffer
	{
		// No change callback is registered, so nothing in this class reacts when the offer is
		// replaced or cleared.
		get { return (ProfileCorrectionOffer?)GetValue(CorrectionOfferProperty); }
		set { SetValue(CorrectionOfferProperty, value); }
	}

	/// <summary>
	/// gets or assigns the command fired when the correction offer is accepted
	/// </summary>
	public ICommand? CorrectionActionCommand
	{
		// The commands are only held here; nothing in this class invokes them or checks
		// CanExecute.
		get { return (ICommand?)GetValue(CorrectionActionCommandProperty); }
		set { SetValue(CorrectionActionCommandProperty, value); }
	}

	/// <summary>
	/// gets or assigns the command fired when the correction offer is dismissed
	/// </summary>
	public ICommand? CorrectionDismissCommand
	{
		get { return (ICommand?)GetValue(CorrectionDismissCommandProperty); }
		set { SetValue(CorrectionDismissCommandProperty, value); }
	}

	/// <summary>
	/// gets or assigns the derivation opt-in
	/// </summary>
	public bool ShowDerivations
	{
		// The unboxing cast never meets null, because the metadata supplies false as the default.
		get { return (bool)GetValue(ShowDerivationsProperty); }
		set { SetValue(ShowDerivationsProperty, value); }
	}

	/// <summary>
	/// gets or assigns the concrete grade currently in force, null when none
	/// </summary>
	public string? CurrentConcreteGrade
	{
		// Null means no grade is in force. The property is typed string, so assigning a value of
		// another type throws instead of being converted.
		get { return (string?)GetValue(CurrentConcreteGradeProperty); }
		set { SetValue(CurrentConcreteGradeProperty, value); }
	}

	/// <summary>
	/// gets or assigns the concrete warning note
	/// </summary>
	public string? ConcreteWarning
	{
		get { return (string?)GetValue(ConcreteWarningProperty); }
		set { SetValue(ConcreteWarningProperty, value); }
	}

	/// <summary>
	/// gets or assigns the strand ladder, null when none
	/// </summary>
	public StrandLadderStrip? StrandLadder
	{
		// Null means there is no ladder. As with the other properties here, the change raises no
		// callback in this class.
		get { return (StrandLadderStrip?)GetValue(StrandLadderProperty); }
		set { SetValue(StrandLadderProperty, value); }
	}

	/// <summary>
	/// gets or assigns the strand premises entry
	/// </summary>
	public StrandPremisesEntry? StrandPremises
	{
		get { return (StrandPremisesEntry?)GetValue(StrandPremisesProperty); }
		set { SetValue(StrandPremisesProperty, value); }
	}

	/// <summary>
	/// gets or assigns the command raised for a picked strand ladder rung
	/// </summary>
	public ICommand? StrandRungCommand
	{
		// Rung and alternative picks have separate commands, so binding one does not route the
		// other.
		get { return (ICommand?)GetValue(StrandRungCommandProperty); }
		set { SetValue(StrandRungCommandProperty, value); }
	}

	/// <summary>
	/// gets or assigns the command raised for a strand alternative
	/// </summary>
	public ICommand? StrandAlternativeCommand
	{
		get { return (ICommand?)GetValue(StrandAlternativeCommandProperty); }
		set { SetValue(StrandAlternativeCommandProperty, value); }
	}

	/// <summary>
	/// gets or assigns a value indicating whether the sheet is condensed for a narrow column
	/// </summary>
	public bool IsCondensed
	{
		// Registered without metadata, so the default is false, the same as ShowDerivations, which
		// states its default explicitly.
		get { return (bool)GetValue(IsCondensedProperty); }
		set { SetValue(IsCondensedProperty, value); }
	}
}
