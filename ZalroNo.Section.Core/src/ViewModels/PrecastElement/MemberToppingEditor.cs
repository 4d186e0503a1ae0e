/*
 * Edits the topping of a precast member in a view. It reads the member through a supplied function
 * and sends each accepted change to the edit callback as a descriptor plus a transform of the
 * member. Show loads stored values into the backing fields without issuing edits, so a later write
 * of an equal value returns early. Numeric setters display the typed value first, then snap back
 * to the stored value unless it is a finite number above zero. Grade changes arrive through the
 * picker's event, which is subscribed in the constructor and removed in Dispose.
 */
using System;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.ViewModels.Geometry;
using ZalroNo.Section.Core.ViewModels.Materials;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.Materials.Models;
using ZalroNo.Section.Materials.Services;
using ReactiveUI;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

public sealed class MemberToppingEditor : ReactiveObject, IStructuralToppingEditor, IDisposable
{
    private readonly ConcreteGradeCatalog _catalog;
    /// <summary>
    /// Called each time a setter runs to get the current member; when it returns null, the setters
    /// and PickGrade change nothing.
    /// </summary>
    private readonly Func<Core.PrecastElement.PrecastMember?> _member;

    /// <summary>
    /// Each transform is applied to the member as it is when the edit runs, so every lambda
    /// re-checks Topping rather than reusing the topping captured in the setter.
    /// </summary>
    private readonly Action<EditDescriptor, Func<Core.PrecastElement.PrecastMember, Core.PrecastElement.PrecastMember>>
        _edit;

    /// <summary>
    /// These mirror the values last shown by Show or typed by the user; they are not read back from
    /// the member.
    /// </summary>
    private bool _isCast;
    private double? _thickness;
    private double? _daysBeforeItActs;
    private InterfaceRoughness? _roughness;
    private bool _linksCross;
    private bool _hasMesh;
    private double? _meshDiameter;
    private double? _meshSpacing;
    private double? _meshCover;

    public MemberToppingEditor(
        ConcreteGradeCatalog catalog,
        Func<Core.PrecastElement.PrecastMember?> member,
        Action<EditDescriptor, Func<Core.PrecastElement.PrecastMember, Core.PrecastElement.PrecastMember>> edit)
    {
        _catalog = catalog ?? throw new ArgumentNullException(nameof(catalog));
        _member = member ?? throw new ArgumentNullException(nameof(member));
        _edit = edit ?? throw new ArgumentNullException(nameof(edit));

        GradePicker = new GradePickerViewModel(catalog)
        {
            OffersLibraryActions = false,
            OffersQuickAccess = false,
        };
        GradePicker.GradeSelected += PickGrade;
    }

    public GradePickerViewModel GradePicker { get; }

    public bool OffersCastingAge => false;

    /// <summary>
    /// Always reads null; the setter ignores the value and only raises a change, so a bound view
    /// reads null back.
    /// </summary>
    public double? CastingAge
    {
        get => null;
        set => this.RaisePropertyChanged(nameof(CastingAge));
    }

    public bool CastingAgeIsUnstated => false;

    public bool OffersDaysBeforeItActs => true;

    public double? DaysBeforeItActs
    {
        get => _daysBeforeItActs;
        set
        {
            if (value == _daysBeforeItActs)
                return;

            var member = _member();
            if (member is null)
                return;
            // A days edit is accepted only when the member already holds a value; when it holds
            // null the setter returns before storing anything.
            if (member.DaysBeforeTheToppingActsWithTheSlab is not { } held)
                return;

            // The typed value is stored first so the view shows it. A null, non-finite or
            // non-positive entry, such as 0 or -3, then resets the field to the held value, for
            // example 28.
            this.RaiseAndSetIfChanged(ref _daysBeforeItActs, value);

            if (value is not { } typed || !double.IsFinite(typed) || typed <= 0d)
            {
                this.RaiseAndSetIfChanged(ref _daysBeforeItActs, held);
                return;
            }

            // An entry equal to the held value, for example one left by that reset, issues no
            // edit.
            if (typed == held)
                return;

            _edit(
                EditDescriptors.SetPrecastMemberToppingDaysBeforeItActs(member.Name,
                    PrecastToppingCopy.Days(typed)),
                current => current.Topping is null ? current : current.WithToppingActingAfter(typed));
        }
    }

    public bool IsCast
    {
        get => _isCast;
        set
        {
            if (value == _isCast)
                return;

            var member = _member();
            if (member is null)
                return;

            // True seeds the topping with PrecastTopping.Seed and false removes it. Thickness,
            // mesh and the other fields are not refreshed here.
            this.RaiseAndSetIfChanged(ref _isCast, value);
            if (value)
                _edit(
                    EditDescriptors.CastPrecastMemberTopping(member.Name),
                    current => current.WithTopping(Core.PrecastElement.PrecastTopping.Seed));
            else
                _edit(
                    EditDescriptors.RemovePrecastMemberTopping(member.Name),
                    current => current.WithoutTopping());
        }
    }

    public double? Thickness
    {
        get => _thickness;
        set
        {
            if (value == _thickness)
                return;

            var member = _member();
            // Thickness can change only while the member has a topping.
            if (member?.Topping is not { } topping)
                return;

            this.RaiseAndSetIfChanged(ref _thickness, value);

            // This uses the same reset as DaysBeforeItActs: typing -5 over a stored 60 shows -5,
            // then shows 60 again without an edit.
            if (value is not { } typed || !double.IsFinite(typed) || typed <= 0d)
            {
                this.RaiseAndSetIfChanged(ref _thickness, topping.Thickness_mm);
                return;
            }

            if (typed == topping.Thickness_mm)
                return;

            _edit(
                EditDescriptors.SetPrecastMemberToppingThickness(member.Name,
                    PrecastToppingCopy.ThicknessInMm(typed)),
                current => current.Topping is { } held
                    ? current.WithTopping(held with {Thickness_mm = typed})
                    : current);
        }
    }

    public InterfaceRoughness? Roughness
    {
        get => _roughness;
        set
        {
            // A null choice is refused by raising a change, so the view re-reads the unchanged
            // _roughness.
            if (value is not { } typed)
            {
                this.RaisePropertyChanged(nameof(Roughness));
                return;
            }

            var member = _member();
            // A missing topping or an unchanged roughness is also refused by raising a change
            // only.
            if (member?.Topping is not { } topping || topping.Roughness == typed)
            {
                this.RaisePropertyChanged(nameof(Roughness));
                return;
            }

            this.RaiseAndSetIfChanged(ref _roughness, typed);
            _edit(
                EditDescriptors.SetPrecastMemberToppingInterface(member.Name, StructuralToppingCopy.Of(typed)),
                current => current.Topping is { } held ? current.WithTopping(held with {Roughness = typed}) : current);
        }
    }

    /// <summary>
    /// This is false when there is no topping at all, and true only for a topping whose roughness
    /// is null.
    /// </summary>
    public bool RoughnessIsUnstated =>
        _member() is {Topping: { } topping} && topping.Roughness is null;

    public bool OffersLinksAcrossTheInterface => true;

    public bool LinksCrossTheInterface
    {
        get => _linksCross;
        set
        {
            if (value == _linksCross)
                return;

            var member = _member();
            if (member?.Topping is null)
                return;

            this.RaiseAndSetIfChanged(ref _linksCross, value);
            // The descriptor follows the direction of the change, while one transform writes
            // either value.
            _edit(value
                    ? EditDescriptors.CountPrecastMemberLinksAcrossTheInterface(member.Name)
                    : EditDescriptors.StopCountingPrecastMemberLinksAcrossTheInterface(member.Name),
                current => current.Topping is { } held ? current.WithTopping(held with {LinksCrossTheInterface = value}) : current);
        }
    }

    public bool HasMesh
    {
        get => _hasMesh;
        set
        {
            if (value == _hasMesh)
                return;

            var member = _member();
            if (member?.Topping is null)
                return;

            this.RaiseAndSetIfChanged(ref _hasMesh, value);
            // Turning the mesh on seeds it with ToppingMeshState.Seed, and turning it off sets
            // Mesh to null on the topping.
            if (value)
                _edit(
                    EditDescriptors.PutPrecastMemberToppingMesh(member.Name),
                    current => current.Topping is { } held
                        ? current.WithTopping(held with {Mesh = ToppingMeshState.Seed})
                        : current);
            else
                _edit(
                    EditDescriptors.RemovePrecastMemberToppingMesh(member.Name),
                    current => current.Topping is { } held ? current.WithTopping(held with {Mesh = null}) : current);
        }
    }

    public double? MeshDiameter
    {
        get => _meshDiameter;
        // All three mesh dimensions go through SetMesh, each with its own reader and writer for
        // one field of the mesh record.
        set => SetMesh(ref _meshDiameter, value, nameof(MeshDiameter), mesh => mesh.Diameter_mm,
            (mesh, typed) => mesh with {Diameter_mm = typed});
    }

    public double? MeshSpacing
    {
        get => _meshSpacing;
        set => SetMesh(ref _meshSpacing, value, nameof(MeshSpacing), mesh => mesh.Spacing_mm,
            (mesh, typed) => mesh with {Spacing_mm = typed});
    }

    public double? MeshCover
    {
        get => _meshCover;
        set => SetMesh(ref _meshCover, value, nameof(MeshCover), mesh => mesh.Cover_mm,
            (mesh, typed) => mesh with {Cover_mm = typed});
    }

    /// <summary>
    /// Copies stored state into the fields, raising only those that change, and never calls _edit.
    /// A null topping clears the thickness, roughness and mesh fields and sets the flags to false.
    /// </summary>
    public void Show(Core.PrecastElement.PrecastTopping? topping, double? daysBeforeItActs)
    {
        this.RaiseAndSetIfChanged(ref _daysBeforeItActs, daysBeforeItActs);
        this.RaiseAndSetIfChanged(ref _isCast, topping is not null);
        this.RaiseAndSetIfChanged(ref _thickness, topping?.Thickness_mm);
        this.RaiseAndSetIfChanged(ref _roughness, topping?.Roughness);
        // RoughnessIsUnstated has no backing field, so it is raised explicitly after the
        // roughness.
        this.RaisePropertyChanged(nameof(RoughnessIsUnstated));
        this.RaiseAndSetIfChanged(ref _linksCross, topping?.LinksCrossTheInterface ?? false);
        GradePicker.ShowSelectedByName(topping?.Grade.Name);
        var mesh = topping?.Mesh;
        this.RaiseAndSetIfChanged(ref _hasMesh, mesh is not null);
        this.RaiseAndSetIfChanged(ref _meshDiameter, mesh?.Diameter_mm);
        this.RaiseAndSetIfChanged(ref _meshSpacing, mesh?.Spacing_mm);
        this.RaiseAndSetIfChanged(ref _meshCover, mesh?.Cover_mm);
    }

    /// <summary>
    /// The handler is detached before the picker is disposed.
    /// </summary>
    public void Dispose()
    {
        GradePicker.GradeSelected -= PickGrade;
        GradePicker.Dispose();
    }

    /// <summary>
    /// The field is passed by ref so one routine can update whichever of the three mesh fields
    /// called it, using the given property name for notifications.
    /// </summary>
    private void SetMesh(
        ref double? field,
        double? value,
        string property,
        Func<ToppingMeshState, double> read,
        Func<ToppingMeshState, double, ToppingMeshState> write)
    {
        if (value == field)
            return;

        // Mesh values change only when the member has a topping that has a mesh.
        if (_member() is not {Topping: {Mesh: { } mesh}} edited)
            return;

        this.RaiseAndSetIfChanged(ref field, value, property);

        // For example, with a stored diameter of 10, typing NaN shows NaN and then resets the
        // field to 10.
        if (value is not { } typed || !double.IsFinite(typed) || typed <= 0d)
        {
            this.RaiseAndSetIfChanged(ref field, read(mesh), property);
            return;
        }

        if (typed == read(mesh))
            return;

        // The revised mesh only feeds the descriptor. The transform writes the typed value into
        // the mesh held by the member at apply time, so the other mesh dimensions come from that
        // member.
        var revised = write(mesh, typed);
        _edit(EditDescriptors.SetPrecastMemberToppingMesh(edited.Name, PrecastToppingCopy.MeshOf(revised)),
            member => member.Topping is {Mesh: { } held} topping
                ? member.WithTopping(topping with {Mesh = write(held, typed)})
                : member);
    }

    private void PickGrade(GradeChoice choice)
    {
        var member = _member();
        if (member?.Topping is not { } topping)
            return;

        // An id the catalog cannot resolve puts the picker back to the topping's current grade
        // name.
        var definition = _catalog.Definition(choice.Id);
        if (definition is null)
        {
            GradePicker.ShowSelectedByName(topping.Grade.Name);
            return;
        }

        // Choosing the grade the topping already has issues no edit.
        if (Equals(topping.Grade, definition.Grade))
            return;

        _edit(
            EditDescriptors.SetPrecastMemberToppingConcrete(member.Name, definition.Grade.Name),
            current => current.Topping is { } held ? current.WithTopping(held with {Grade = definition.Grade}) : current);
    }
}
