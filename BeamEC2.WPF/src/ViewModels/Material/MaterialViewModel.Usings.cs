using System.Reactive;
using System.Reactive.Linq;
using BeamEC2.Core.Eurocode.NationalAnnex;
using BeamEC2.Core.Material.Concrete;
using FluentValidation;
using MahApps.Metro.Controls.Dialogs;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace BeamEC2.WPF.ViewModels.Material;

public partial class MaterialViewModel : ValidatableViewModelBase
{
}
