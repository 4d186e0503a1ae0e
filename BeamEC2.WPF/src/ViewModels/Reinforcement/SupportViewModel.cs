/*
 * Wraps one beam support so its values can be edited. An observable of Support feeds the Support
 * property, and each non-null value reloads the backing fields and raises change notifications.
 * Most setters store the typed value first, validate that property and pass it to SpanService only
 * when it is valid. An invalid entry therefore stays in the UI without reaching the model. A
 * change of support location rebuilds the selectable support types, and spring stiffnesses are
 * kept aside while another type is chosen.
 */
using System.Linq;
using ReactiveUI;
using BeamEC2.Core.Domain.Geometry;
using BeamEC2.Model.Service;
using Serilog;
using System;
using FluentValidation;
using UnitsNet;
using System.Reactive.Linq;
using BeamEC2.Utilities.Helpers;
using System.Reactive.Disposables;
using System.Collections.Generic;

namespace BeamEC2.WPF.ViewModels.Reinforcement;

public class SupportViewModel : ValidatableViewModelBase
{
    private readonly ObservableAsPropertyHelper<Support> _support;
    private readonly SpanService _spanService;
    private readonly SettingsService _settingsService;
    private Length _x;
    private SupportType _supportType;
    private Length _width;
    private ForcePerLength _translationalStiffness;
    private RotationalStiffness _rotationalStiffness;
    private IEnumerable<SupportType> _availableTypes;
    /// <summary>
    /// These two fields hold the stiffnesses saved when the type is switched away from Spring, so
    /// they can be restored on the way back.
    /// </summary>
    private ForcePerLength _lastTranslationalStiffness;
    private RotationalStiffness _lastRotationalStiffness;
    /// <summary>
    /// Starts at 1.0 until the first loaded Support replaces it.
    /// </summary>
    private double _momentRedistributionFactor = 1.0;

    public SupportViewModel(IObservable<Support> support, SpanService spanService, SettingsService settingsService)
        : base(new SupportValidator(spanService), "")
    {
        // ToProperty exposes the latest value from the stream as Support and raises its change
        // notification, which drives both subscriptions below.
        _support = support.ToProperty(this, nameof(Support));
        _spanService = spanService;
        _settingsService = settingsService;

        this.WhenAnyValue(sup => sup.Support.SupportLocation)
            .Do(location =>
            {
                // End supports offer Fixed, while middle supports offer Hinge instead. The field
                // is assigned directly, so the dependent notifications below are raised by hand.
                _availableTypes = location != SupportLocation.Middle
                    ? [SupportType.Simple, SupportType.Spring, SupportType.Fixed]
                    : [SupportType.Simple, SupportType.Spring, SupportType.Hinge, SupportType.Simple];
                this.RaisePropertyChanged(nameof(SupportLocation));
                this.RaisePropertyChanged(nameof(AvailableTypes));
            })
            .Subscribe();

        // Null values are skipped, so the fields keep their last loaded state. The fields are
        // written directly rather than through the setters, so a reload neither validates nor
        // calls back into SpanService.
        this.WhenAnyValue(sup => sup.Support)
            .Where(sup => sup != null)
            .Do(sup =>
            {
                _x = sup.X;
                _supportType = sup.SupportType;
                _width = sup.Width;
                _translationalStiffness = sup.TranslationalStiffness;
                _rotationalStiffness = sup.RotationalStiffness;
                _momentRedistributionFactor = sup.MomentRedistributionFactor;
                this.RaisePropertyChanged(nameof(X));
                this.RaisePropertyChanged(nameof(SupportType));
                this.RaisePropertyChanged(nameof(Width));
                this.RaisePropertyChanged(nameof(TranslationalStiffness));
                this.RaisePropertyChanged(nameof(RotationalStiffness));
                this.RaisePropertyChanged(nameof(MomentRedistributionFactor));
                this.RaisePropertyChanged(nameof(CanRedistributeMoment));
            })
            .Subscribe(_ => { }, ex => Log.Error(ex.Message));
    }

    public Support Support => _support.Value;

    public Length X
    {
        get => _x;
        set
        {
            _x = value;
            // Before it is sent to the service, X is converted to the length unit chosen in
            // settings.
            if (RaiseValidation(nameof(X)).IsValid)
            {
                _spanService.UpdateSupport(Support, x: value.ToUnit(_settingsService.LengthUnit));
            }
        }
    }

    public SupportType SupportType
    {
        get => _supportType;
        // Switching type always updates the service and runs no validation.
        set
        {
            // Store current values before switching away from Spring
            if (_supportType == SupportType.Spring)
            {
                _lastTranslationalStiffness = _translationalStiffness;
                _lastRotationalStiffness = _rotationalStiffness;
            }

            _supportType = value;

            // Example: a Spring support at 500 kN/m is switched to Fixed, so 500 is saved and zero
            // stiffnesses are sent. Switching back to Spring restores 500 and sends it again.
            if (value == SupportType.Spring)
            {
                // Restore previous values when switching to Spring
                _translationalStiffness = _lastTranslationalStiffness;
                _rotationalStiffness = _lastRotationalStiffness;
                _spanService.UpdateSupport(Support, supportType: value,
                    translationalStiffness: _translationalStiffness,
                    rotationalStiffness: _rotationalStiffness);
            }
            else
            {
                // Set zero values when switching to other types
                _spanService.UpdateSupport(Support, supportType: value,
                    translationalStiffness: ForcePerLength.Zero,
                    rotationalStiffness: RotationalStiffness.Zero);
            }
        }
    }

    public Length Width
    {
        get => _width;
        set
        {
            _width = value;
            if (RaiseValidation(nameof(Width)).IsValid)
            {
                _spanService.UpdateSupport(Support, width: value);
            }
        }
    }

    public ForcePerLength TranslationalStiffness
    {
        get => _translationalStiffness;
        set
        {
            _translationalStiffness = value;
            if (RaiseValidation(nameof(TranslationalStiffness)).IsValid)
            {
                _spanService.UpdateSupport(Support, translationalStiffness: value);
            }
        }
    }

    public RotationalStiffness RotationalStiffness
    {
        get => _rotationalStiffness;
        set
        {
            _rotationalStiffness = value;
            if (RaiseValidation(nameof(RotationalStiffness)).IsValid)
            {
                _spanService.UpdateSupport(Support, rotationalStiffness: value);
            }
        }
    }

    public double MomentRedistributionFactor
    {
        get => _momentRedistributionFactor;
        set
        {
            _momentRedistributionFactor = value;
            
            if (RaiseValidation(nameof(MomentRedistributionFactor)).IsValid)
            {
                _spanService.UpdateSupport(Support, momentRedistributionFactor: value);
            }
        }
    }

    /// <summary>
    /// Computed on every read from the current spans and this support's position in the service's
    /// support list. A support that is not in the list has index -1 and can never redistribute.
    /// Only a Support reload or RefreshCanRedistributeMoment announces a change to this value.
    /// </summary>
    public bool CanRedistributeMoment
    {
        get
        {
            var spans = _spanService.Spans.ToList();
            int supportIndex = _spanService.Supports.IndexOf(Support);
            return supportIndex >= 0 && SupportMomentRedistribution.CanRedistribute(spans, supportIndex);
        }
    }

    public void RefreshCanRedistributeMoment()
    {
        this.RaisePropertyChanged(nameof(CanRedistributeMoment));
    }

    public SupportLocation SupportLocation => Support.SupportLocation;

    public IEnumerable<SupportType> AvailableTypes
    {
        get => _availableTypes;
        set => this.RaiseAndSetIfChanged(ref _availableTypes, value);
    }

    /// <summary>
    /// Moves to the entry after the current type and wraps back to the first. Example: with Simple,
    /// Spring, Fixed and current Fixed at index 2, (2+1)%3=0 selects Simple. A current type missing
    /// from the list has index -1, so the first entry is selected. With one type or none, nothing
    /// changes.
    /// </summary>
    public void CycleToNextSupportType()
    {
        var types = AvailableTypes.ToArray();
        if (types.Length <= 1) return;
        var idx = (Array.IndexOf(types, SupportType) + 1) % types.Length;
        SupportType = types[idx];
    }
}
