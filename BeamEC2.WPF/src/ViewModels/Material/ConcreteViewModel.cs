/*
 * Wraps one concrete quality for display, sorting it into a group by its type and name tags and
 * deriving a display name that is recomputed whenever the national annex stream emits.
 */
using BeamEC2.Core.Eurocode.NationalAnnex;
using BeamEC2.Core.Material.Concrete.ConcreteQuality;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Reactive.Linq;

namespace BeamEC2.WPF.ViewModels.Material;

public class ConcreteViewModel : ViewModelBase
{
    public const string EurocodeGroup = "Eurocode 2";
    public const string Bbk04Group = "BBK 04";
    public const string Bbk94Group = "BBK 94";
    public const string CustomGroup = "Custom";
    public ConcreteViewModel(IConcreteQuality concrete, IObservable<INationalAnnex> nationalAnnex) : base("")
    {
        Concrete = concrete;
        Group = concrete is ConcreteCustom ? CustomGroup :
            concrete.Name.Contains("(BBK 94)") ? Bbk94Group :
            concrete.Name.Contains("(BBK 04)") ? Bbk04Group : EurocodeGroup;

        // Under the Norwegian 2018 annex the text before '/' is kept and every 'C' becomes 'B', so
        // "C30/37" shows as "B30"; StartWith sets the name before the annex first emits.
        nationalAnnex
            .Select(annex => annex is NorwegianNationalAnnex2018 && concrete.Name != CustomGroup
                ? concrete.Name.Split('/')[0].Replace('C', 'B')
                : concrete.Name)
            .StartWith(concrete.Name)
            .ToPropertyEx(this, x => x.Name);
    }

    [ObservableAsProperty] public string? Name { get; }
    public IConcreteQuality Concrete { get; }
    public string Group { get; }
}
