/*
 * Reads a ContinuousBeamProject from a JSON file with Json.NET, using one settings object built
 * once in the constructor. The settings preserve object references, use no type names, and
 * register a migration converter followed by unit, list and domain-type converters. One in-memory
 * trace writer is shared by every load and is never cleared, so a failure dump can include
 * messages from earlier calls on the same instance.
 */
using BeamEC2.Core.Serialization;
using BeamEC2.Core.Serialization.Converters;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Serilog;
using UnitsNet.Serialization.JsonNet;
using Weingartner.Json.Migration;

namespace BeamEC2.Model.Serialization;

public class DeserializationService
{
    /// <summary>
    /// The trace writer collects Json.NET's diagnostic messages so a failed load can log them
    /// alongside the exception.
    /// </summary>
    private readonly MemoryTraceWriter _traceWriter = new MemoryTraceWriter();

    /// <summary>
    /// ReadAhead lets Json.NET find $id and $ref metadata even when it is not the first property in
    /// an object.
    /// </summary>
    public DeserializationService() =>
        DeserializationSettings = new JsonSerializerSettings
        {
            TraceWriter = _traceWriter,
            TypeNameHandling = TypeNameHandling.None,
            PreserveReferencesHandling = PreserveReferencesHandling.All,
            ReferenceLoopHandling = ReferenceLoopHandling.Serialize,
            MetadataPropertyHandling = MetadataPropertyHandling.ReadAhead,
            Converters =
            {
                new NullTolerantMigrationConverter(new HashBasedDataMigrator<Newtonsoft.Json.Linq.JToken>(new JsonVersionUpdater())),
                new UnitsNetIQuantityJsonConverter(),
                new SourceListConverter<Core.Domain.Loads.LoadBase>(),
                new SourceListConverter<Core.Domain.Geometry.Reinforcement.LongitudinalReinforcementGroup>(),

                new NationalAnnexConverter(),
                new ConcreteQualityConverter(),
                new ReinforcementQualityConverter(),
                new LoadJsonConverter(),

                new CrossSectionJsonConverter()
            },
        };

    public JsonSerializerSettings DeserializationSettings { get; }

    /// <summary>
    /// Any read or parse failure is logged and rethrown, so callers decide whether to recover.
    /// </summary>
    public ContinuousBeamProject Deserialize(string fileName)
    {
        // File-read errors, such as a missing file or denied access, reach the same handler as
        // JSON parse and converter errors.
        try
        {
            string text = File.ReadAllText(fileName);
            return JsonConvert.DeserializeObject<ContinuousBeamProject>(text, DeserializationSettings);
        }
        catch (Exception ex)
        {
            Log.Error(ex.Message);
            // Dumps the collected trace after the exception message, giving context for where the
            // JSON read stopped.
            Log.Error(_traceWriter.ToString());
            throw;
        }
    }
}
