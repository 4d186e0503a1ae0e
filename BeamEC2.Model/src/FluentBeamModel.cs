/*
 * Builds a BeamModel step by step through a chain of stage interfaces: each method stores its
 * input in private fields and returns the same instance, typed as the next stage. Spans are
 * appended end to end along a running beam length, then a concrete section and material are
 * chosen. Load cases are filled with loads and expanded into load combinations by the material's
 * national annex. Reinforcement is added per edge in three calls: the edge choice sets a delegate,
 * the effective height plus an area or ratio fixes the bar diameter, and the x-range builds the
 * group. Create assembles the collected state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BeamEC2.Core.Domain;
using BeamEC2.Core.Domain.Enums;
using BeamEC2.Core.Domain.Geometry;
using BeamEC2.Core.Domain.Geometry.CrossSection;
using BeamEC2.Core.Domain.Geometry.Reinforcement;
using BeamEC2.Core.Domain.LoadCombination;
using BeamEC2.Core.Domain.Loads;
using BeamEC2.Core.Eurocode.NationalAnnex;
using BeamEC2.Core.Interfaces.CrossSection;
using BeamEC2.Core.Material.Concrete;
using BeamEC2.Model.Factories;
using BeamEC2.Model.Service;
using BeamEC2.Utilities.Extensions;
using UnitsNet;

namespace BeamEC2.Model;

/// <summary>
/// Fluent API for easier beam creation. This class provides a fluent interface for creating and manipulating beam models. It allows for the
/// specification of beam geometry, material properties, loads, and other relevant parameters in a chainable manner, enhancing readability and usability.
/// The FluentBeamModel class serves as the entry point for building a beam model, and it provides methods
/// for defining the beam's structure, applying loads, selecting material options, and finalizing the beam creation process.
/// </summary>
public class FluentBeamModel : ISpanSelectionStage, IHasAddedSpanStage, ICrossSectionSelectionStage,
                               IMaterialSelectionStage, ILoadSelectionStage, IReinforcementSelectionStage,
                               ICalculationSettingsStage, IBeamCreationStage, IHasAddedLoadStage,
                               ILoadCombSelectionStage, ISelectReinforcementZCoordinate, ISelectReinforcementArea,
                               ISelectReinforcementXCoordinates
{
    // === Private Fields (store intermediate state) ===
    private readonly List<Span>                          _spans                    = [];
    /// <summary>
    /// Running end coordinate of the last added span; it starts at zero and is the x-origin for the
    /// next span.
    /// </summary>
    private          Length                              _beamLength;
    private          IConcreteSection                    _concreteSection = null!;
    /// <summary>
    /// Set only by WithRectangularSection_CalculateHeight; while true, every CreateReinforcement
    /// call replaces the section height, so the last group added decides the final height.
    /// </summary>
    private          bool                                _changeHeightAfterAddingReinforcement;
    private          ConcreteMaterial                    _concreteMaterial                                      = null!;
    /// <summary>
    /// Built with List instances so the edge delegates below can cast its group collections back to
    /// List and add to them.
    /// </summary>
    private readonly LongitudinalReinforcementOption     _longitudinalReinforcementOption                       = new("", new List<LongitudinalReinforcementGroup>(), new List<LongitudinalReinforcementGroup>(), false);
    /// <summary>
    /// Set by WithEffectiveHeight or FromEdge and read by WithReinforcementRatio and
    /// CreateReinforcement, so it must be chosen before the area or ratio.
    /// </summary>
    private          Length                              _effectiveHeight;
    private          Length                              _diameter;
    private          List<LoadCase>                      _loadCases                                             = [];
    /// <summary>
    /// Chosen by ProvideReinforcementUpperEdge or ProvideReinforcementLowerEdge and invoked by
    /// CreateReinforcement to put the finished group into that edge's list.
    /// </summary>
    private          Action<LongitudinalReinforcementGroup> _addReinforcement = null!;          // Edge is up or down
    private          List<LoadComb>                      _loadCombs                                             = [];
    private          CalculationSettings                 _calculationSettings = null!;
    /// <summary>
    /// Current load case; every point, moment, uniform or trapezoidal load goes into the most
    /// recently added case.
    /// </summary>
    private          LoadCase                            _lc = null!;
    /// <summary>
    /// Private, so CreateBeam is the only way to start a chain.
    /// </summary>
    private          FluentBeamModel() { } // Hide constructor

    public static ISpanSelectionStage CreateBeam() => new FluentBeamModel();

    /// <summary> Defines a new span for the fluent beam model with specified length and support types. This method allows the 
    /// user to add a span to the beam, configuring the left and right support types. If spans already exist, 
    /// the new span will connect to the last span's right support; otherwise, a new support will be created based 
    /// on the specified left support type.
    /// </summary>
    /// <param name="length">The length of the span.</param>
    /// <param name="leftSupportType">The support type for the left end of the span. Defaults to a free support.</param>
    /// <param name="rightSupportType">The support type for the right end of the span. Defaults to a free support.</param>
    /// <returns>An instance of the IHasAddedSpanStage interface, allowing for further configuration of the beam model.</returns>
    /// <exception cref="ArgumentException">Thrown when the left support type does not match the expected type for the span.</exception>
    public IHasAddedSpanStage AddSpan(Length  length, SupportType leftSupportType = SupportType.Free,
        SupportType             rightSupportType = SupportType.Free)
    {
        // Consecutive spans share one support object: the previous span's right support becomes
        // this span's left support, placed at the current beam length.
        var leftSupport = _spans.Any()
            ? _spans.Last().RightSupport
            : new(_beamLength, leftSupportType, SupportLocation.Left);

        // The requested left type must equal the shared support's type. For example, after
        // AddSpan(5 m, Pinned, Pinned), a call to AddSpan(4 m) throws, because its default left
        // type is Free.
        if (leftSupport.SupportType != leftSupportType)
            throw new ArgumentException();

        // The right support sits at the old length plus this span. Spans of 5 m and then 4 m give
        // supports at 0, 5 and 9 m.
        _spans.Add(new(length, leftSupport, new(_beamLength + length, rightSupportType, SupportLocation.Right)));
        _beamLength = _spans.Last().X1;

        return this;
    }

    public IMaterialSelectionStage WithRectangularSection(Length webWidth, Length height)
    {
        _concreteSection = new RectangularSection(webWidth, height);
        return this;
    }

    /// <summary>
    /// The height starts at zero and is computed later, in CreateReinforcement, from the effective
    /// height, the cover and the bar diameter.
    /// </summary>
    public IMaterialSelectionStage WithRectangularSection_CalculateHeight(Length webWidth)
    {
        _concreteSection = new RectangularSection(webWidth, Length.Zero);
        _changeHeightAfterAddingReinforcement = true;
        return this;
    }

    public IMaterialSelectionStage WithSlabSection(Length height)
    {
        _concreteSection = new SlabStripSection(height);
        return this;
    }

    public IMaterialSelectionStage WithTSection(Length webWidth, Length height, Length flangeThickness,
        Length                                          flangeWidth)
    {
        _concreteSection = new TSection(webWidth, height, flangeThickness, flangeWidth);
        return this;
    }

    public ILoadSelectionStage WithDefaultConcreteMaterial()
    {
        _concreteMaterial = ConcreteMaterial.Default;
        return this;
    }

    public ILoadSelectionStage WithCustomConcreteMaterial(ConcreteMaterial custom)
    {
        _concreteMaterial = custom;
        return this;
    }
    
    /// <summary>
    /// Each call starts a new current case, and the loads added afterwards go into it. The psi
    /// factors default to 1.0.
    /// </summary>
    public IHasAddedLoadStage AddLoadCase(LoadCaseDuration duration = LoadCaseDuration.Permanent, double psi0 = 1.0, double psi1 = 1.0,
        double                                              psi2     = 1.0)
    {
        _lc = new(
            "",
            duration,
            LoadCaseType.Custom,
            "",
            null,
            null,
            true,
            true,
            true,
            psi0,
            psi1,
            psi2
        );

        _loadCases.Add(_lc);
        return this;
    }

    public IHasAddedLoadStage AddPointLoad(Force amplitude, Length xGlobal)
    {
        // A load added before any case exists creates a default permanent case first.
        if (_lc == null)
            AddLoadCase();
        
        // AddLoad's result is assigned back to _lc, and the list is rebuilt through ReplaceByGuid
        // so that _loadCases holds this updated case.
        _lc = _lc.AddLoad(new PointLoad(amplitude, xGlobal));
        _loadCases = _loadCases.ReplaceByGuid(_lc).ToList();
        return this;
    }

    public IHasAddedLoadStage AddPointMoment(Torque amplitude, Length xGlobal)
    {
        if (_lc == null)
            AddLoadCase();
        
        _lc = _lc.AddLoad(new PointMoment(amplitude, xGlobal));
        _loadCases = _loadCases.ReplaceByGuid(_lc).ToList();
        return this;
    }
    
    public IHasAddedLoadStage AddUniformLoad(ForcePerLength amplitude)
    {
        if (_lc == null)
            AddLoadCase();

        // Covers 0 to the beam length at the time of the call, so spans added afterwards are not
        // loaded by it.
        _lc = _lc.AddLoad(new UniformLoad(amplitude, 0.Millimeters(), _beamLength));
        _loadCases = _loadCases.ReplaceByGuid(_lc).ToList();
        return this;
    }

    public IHasAddedLoadStage AddUniformLoad(ForcePerLength amplitude, Length x0, Length x1)
    {
        if (_lc == null)
            AddLoadCase();

        // The result is discarded, but First throws InvalidOperationException when x0 lies in no
        // span's inclusive range, so the load is never added in that case.
        _spans.First(span => x0.IsWithinInclusive(span.X0, span.X1));
        _lc = _lc.AddLoad(new UniformLoad(amplitude, x0, x1));
        _loadCases = _loadCases.ReplaceByGuid(_lc).ToList();
        return this;
    }

    public IHasAddedLoadStage AddTrapezoidalLoad(ForcePerLength q0, ForcePerLength q1, Length x0, Length x1)
    {
        if (_lc == null)
            AddLoadCase();

        // As for the uniform load, First throws when x0 is outside every span, before the load is
        // added.
        _spans.First(span => x0.IsWithinInclusive(span.X0, span.X1));
        _lc = _lc.AddLoad(new TrapezoidalLoad(q0, q1, x0, x1));
        _loadCases = _loadCases.ReplaceByGuid(_lc).ToList();
        return this;
    }
    
    public IReinforcementSelectionStage Add610Combination()
    {
        // Combinations are generated from the load cases present now, so cases added later are not
        // part of them. OfType keeps only LoadComb results.
        _loadCombs.AddRange(
            _concreteMaterial.NationalAnnex.GetEQUCombinations(1.0, _loadCases, AutoLoadCombineService.GetId)
                .OfType<LoadComb>());

        return this;
    }
    
    public IReinforcementSelectionStage Add610abCombination()
    {
        _loadCombs.AddRange(
            _concreteMaterial.NationalAnnex.GetSTRCombinations(1.0, _loadCases, AutoLoadCombineService.GetId)
                .OfType<LoadComb>());

        return this;
    }

    public IReinforcementSelectionStage Add611Combination()
    {
        _loadCombs.AddRange(_concreteMaterial.NationalAnnex.GetACCCombinations(_loadCases, AutoLoadCombineService.GetId)
            .OfType<LoadComb>());

        return this;
    }

    public IReinforcementSelectionStage Add614Combination()
    {
        _loadCombs.AddRange(_concreteMaterial.NationalAnnex.Get614Combinations(_loadCases, AutoLoadCombineService.GetId)
            .OfType<LoadComb>());

        return this;
    }

    public IReinforcementSelectionStage Add615Combination()
    {
        _loadCombs.AddRange(_concreteMaterial.NationalAnnex.Get615Combinations(_loadCases, AutoLoadCombineService.GetId)
            .OfType<LoadComb>());

        return this;
    }

    public IReinforcementSelectionStage Add616Combination()
    {
        _loadCombs.AddRange(_concreteMaterial.NationalAnnex.Get616Combinations(_loadCases, AutoLoadCombineService.GetId)
            .OfType<LoadComb>());

        return this;
    }
    
    /// <summary>
    /// Runs all six generators in turn and appends their combinations. Nothing removes duplicates,
    /// so repeating a call adds the same set again.
    /// </summary>
    public IReinforcementSelectionStage AddAllCombinations()
    {
        Add610Combination();
        Add610abCombination();
        Add611Combination();
        Add614Combination();
        Add615Combination();
        Add616Combination();
        return this;
    }

    public IBeamCreationStage DesignReinforcement() => throw new NotSupportedException();

    public ISelectReinforcementZCoordinate ProvideReinforcementUpperEdge()
    {
        _addReinforcement =
            group => ((List<LongitudinalReinforcementGroup>)_longitudinalReinforcementOption.UpperEdgeReinforcementGroups).Add(group);

        return this;
    }

    public ISelectReinforcementZCoordinate ProvideReinforcementLowerEdge()
    {
        _addReinforcement =
            group => ((List<LongitudinalReinforcementGroup>)_longitudinalReinforcementOption.LowerEdgeReinforcementGroups).Add(group);
        return this;
    }

    public ISelectReinforcementArea WithEffectiveHeight(Length effectiveHeight)
    {
        _effectiveHeight = effectiveHeight;
        return this;
    }
    
    public ISelectReinforcementArea FromEdge(Length edgeDistance)
    {
        // Effective height is the section height minus the distance from the edge, for example 500
        // mm − 50 mm = 450 mm.
        _effectiveHeight = _concreteSection.Height - edgeDistance;
        return this;
    }
    
    public ISelectReinforcementXCoordinates WithReinforcementArea(Area area)
    {
        // Diameter of one circular bar of the given area, d = √(4A/π). An area of 314.16 mm² gives
        // 20 mm.
        _diameter = (Math.Sqrt(4 * area.SquareMillimeters / Math.PI)).Millimeters();
        return this;
    }

    public ISelectReinforcementXCoordinates WithReinforcementRatio(double rho)
    {
        var width  = _concreteSection.WebWidth;
        var height = _effectiveHeight;

        // The required area is ρ·b·d, turned into one equivalent bar diameter. With ρ = 0.01, b =
        // 300 mm and d = 450 mm the area is 1350 mm², giving about 41.5 mm.
        _diameter = Math.Sqrt(rho * width.Millimeters * height.Millimeters / Math.PI * 4).Millimeters();
        return this;
    }

    public IReinforcementSelectionStage EntireBeam()
    {
        // Covers 0 to the beam length at the time of the call.
        CreateReinforcement(Length.Zero, _beamLength);
        return this;
    }

    public IReinforcementSelectionStage WithXCoordinates(Length start, Length end)
    {
        CreateReinforcement(start, end);
        return this;
    }

    private void CreateReinforcement(Length start, Length end)
    {
        // The height becomes effective height + 30 mm cover + half the diameter. With d = 450 mm
        // and a 20 mm bar this gives 490 mm.
        if (_changeHeightAfterAddingReinforcement)
        {
            var cover    = 30.Millimeters();
            var newBeamHeight = _effectiveHeight + cover + 0.5 * _diameter;

            // Each section type is rebuilt through its own UpdateWith; any other type throws
            // NotSupportedException.
            _concreteSection = _concreteSection switch
            {
                SlabStripSection slab => slab.UpdateWith(
                    height: newBeamHeight),
                TSection t => t.UpdateWith(
                    height: newBeamHeight),
                RectangularSection rect => rect.UpdateWith(
                    height: newBeamHeight),
                _ => throw new NotSupportedException()
            };
        }
        
        // Read after any height update, so h − d below uses the new height.
        var h   = _concreteSection.Height;
        var d = _effectiveHeight;
        
        // The group runs 50 diameters past each end of the requested range. A 20 mm bar over 0–6 m
        // runs from −1000 mm to 7000 mm, and it is placed at h − d, for example 500 − 450 = 50 mm.
        LongitudinalReinforcementGroup group = new(0, _diameter, -50 * _diameter + start, 50 * _diameter + end, _concreteMaterial.LongitudinalReinforcementQuality, h - d, ReinforcementType.A, Length.Zero, Length.Zero, 1, EndAnchorageType.Straight, EndAnchorageType.Straight);
        _addReinforcement(group);
    }

    public IBeamCreationStage WithDefaultCalculationSettings()
    {
        // Only the 500 MPa reinforcement stress is set; the other settings keep their record
        // defaults.
        _calculationSettings = new(ReinforcementStress732: 500.Megapascals());
        return this;
    }

    public IBeamCreationStage WithCustomCalculationSettings(bool considerShrinkageInStressCalculations,
        bool                                                     considerAllSectionsCracked)
    {
        _calculationSettings = new(ReinforcementStress732: 500.Megapascals(),
            ConsiderShrinkageInStressCalculations: considerShrinkageInStressCalculations,
            ConsiderAllSectionsCracked: considerAllSectionsCracked);
        return this;
    }

    /// <summary>
    /// With no combinations chosen, a single one is made containing every load case with both
    /// factors 1.0. Missing settings fall back to the same 500 MPa default.
    /// </summary>
    public BeamModel Create() => new(_spans, _concreteSection, _concreteMaterial, _loadCases,
        _loadCombs.Any()
            ? _loadCombs
            : new List<LoadComb>
            {
                new LoadComb(Guid.NewGuid(), "", true, true, true, true,
                    _loadCases.Select(x => new LoadFactorPair(x, 1.0, 1.0)).ToList(), null, null)
            },
        envelopeCombinations: [],
        // The groups were added to the option's lists after it was built, so it is rebuilt here
        // to count them in its totals (all groups, steel weight).
        longitudinalReinforcementOption: _longitudinalReinforcementOption.UpdateWith(),
        shearReinforcementOption: null,
        calculationSettings: _calculationSettings ?? new CalculationSettings(ReinforcementStress732: 500.Megapascals()));
}
