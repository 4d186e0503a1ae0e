/*
 * Writes a project to disk as indented JSON, using fixed Newtonsoft settings built once per
 * service instance.
 */
using BeamEC2.Core.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Weingartner.Json.Migration;
using UnitsNet.Serialization.JsonNet;

namespace BeamEC2.Model.Serialization;

public class SerializationService
{
    public SerializationService()
    {
        // No type names are written. Reference preservation emits $id/$ref metadata, and ReadAhead
        // lets that metadata appear anywhere in an object. Enums are written as names, and
        // UnitsNet quantities use their own converter.
        SerializationSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.None,
            Converters =
            {
                new MigrationConverter(new HashBasedDataMigrator<Newtonsoft.Json.Linq.JToken>(new JsonVersionUpdater())),
                new StringEnumConverter(),
                new UnitsNetIQuantityJsonConverter()
            },
            PreserveReferencesHandling = PreserveReferencesHandling.Objects,
            MetadataPropertyHandling = MetadataPropertyHandling.ReadAhead
        };
    }

    public JsonSerializerSettings SerializationSettings { get; }

    public void Serialize(string fileName, ContinuousBeamProject project)
    {
        var serializedProject = JsonConvert.SerializeObject(project, Formatting.Indented, SerializationSettings);
        // WriteAllText replaces any existing file content.
        File.WriteAllText(fileName, serializedProject);
    }
}
