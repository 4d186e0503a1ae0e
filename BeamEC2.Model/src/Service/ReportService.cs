/*
 * Keeps report metadata settings, starting from the defaults and replaced by each loaded project's
 * own settings.
 */
using System.Reactive.Linq;
using BeamEC2.Core.Domain.Report;
using BeamEC2.Core.Serialization;
using BeamEC2.Model.Serialization;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace BeamEC2.Model.Service;

public class ReportService : ReactiveObject
{
	public ReportService(ProjectLoadedBus projectLoadedBus)
	{
		Settings = ReportMetadataSettings.Default;

		projectLoadedBus.ProjectLoaded
			.Do(proj =>
			{
				// Projects without report settings leave the current settings in place rather than
				// restoring the defaults.
				if (proj.ReportSettings is not null)
				{
					Settings = proj.ReportSettings;
				}
			}).Subscribe();
	}

	[Reactive] public ReportMetadataSettings Settings { get; set; }
}
