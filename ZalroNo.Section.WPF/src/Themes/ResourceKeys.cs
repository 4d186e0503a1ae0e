/*
 * Central string constants for resource dictionary keys, so views and code-behind name a resource
 * through a member instead of a typed literal. Each value spells its member name, except the
 * NavIcon and PaletteIcon keys, whose values put a dot after that prefix. Being const, every value
 * is copied into each caller at compile time, so a changed value only reaches code that is
 * rebuilt. The last five keys carry an attribute naming the view type that declares them; the rest
 * have no such marker here.
 */
namespace ZalroNo.Section.WPF.Themes
{
    /// <summary>
    /// Static, so it can't be instantiated; const members are implicitly static and need no
    /// instance. Adding a key means one new const here whose value matches the key the dictionary
    /// declares, character for character, since string keys are compared exactly, case included.
    /// </summary>
    public static class ResourceKeys
    {
        // Centralized resource key names, so no key appears as a pasted literal elsewhere.
        public const string LoadPermanentBrush = "LoadPermanentBrush";
        /// <summary>
        /// These Load* brushes are distinct keys from the LoadType* family further down:
        /// LoadPermanentBrush and LoadTypePermanentBrush are different strings, so looking up one
        /// never yields the resource stored under the other.
        /// </summary>
        public const string LoadImposedBrush = "LoadImposedBrush";
        public const string LoadConstructionBrush = "LoadConstructionBrush";
        public const string LoadCustomBrush = "LoadCustomBrush";

        /// <summary>
        /// From here the keys run mostly alphabetical, but some sit beside related names rather
        /// than in order (EnvelopeAreaBrush before DestructiveButtonStyle, TypeSizeBody among the F
        /// entries), so find a key by search, not by its position.
        /// </summary>
        public const string AccentTextLinkStyle = "AccentTextLinkStyle";
        public const string ApplicationBackgroundBrush = "ApplicationBackgroundBrush";
        public const string BandRuleBrush = "BandRuleBrush";
        public const string BannerActionButtonStyle = "BannerActionButtonStyle";
        public const string BarFillBrush = "BarFillBrush";
        public const string BoundaryHandleFillBrush = "BoundaryHandleFillBrush";
        public const string BrandPrimaryBrush = "BrandPrimaryBrush";
        public const string BrandPrimarySubtleBrush = "BrandPrimarySubtleBrush";
        public const string BrandPrimaryTextBrush = "BrandPrimaryTextBrush";
        public const string BrandSelectedFillBrush = "BrandSelectedFillBrush";
        public const string BrandSelectedTextBrush = "BrandSelectedTextBrush";
        public const string BrandStrokeBrush = "BrandStrokeBrush";
        public const string CaptionTextStyle = "CaptionTextStyle";
        public const string CardBackgroundFillColorDefaultBrush = "CardBackgroundFillColorDefaultBrush";
        public const string CardBackgroundFillColorSecondaryBrush = "CardBackgroundFillColorSecondaryBrush";
        public const string CardLabelStyle = "CardLabelStyle";
        /// <summary>
        /// CompressionZoneFillBrush and CompressionZoneHatchBrush are independent keys; the shared
        /// prefix links nothing at lookup, where a missing key makes FindResource throw and
        /// TryFindResource return null.
        /// </summary>
        public const string CompressionZoneFillBrush = "CompressionZoneFillBrush";
        public const string CompressionZoneHatchBrush = "CompressionZoneHatchBrush";
        public const string ControlStrokeColorDefaultBrush = "ControlStrokeColorDefaultBrush";
        public const string CrackMarkBrush = "CrackMarkBrush";
        public const string CurveAreaFillBrush = "CurveAreaFillBrush";
        public const string DerivedNumberBoxStyle = "DerivedNumberBoxStyle";
        public const string EnvelopeAreaBrush = "EnvelopeAreaBrush";
        public const string EnvelopeCurveBrush = "EnvelopeCurveBrush";
        public const string DestructiveButtonStyle = "DestructiveButtonStyle";
        public const string DiagramCompressionForceBrush = "DiagramCompressionForceBrush";
        public const string DiagramStrainFillBrush = "DiagramStrainFillBrush";
        public const string DiagramStressBlockServiceBrush = "DiagramStressBlockServiceBrush";
        public const string DiagramStressBlockUltimateBrush = "DiagramStressBlockUltimateBrush";
        public const string DiagramTensionForceBrush = "DiagramTensionForceBrush";
        /// <summary>
        /// DimensionLineStroke lacks the Brush suffix its neighbours carry; a key's suffix is only
        /// text, and the resource's real type is whatever the dictionary stores, so callers cast
        /// the object the lookup returns.
        /// </summary>
        public const string DimensionLineStroke = "DimensionLineStroke";
        public const string DimensionTextBrush = "DimensionTextBrush";
        public const string DimensionNumberBoxStyle = "DimensionNumberBoxStyle";
        public const string DividerStrokeColorDefaultBrush = "DividerStrokeColorDefaultBrush";
        public const string ElevationFailHatchBrush = "ElevationFailHatchBrush";
        public const string ErrorBrush = "ErrorBrush";
        public const string ErrorSubtleBrush = "ErrorSubtleBrush";
        public const string ErrorTextBrush = "ErrorTextBrush";
        public const string EtaNearLimitBrush = "EtaNearLimitBrush";
        public const string FailMarkBrush = "FailMarkBrush";
        public const string FigureFontFamily = "FigureFontFamily";
        public const string FlyoutBackground = "FlyoutBackground";
        public const string FlyoutBorderBrush = "FlyoutBorderBrush";
        public const string FocusMarkBrush = "FocusMarkBrush";
        /// <summary>
        /// FontSizeLG, FontSizeSM, RadiusMD and RadiusSM keep their upper-case size tags in the
        /// values too, so a lookup with different casing, such as "FontSizeLg", misses.
        /// </summary>
        public const string FontSizeLG = "FontSizeLG";
        public const string FontSizeSM = "FontSizeSM";
        /// <summary>
        /// TypeSizeBody is paired by name with TypeSizeCaption further down, though the two are
        /// listed apart.
        /// </summary>
        public const string TypeSizeBody = "TypeSizeBody";
        public const string GradeRowButtonStyle = "GradeRowButtonStyle";
        public const string RightAlignedCellStyle = "RightAlignedCellStyle";
        public const string RightAlignedFormulaColumnHeaderStyle = "RightAlignedFormulaColumnHeaderStyle";
        public const string HoverCardShadowStyle = "HoverCardShadowStyle";
        public const string HoverCardTitleStyle = "HoverCardTitleStyle";
        public const string InfoBrush = "InfoBrush";
        public const string InlineAccentLinkStyle = "InlineAccentLinkStyle";
        public const string InlineDestructiveActionButtonStyle = "InlineDestructiveActionButtonStyle";
        public const string InlinePrimaryActionButtonStyle = "InlinePrimaryActionButtonStyle";
        public const string InlineSecondaryActionButtonStyle = "InlineSecondaryActionButtonStyle";
        public const string InlineToolbarAddButtonStyle = "InlineToolbarAddButtonStyle";
        public const string InstrumentFontFamily = "InstrumentFontFamily";
        public const string InterFontFamily = "InterFontFamily";
        /// <summary>
        /// The LimitState* keys share one prefix with a Neutral member among them; each remains its
        /// own entry, so a new limit state needs both a const here and a matching dictionary entry.
        /// </summary>
        public const string LimitStateAccBrush = "LimitStateAccBrush";
        public const string LimitStateEquBrush = "LimitStateEquBrush";
        public const string LimitStateNeutralBrush = "LimitStateNeutralBrush";
        public const string LimitStateSlsBrush = "LimitStateSlsBrush";
        public const string LimitStateUlsBrush = "LimitStateUlsBrush";
        public const string LoadTypeAccidentalBrush = "LoadTypeAccidentalBrush";
        public const string LoadTypeNeutralBrush = "LoadTypeNeutralBrush";
        public const string LoadTypePermanentBrush = "LoadTypePermanentBrush";
        public const string LoadTypeSnowBrush = "LoadTypeSnowBrush";
        public const string LoadTypeTemperatureBrush = "LoadTypeTemperatureBrush";
        public const string LoadTypeVariableBrush = "LoadTypeVariableBrush";
        public const string LoadTypeWindBrush = "LoadTypeWindBrush";
        /// <summary>
        /// Member* area keys are distinct from the plain MomentAreaBrush below, despite the similar
        /// names.
        /// </summary>
        public const string MemberMomentAreaBrush = "MemberMomentAreaBrush";
        public const string MemberShearAreaBrush = "MemberShearAreaBrush";
        public const string MeshExcludedConcreteBrush = "MeshExcludedConcreteBrush";
        public const string MeterOutlineBrush = "MeterOutlineBrush";
        public const string MeterSafeFillBrush = "MeterSafeFillBrush";
        public const string MeterWarningFillBrush = "MeterWarningFillBrush";
        public const string MeterSafeMutedFillBrush = "MeterSafeMutedFillBrush";
        public const string MeterWarningMutedFillBrush = "MeterWarningMutedFillBrush";
        /// <summary>
        /// Curve and area keys come in pairs by name for moment, force, demand and resistance,
        /// while CapacityCurveBrush has no area partner here.
        /// </summary>
        public const string MomentAreaBrush = "MomentAreaBrush";
        public const string MomentCurveBrush = "MomentCurveBrush";
        public const string ForceCurveBrush = "ForceCurveBrush";
        public const string ForceAreaBrush = "ForceAreaBrush";
        public const string CapacityCurveBrush = "CapacityCurveBrush";
        public const string ChartDemandBrush = "ChartDemandBrush";
        public const string ChartDemandAreaBrush = "ChartDemandAreaBrush";
        public const string ChartResistanceBrush = "ChartResistanceBrush";
        public const string ChartResistanceAreaBrush = "ChartResistanceAreaBrush";
        public const string NavBackgroundBrush = "NavBackgroundBrush";
        /// <summary>
        /// NavIcon values insert a dot after the prefix, so the value is "NavIcon.Concrete" while
        /// the member is NavIconConcrete; text built from the member name won't match, which is the
        /// case for using these constants.
        /// </summary>
        public const string NavIconBasicLoads = "NavIcon.BasicLoads";
        public const string NavIconConcrete = "NavIcon.Concrete";
        public const string NavIconCreepShrinkage = "NavIcon.CreepShrinkage";
        public const string NavIconDesign = "NavIcon.Design";
        public const string NavIconExposureClass = "NavIcon.ExposureClass";
        public const string NavIconFire = "NavIcon.Fire";
        public const string NavIconGeometry = "NavIcon.Geometry";
        public const string NavIconPrestressing = "NavIcon.Prestressing";
        public const string NavIconReinforcement = "NavIcon.Reinforcement";
        public const string NavIconReport = "NavIcon.Report";
        public const string NavIconResults = "NavIcon.Results";
        public const string NavIconSettings = "NavIcon.Settings";
        public const string NavIconShearReinforcement = "NavIcon.ShearReinforcement";
        public const string NavIconSteel = "NavIcon.Steel";
        /// <summary>
        /// PaletteIcon keys follow the same dotted form, "PaletteIcon.Undo" for PaletteIconUndo.
        /// </summary>
        public const string PaletteIconEditHistory = "PaletteIcon.EditHistory";
        public const string PaletteIconNewProject = "PaletteIcon.NewProject";
        public const string PaletteIconOpenProject = "PaletteIcon.OpenProject";
        public const string PaletteIconRedo = "PaletteIcon.Redo";
        public const string PaletteIconSaveProject = "PaletteIcon.SaveProject";
        public const string PaletteIconUndo = "PaletteIcon.Undo";
        public const string NeutralAxisStroke = "NeutralAxisStroke";
        public const string PickerChipSelectedTemplate = "PickerChipSelectedTemplate";
        public const string PickerRowButtonStyle = "PickerRowButtonStyle";
        public const string PreviewGridLineBrush = "PreviewGridLineBrush";
        public const string PrimaryButtonStyle = "PrimaryButtonStyle";
        public const string RadiusMD = "RadiusMD";
        /// <summary>
        /// ReferencePopupContentWidth sits between the two Radius keys out of alphabetical order;
        /// its resource need not be a brush or style, and the cast at the lookup site must match
        /// what the dictionary stores.
        /// </summary>
        public const string ReferencePopupContentWidth = "ReferencePopupContentWidth";
        public const string RadiusSM = "RadiusSM";
        public const string ReferencePopupSurfaceStyle = "ReferencePopupSurfaceStyle";
        public const string RefusedBoundaryBrush = "RefusedBoundaryBrush";
        public const string SecondaryButtonStyle = "SecondaryButtonStyle";
        public const string SectionFillBrush = "SectionFillBrush";
        public const string SectionStrokeBrush = "SectionStrokeBrush";
        public const string SelectionMarkBrush = "SelectionMarkBrush";
        public const string SettingsPopupBorderStyle = "SettingsPopupBorderStyle";
        public const string SettingsPopupHeaderStyle = "SettingsPopupHeaderStyle";
        public const string ShearCurveBrush = "ShearCurveBrush";
        public const string StrandFillBrush = "StrandFillBrush";
        public const string StrandLabelTextBrush = "StrandLabelTextBrush";
        public const string SubtleFillColorSecondaryBrush = "SubtleFillColorSecondaryBrush";
        public const string SubtleFillColorTertiaryBrush = "SubtleFillColorTertiaryBrush";
        public const string SuccessBrush = "SuccessBrush";
        public const string SuccessTextBrush = "SuccessTextBrush";
        public const string TertiaryButtonStyle = "TertiaryButtonStyle";
        public const string TextBoxContextMenu = "TextBoxContextMenu";
        public const string TextFillColorPrimaryBrush = "TextFillColorPrimaryBrush";
        public const string TextFillColorSecondaryBrush = "TextFillColorSecondaryBrush";
        public const string TextFillColorTertiaryBrush = "TextFillColorTertiaryBrush";
        public const string TitleBarUpdateChipStyle = "TitleBarUpdateChipStyle";
        public const string ToggleSwitchStyle = "ToggleSwitchStyle";
        public const string TypedValueBrush = "TypedValueBrush";
        public const string TypeSizeCaption = "TypeSizeCaption";
        public const string UtilizationFailureBrush = "UtilizationFailureBrush";
        public const string UtilizationNeutralBrush = "UtilizationNeutralBrush";
        public const string UtilizationSafeBrush = "UtilizationSafeBrush";
        public const string UtilizationWarningBrush = "UtilizationWarningBrush";
        public const string VSCodeTabControlStyle = "VSCodeTabControlStyle";
        public const string VSCodeTabItemStyle = "VSCodeTabItemStyle";
        /// <summary>
        /// VerdictFailTintBrush is a separate key from FailMarkBrush and UtilizationFailureBrush;
        /// all three are looked up independently.
        /// </summary>
        public const string VerdictFailTintBrush = "VerdictFailTintBrush";
        public const string WarningBrush = "WarningBrush";
        public const string WarningTextBrush = "WarningTextBrush";

        // Keys declared by the view named in each attribute.
        [DeclaredInView(typeof(ZalroNo.Section.WPF.Windows.CrashWindow))]
        public const string CrashSecondaryButtonStyle = "CrashSecondaryButtonStyle";
        /// <summary>
        /// DeclaredInView takes a typeof, which makes each view type a compile-time reference of
        /// this class: renaming, moving or deleting RightPanelView or the other named views stops
        /// this file compiling until the attribute follows. The attribute sits on the const field,
        /// so reflection over the field's custom attributes can read it.
        /// </summary>
        [DeclaredInView(typeof(ZalroNo.Section.WPF.Views.Visualization.RightPanelView))]
        public const string PanelMaximizeButtonStyle = "PanelMaximizeButtonStyle";
        /// <summary>
        /// Two keys share LoadGroupingPickerControl as their declaring view; the same attribute
        /// type may sit on separate fields.
        /// </summary>
        [DeclaredInView(typeof(ZalroNo.Section.WPF.Controls.LoadGroupingPickerControl))]
        public const string PickerGroupingRowButtonStyle = "PickerGroupingRowButtonStyle";
        [DeclaredInView(typeof(ZalroNo.Section.WPF.Controls.LoadGroupingPickerControl))]
        public const string PickerSubRowButtonStyle = "PickerSubRowButtonStyle";
        /// <summary>
        /// SettingArrivalCueStoryboard is tied to SettingsView the same way; its value still has to
        /// match the key that view's resources use, since the attribute's only argument is the
        /// type, not the key.
        /// </summary>
        [DeclaredInView(typeof(ZalroNo.Section.WPF.Views.SettingsView))]
        public const string SettingArrivalCueStoryboard = "SettingArrivalCueStoryboard";
    }
}
