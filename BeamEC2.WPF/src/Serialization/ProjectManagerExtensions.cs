using BeamEC2.Model.Serialization;
using Newtonsoft.Json;

namespace BeamEC2.WPF;

public static class ProjectManagerExtensions
{
    extension(ProjectManager projectManager)
    {
        /// <summary>
        /// True when the project as it stands differs from what was last saved to its file, or has
        /// not been saved in this session.
        /// </summary>
        public bool FileDirty
        {
            get
            {
                var settings = Locator.Current.GetService<SerializationService>()!.SerializationSettings;
                var current = JsonConvert.SerializeObject(Locator.Current.GetService<ProjectAdapter>()!.ToDto(), settings);
                return projectManager.LoadedProject is null
                       || current != JsonConvert.SerializeObject(projectManager.LoadedProject, settings);
            }
        }
    }
}
