using System;
using System.Collections.Immutable;
using System.ComponentModel;
using ZalroNo.Section.DesignCodes.Combinations;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.UI.Controls;

namespace ZalroNo.Section.Core.ViewModels.LoadCases;

/// <summary>What kind of row a design-force table row is.</summary>
public enum DesignForceRowKind
{
    /// <summary>A row the user added themselves.</summary>
    Entered,

    /// <summary>A permanent-intermediate sub-combination row the engine generated: kept distinct from entered rows so the user always sees the difference.</summary>
    Generated,

    /// <summary>A combination row the user entered, with its own loads.</summary>
    ManualGroup,

    /// <summary>A limit state's equation row.</summary>
    EquationLeaf,

    /// <summary>An equation row merged with the equations it absorbs.</summary>
    MergedLeaf,

    /// <summary>The envelope of an equation's combinations.</summary>
    Envelope,

    /// <summary>One generated sub-combination of an equation.</summary>
    Combination,

    /// <summary>The row that folds an equation's remaining sub-combinations.</summary>
    OtherSubCombinations,
}

/// <summary>One row of the design-force table: either a bare (no factors) combination, or a limit state's expanded combination tree.</summary>
public interface IDesignForceRow : IConditionallyReadOnlyRow, INotifyPropertyChanged
{
    Guid Id { get; }

    string Name { get; }

    LimitState LimitState { get; }

    DesignForceRowKind Kind { get; }

    /// <summary>
    /// Nesting level in the expanded tree. It can change after the row exists, and
    /// ISubCombinationDepthRow raises its change notice.
    /// </summary>
    int Depth { get; }

    /// <summary>The bracket this row sits in, for a sub-combination's Ed row.</summary>
    CombinationEquationKey? ParentEquationKey { get; }

    /// <summary>The N / M / V force within a force-section banner.</summary>
    int EquationOrder { get; }

    /// <summary>The N+M / V within a combination banner.</summary>
    int CombinationOrder { get; }

    /// <summary>The bracket's position within its sub-combination.</summary>
    int SubCombinationOrder { get; }

    bool HasChildren { get; }

    bool IsSwitchedOff { get; }

    /// <summary>Whether this combination folds to one force set.</summary>
    bool HasSingleForceValues { get; }

    bool HasForceRange { get; }

    /// <summary>Whether this combination's generated sub-combination rows are shown set apart from the entered rows.</summary>
    bool SeparatesGeneratedFromEntered { get; set; }

    bool IsExpanded { get; set; }

    ImmutableHashSet<string> ColumnMaxKeys { get; set; }

    ImmutableHashSet<string> RangeSettingKeys { get; }

    /// <summary>
    /// Default body: true only when both HasSingleForceValues and HasForceRange are false, so the
    /// row has no force value to show.
    /// </summary>
    bool HasNoForceValues { get => !HasSingleForceValues && !HasForceRange; }

    /// <summary>
    /// Units follow the member suffix: kN for N, Vx and Vy, and kNm for Mx, My and T.
    /// </summary>
    double N_kN { get; }

    double Mx_kNm { get; }

    double My_kNm { get; }

    double Vx_kN { get; }

    double Vy_kN { get; }

    double T_kNm { get; }

    /// <summary>
    /// Each force also has a max and a min value, which are the bounds of its force range.
    /// </summary>
    double N_max_kN { get; }

    double N_min_kN { get; }

    double Mx_max_kNm { get; }

    double Mx_min_kNm { get; }

    double My_max_kNm { get; }

    double My_min_kNm { get; }

    double Vx_max_kN { get; }

    double Vx_min_kN { get; }

    double Vy_max_kN { get; }

    double Vy_min_kN { get; }

    double T_max_kNm { get; }

    double T_min_kNm { get; }
}
