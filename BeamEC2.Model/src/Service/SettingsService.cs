/*
 * Holds the unit choices used to enter and show quantities, plus a label string for each quantity.
 * Each unit property raises a change notification only when its value really changes. Each label
 * is an ObservableAsPropertyHelper fed by a one-value Observable.Return, so in this code the
 * labels keep their constant text and do not follow the unit properties. The defaults of the unit
 * fields match that text: kilonewton with "kN", millimetre with "mm", megapascal with "MPa", and
 * so on.
 */
using System.Reactive.Linq;
using ReactiveUI;
using UnitsNet.Units;

namespace BeamEC2.Model.Service;

public class SettingsService : ReactiveObject
{
    /// <summary>
    /// Not initialised, so it starts as the enum's zero value.
    /// </summary>
    private ReinforcementZInputMode _reinforcementZInputMode;

    private ForceUnit _forceUnit = ForceUnit.Kilonewton;
    private TorqueUnit _momentUnit = TorqueUnit.KilonewtonMeter;
    private LengthUnit _lengthUnit = LengthUnit.Millimeter;
    private ForcePerLengthUnit _forcePerLengthUnit = ForcePerLengthUnit.KilonewtonPerMeter;
    private RotationalStiffnessUnit _rotationalStiffnessUnit = RotationalStiffnessUnit.KilonewtonMeterPerRadian;
    private AreaUnit _areaUnit = AreaUnit.SquareMillimeter;
    private PressureUnit _pressureUnit = PressureUnit.Megapascal;

    public SettingsService()
    {
        // The initial values are built from this prefix, for example "kN" + "m" gives "kNm" and
        // "kN" + "/m" gives "kN/m". They equal the emitted text, so each label reads the same
        // before and after the observable delivers its value.
        var constDefault = "kN";
        // The helpers are readonly fields, so ToProperty has to run here in the constructor, and
        // each one raises a change for the property named by nameof.
        _forceUnitString = Observable.Return<string>("kN").ToProperty(this, nameof(ForceUnitString), initialValue: constDefault);
        _momentUnitString = Observable.Return<string>("kNm").ToProperty(this, nameof(MomentUnitString), initialValue: constDefault + "m");
        _lengthUnitString = Observable.Return<string>("mm").ToProperty(this, nameof(LengthUnitString), initialValue: "mm");
        _forcePerLengthUnitString = Observable.Return<string>("kN/m").ToProperty(this, nameof(ForcePerLengthUnitString), initialValue: constDefault + "/m");
        _areaUnitString = Observable.Return<string>("mm²").ToProperty(this, nameof(AreaUnitString), initialValue: "mm²");
        _pressureUnitString = Observable.Return<string>("MPa").ToProperty(this, nameof(PressureUnitString), initialValue: "MPa");
        _rotationalStiffnessUnitString = Observable.Return<string>("kNm/rad")
            .ToProperty(this, nameof(RotationalStiffnessUnitString), initialValue: constDefault + "m/rad");
    }

    /// <summary>
    /// Each of these setters writes its field and notifies only when the value differs, so
    /// assigning the same unit raises no event.
    /// </summary>
    public ForceUnit ForceUnit
    {
        get => _forceUnit;
        set => this.RaiseAndSetIfChanged(ref _forceUnit, value);
    }

    public TorqueUnit MomentUnit
    {
        get => _momentUnit;
        set => this.RaiseAndSetIfChanged(ref _momentUnit, value);
    }

    public LengthUnit LengthUnit
    {
        get => _lengthUnit;
        set => this.RaiseAndSetIfChanged(ref _lengthUnit, value);
    }

    public ForcePerLengthUnit ForcePerLengthUnit
    {
        get => _forcePerLengthUnit;
        set => this.RaiseAndSetIfChanged(ref _forcePerLengthUnit, value);
    }
    
    public RotationalStiffnessUnit RotationalStiffnessUnit
    {
        get => _rotationalStiffnessUnit;
        set => this.RaiseAndSetIfChanged(ref _rotationalStiffnessUnit, value);
    }
    

    public AreaUnit AreaUnit
    {
        get => _areaUnit;
        set => this.RaiseAndSetIfChanged(ref _areaUnit, value);
    }

    public PressureUnit PressureUnit
    {
        get => _pressureUnit;
        set => this.RaiseAndSetIfChanged(ref _pressureUnit, value);
    }

    /// <summary>
    /// Changes notify subscribers in the same way as the unit properties.
    /// </summary>
    public ReinforcementZInputMode ReinforcementZInputMode
    {
        get => _reinforcementZInputMode;
        set => this.RaiseAndSetIfChanged(ref _reinforcementZInputMode, value);
    }

    /// <summary>
    /// Each label getter returns the helper's latest value, which is set to the initialValue when
    /// the helper is created.
    /// </summary>
    private readonly ObservableAsPropertyHelper<string> _forceUnitString;
    public string ForceUnitString => _forceUnitString.Value;

    private readonly ObservableAsPropertyHelper<string> _momentUnitString;
    public string MomentUnitString => _momentUnitString.Value;

    private readonly ObservableAsPropertyHelper<string> _lengthUnitString;
    public string LengthUnitString => _lengthUnitString.Value;

    private readonly ObservableAsPropertyHelper<string> _forcePerLengthUnitString;
    public string ForcePerLengthUnitString => _forcePerLengthUnitString.Value;

    private readonly ObservableAsPropertyHelper<string> _areaUnitString;
    public string AreaUnitString => _areaUnitString.Value;

    private readonly ObservableAsPropertyHelper<string> _pressureUnitString;
    public string PressureUnitString => _pressureUnitString.Value;

    private readonly ObservableAsPropertyHelper<string> _rotationalStiffnessUnitString;
    /// <summary>
    /// The text is fixed as "kNm/rad" and does not depend on RotationalStiffnessUnit.
    /// </summary>
    public string RotationalStiffnessUnitString => _rotationalStiffnessUnitString.Value;
}
