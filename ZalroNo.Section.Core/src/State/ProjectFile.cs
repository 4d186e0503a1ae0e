/*
 * Holds a saved project as a schema version plus an ApplicationState payload, together with the
 * JSON rewrite steps that bring older persisted documents forward. Each Migrate_N receives the
 * JsonNode tree, edits the objects under "state" in place when the parts it looks for are present,
 * and returns the same tree; a document lacking those parts passes through unchanged. Several
 * steps write enum values as integer ordinals, and Migrate_59 walks the paths in
 * PersistedEnumSites to replace such ordinals with names from the Frozen tables, so ordinals
 * written anywhere must agree with those tables. Lookups shared by the steps are built once in the
 * static constructor, and several steps throw rather than guess when a stored value has no
 * mapping.
 */
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using ZalroNo.DesignCodes.Eurocode2.Materials;
using ZalroNo.Persistence;
using ZalroNo.Section.DomainObjects.Materials.Prestress;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// On-disk envelope for a project: a schema <see cref="Version"/> and the
/// <see cref="ApplicationState"/> payload. <see cref="ApplicationState.Normalised"/>
/// runs on the payload whenever it is set. The <c>Migrate_N</c> steps rewrite the
/// persisted <c>{ "version": N, "state": … }</c> document into the next schema version.
/// </summary>
[Migratable(106)]
public sealed record ProjectFile
{
    #region Frozen wire enums

    /// <summary>
    /// The frozen ordinal → name vocabulary of every persisted enum that
    /// <c>Migrate_59</c> renames.
    /// </summary>
    internal static class Frozen
    {
        /// <summary>
        /// Keys are the integers older files stored. Migrate_53 writes 2 here for hollow-core
        /// sections and Migrate_58 tests for 1 or 2, so those numbers and this table must keep
        /// naming the same members. Migrate_88 and Migrate_91 compare memberType against the name
        /// "Slab", the form this table produces.
        /// </summary>
        internal static readonly Dictionary<int, string> MemberType = new()
        {
            [0] = "Beam",
            [1] = "Slab",
            [2] = "HollowCoreSlab",
        };

        /// <summary>
        /// Ordinal 1 is what ReinforcementGradeNode_v36 and UnclassifiedGradeNode_v38 write for
        /// plain bars and 0 what they write otherwise, so a grade they build reads back as Plain or
        /// HighBond once Migrate_59 renames its bond field.
        /// </summary>
        internal static readonly Dictionary<int, string> BondType = new()
        {
            [0] = "HighBond",
            [1] = "Plain",
            [2] = "Profiled",
        };

        /// <summary>
        /// Applied to the source field of the elongation and hardening-ratio entries of every grade
        /// slot; a source that is already a string is left alone, so only numeric sources are
        /// rewritten.
        /// </summary>
        internal static readonly Dictionary<int, string> MaterialValueSource = new()
        {
            [0] = "Tabulated",
            [1] = "Expression",
            [2] = "CodeMinimum",
            [3] = "PublishedMinimum",
            [4] = "Published",
            [5] = "UserSupplied",
        };

        /// <summary>
        /// These ordinals must agree with ImposedOrdinal_v24, which writes them into imposed action
        /// nodes; CategoryC, for example, is 2 in both.
        /// </summary>
        internal static readonly Dictionary<int, string> ImposedCategory = new()
        {
            [0] = "CategoryA", [1] = "CategoryB", [2] = "CategoryC", [3] = "CategoryD",
            [4] = "CategoryE", [5] = "CategoryF", [6] = "CategoryG", [7] = "CategoryH",
        };

        /// <summary>
        /// Must agree with SnowOrdinal_v24 in the same way; SnowNordic is 2 in both, so a Nordic
        /// snow load built by Migrate_24 reads back under its own name.
        /// </summary>
        internal static readonly Dictionary<int, string> SnowClass = new()
        {
            [0] = "SnowAbove1000m", [1] = "SnowBelow1000m", [2] = "SnowNordic",
            [3] = "SnowZone1", [4] = "SnowZone2", [5] = "SnowZone3Plus",
        };

        /// <summary>
        /// Shared by the load-combination limit state and by every evaluated and code-prescribed
        /// field of the three override groups that MoveOverrideTriple folds together.
        /// </summary>
        internal static readonly Dictionary<int, string> LimitState = new()
        {
            [0] = "ULS", [1] = "EQU", [2] = "SLS_Characteristic",
            [3] = "SLS_Frequent", [4] = "SLS_QuasiPermanent", [5] = "ACC",
        };

        internal static readonly Dictionary<int, string> CementClass = new()
        {
            [0] = "Slow", [1] = "Normal", [2] = "Rapid",
        };

        internal static readonly Dictionary<int, string> DryingExposureMode = new()
        {
            [0] = "AllSidesExposed", [1] = "BySides", [2] = "Manual",
        };

        /// <summary>
        /// Numbering starts at 1, so a stored relaxation class of 0 has no name and Renamed throws
        /// through Unmapped instead of picking one.
        /// </summary>
        internal static readonly Dictionary<int, string> RelaxationClass = new()
        {
            [1] = "Class1", [2] = "Class2", [3] = "Class3",
        };

        internal static readonly Dictionary<int, string> UlsLoadPath = new()
        {
            [0] = "Proportional", [1] = "ConstantAxial",
        };

        /// <summary>
        /// Migrate_41 copies the old minimumEccentricity integer into minimumEccentricityMode
        /// unchanged, so that integer is named through this table.
        /// </summary>
        internal static readonly Dictionary<int, string> MinimumEccentricityMode = new()
        {
            [0] = "Resultant", [1] = "PerAxis", [2] = "NotApplied",
        };

        internal static readonly Dictionary<int, string> ProfiledBarBondSource = new()
        {
            [0] = "Bbk04", [1] = "En1992",
        };

        /// <summary>
        /// Ordinal 18 has no entry. Because this table serves DeactivatedChecksPath,
        /// RenameArrayElements drops an 18 from the deactivated list instead of throwing, whereas
        /// an unmapped number at any other site stops the migration.
        /// </summary>
        internal static readonly Dictionary<int, string> DesignCheckType = new()
        {
            [0] = "UlsBending", [1] = "UlsShear", [2] = "UlsTorsion",
            [3] = "UlsShearTorsionInteraction", [4] = "SlsConcreteStress",
            [5] = "SlsConcreteStressQuasiPermanent", [6] = "SlsSteelStress",
            [7] = "SlsCrackWidth", [8] = "DetailingReinforcement",
            [9] = "DetailingBarSpacing", [10] = "DetailingCover",
            [11] = "DetailingStirrups", [12] = "PrestressJacking",
            [13] = "PrestressInitialForce", [14] = "PrestressTransferConcrete",
            [15] = "SlsPrestressTendonStress", [16] = "PrestressDecompression",
            [17] = "DetailingMinShearReinforcement", [19] = "DetailingSlabMaxSpacing",
            [20] = "SlsMinReinforcementCrackControl", [21] = "SlsRestraintCrackWidth",
            [22] = "UlsLongitudinalChordAdequacy", [23] = "HollowCoreWebShear",
            [24] = "HollowCoreFilledCoreShear", [25] = "HollowCoreToppingShearTension",
            [26] = "HollowCoreSpallingAtRelease",
            [27] = "ProductStandardNotIdentified", [28] = "DetailingTendonSpacing",
            [29] = "SlsSkinReinforcement", [30] = "UlsWebFlangeShear",
        };

        /// <summary>
        /// Used for the rock field of the edge, end and internal restraint aggregate entries; their
        /// sand field uses AggregateSand.
        /// </summary>
        internal static readonly Dictionary<int, string> AggregateType = new()
        {
            [0] = "ChertOrFlint", [1] = "Quartzite", [2] = "Sandstone",
            [3] = "Marble", [4] = "SiliceousLimestone", [5] = "Granite",
            [6] = "Dolerite", [7] = "Basalt", [8] = "Limestone",
            [9] = "GlacialGravel", [10] = "Lytag", [11] = "LytagWithNaturalFines",
        };

        internal static readonly Dictionary<int, string> AggregateSand = new()
        {
            [0] = "SandFromSameRock", [1] = "SiliceousSand",
        };

        internal static readonly Dictionary<int, string> ExposureClass = new()
        {
            [0] = "X0", [1] = "XC1", [2] = "XC2", [3] = "XC3", [4] = "XC4",
            [5] = "XD1", [6] = "XD2", [7] = "XD3", [8] = "XS1", [9] = "XS2", [10] = "XS3",
        };

        internal static readonly Dictionary<int, string> FreezeThawClass = new()
        {
            [0] = "XF1", [1] = "XF2", [2] = "XF3", [3] = "XF4",
        };

        internal static readonly Dictionary<int, string> LifeClass = new()
        {
            [0] = "L20", [1] = "L50", [2] = "L100",
        };

        internal static readonly Dictionary<int, string> CorrosionSensitivity = new()
        {
            [0] = "NonSensitive", [1] = "Sensitive",
        };

        internal static readonly Dictionary<int, string> StructuralClass = new()
        {
            [0] = "S1", [1] = "S2", [2] = "S3", [3] = "S4", [4] = "S5", [5] = "S6",
        };

        internal static readonly Dictionary<int, string> PCKlinker = new()
        {
            [0] = "AtLeast80", [1] = "LessThan80",
        };
    }

    #endregion

    /// <summary>The schema version this build writes, read off <c>[Migratable]</c>.</summary>
    public static int CurrentSchemaVersion { get; } =
        (typeof(ProjectFile).GetCustomAttribute<MigratableAttribute>()
            ?? throw new InvalidOperationException($"{nameof(ProjectFile)} has no [Migratable] attribute.")
        ).CurrentVersion;

    /// <summary>
    /// The persisted file's <c>version</c>; a direct construction defaults to
    /// <see cref="CurrentSchemaVersion"/>.
    /// </summary>
    public int Version { get; init; } = CurrentSchemaVersion;

    /// <summary>
    /// The project's payload, normalised on the way in.
    /// </summary>
    public required ApplicationState State
    {
        get;
        // Stores through the compiler-provided backing field, so Normalised runs once per
        // assignment and the getter hands back the stored normalised value without recomputing it.
        init => field = value.Normalised();
    }

    /// <summary>
    /// The oldest on-disk schema version that can be opened.
    /// </summary>
    public const int MinSupportedVersion = 2;

    /// <summary>
    /// Force components that Migrate_58 zeroes on slab and hollow-core members. Like the other
    /// readonly lookups below, it is assigned in the static constructor.
    /// </summary>
    private static readonly string[] OutOfScopeForceKeys;

    /// <summary>
    /// Pairs each per-cage stirrup key with the default key whose value Migrate_54 copies into it,
    /// or whose absence makes Migrate_54 remove it.
    /// </summary>
    private static readonly (string Key, string DefaultKey)[] ClearedCageKeys;

    /// <summary>
    /// Maps a grade designation to a factory rather than to a node, so each call yields a fresh
    /// JsonObject; a JsonNode can have only one parent, and a single shared node could not be
    /// attached to the steel grade and both stirrup grades of the same document.
    /// </summary>
    private static readonly Dictionary<string, Func<JsonObject>> FormingByDesignation;

    /// <summary>
    /// Keys Migrate_91 drops when it turns a slab's stirrups into a smearedLinks object.
    /// </summary>
    private static readonly string[] KeysSmearedLinksNeverRead;

    /// <summary>
    /// Keys Migrate_91 drops when it turns a non-slab member's stirrups into a closedLink object;
    /// transverseSpacing is the value Migrate_88 derives for slabs.
    /// </summary>
    private static readonly string[] TransverseKeysAClosedLinkNeverReads;

    /// <summary>
    /// Each entry pairs a dotted path from the document root with the table that names its
    /// ordinals; as RenameOrdinals parses them, a segment ending in [*] is an array of objects to
    /// descend into and one ending in [] is an array of numbers to rename.
    /// </summary>
    private static readonly (string Path, IReadOnlyDictionary<int, string> Names)[] PersistedEnumSites;

    /// <summary>
    /// Serves both as a PersistedEnumSites path and as the marker RenameArrayElements compares
    /// against, so both uses must keep exactly this string.
    /// </summary>
    private const string DeactivatedChecksPath = "state.designCheckSettings.deactivatedChecks[]";

    /// <summary>
    /// Parsed by Migrate_85 only when the stirrups carry no grade of their own, and parsed anew on
    /// each use so every flange gets its own node. Its bond and source values are already names,
    /// not ordinals.
    /// </summary>
    private const string StirrupDefaultGrade_v85 =
        "{\r\n" +
        "  \"name\": \"B500B\",\r\n" +
        "  \"fyk_MPa\": 500,\r\n" +
        "  \"ductility\": {\r\n" +
        "    \"$type\": \"B\",\r\n" +
        "    \"epsilonUk_Percent\": { \"value\": 5, \"source\": \"CodeMinimum\" },\r\n" +
        "    \"hardeningRatio\": { \"value\": 1.08, \"source\": \"CodeMinimum\" }\r\n" +
        "  },\r\n" +
        "  \"bond\": \"HighBond\",\r\n" +
        "  \"forming\": {\r\n" +
        "    \"$type\": \"heatTreated\",\r\n" +
        "    \"sourceReference\": \"Engström (Chalmers 2007) p. 4-29\"\r\n" +
        "  },\r\n" +
        "  \"esOverride\": null\r\n" +
        "}";

    /// <summary>
    /// Migrate_103 treats a missing manual creep coefficient as equal to this value, so an absent
    /// entry counts as left at the default.
    /// </summary>
    private const double OldDefaultCreep_v100 = 0d;

    /// <summary>
    /// Migrate_103 likewise treats a missing manual shrinkage strain as this value; the comparison
    /// is exact, so any other stored strain counts as changed.
    /// </summary>
    private const double OldDefaultShrinkage_v100 = 0.0003;

    /// <summary>
    /// Drops two creep-shrinkage keys. A state without a creepShrinkage object passes through
    /// untouched, the pattern most steps below follow.
    /// </summary>
    private static JsonNode Migrate_3(JsonNode data)
    {
        if (data["state"]?["creepShrinkage"] is JsonObject creepShrinkage)
        {
            creepShrinkage.Remove("useAutoH0");
            creepShrinkage.Remove("manualH0_mm");
        }

        return data;
    }

    private static JsonNode Migrate_4(JsonNode data)
    {
        if (data["state"]?["stirrups"] is JsonObject stirrups)
        {
            stirrups.Remove("cover");
            stirrups.Remove("defaultCover");
        }

        return data;
    }

    private static JsonNode Migrate_5(JsonNode data)
    {
        if (data["state"]?["reinforcement"] is JsonObject reinforcement)
        {
            reinforcement.Remove("defaultCover");
        }

        return data;
    }

    /// <summary>
    /// Non-object entries in the bar list are skipped rather than failing the step.
    /// </summary>
    private static JsonNode Migrate_7(JsonNode data)
    {
        if (data["state"]?["reinforcement"]?["bars"] is JsonArray bars)
        {
            foreach (var bar in bars)
            {
                if (bar is JsonObject barObject)
                {
                    barObject.Remove("steelGrade");
                }
            }
        }

        return data;
    }

    /// <summary>
    /// Replaces the flat bonded flag and duct diameter with a tagged system object and moves the
    /// stress and strand area onto unit-suffixed keys.
    /// </summary>
    private static JsonNode Migrate_11(JsonNode data)
    {
        if (data["state"]?["prestressing"] is not JsonObject prestressing)
        {
            return data;
        }

        // A missing flag counts as bonded, giving the pre system with no duct diameter; an
        // unbonded entry without ductDiameter gets a diameter of 0.
        var isBonded = prestressing["isBonded"]?.GetValue<bool>() ?? true;
        var ductDiameter = prestressing["ductDiameter"]?.GetValue<double>() ?? 0d;

        prestressing["system"] = isBonded
            ? new JsonObject { ["$type"] = "pre" }
            : new JsonObject { ["$type"] = "postUnbonded", ["ductDiameter_mm"] = ductDiameter };

        // prestressStress is copied only when present; without it no initialStress_MPa is written
        // here, and Migrate_61 supplies defaultInitialStress_MPa from its own fallback when
        // neither key exists.
        if (prestressing["prestressStress"] is { } prestressStress)
        {
            prestressing["initialStress_MPa"] = prestressStress.GetValue<double>();
        }

        // Losses start as manual with both components zero, regardless of what the old block held.
        prestressing["losses"] = new JsonObject
        {
            ["$type"] = "manual",
            ["elasticLoss_MPa"] = 0d,
            ["timeDependentLoss_MPa"] = 0d,
        };

        if (prestressing["individualStrandArea"] is { } strandArea)
        {
            prestressing["individualStrandArea_mm2"] = strandArea.GetValue<double>();
        }

        // Every migrated prestressing block gets this fixed strand grade name, and
        // characteristicStrength is removed below without being read.
        prestressing["strandGrade"] = "Y1860S";

        // The old keys are removed last because the values above were read from them first.
        prestressing.Remove("isBonded");
        prestressing.Remove("ductDiameter");
        prestressing.Remove("characteristicStrength");
        prestressing.Remove("prestressStress");
        prestressing.Remove("individualStrandArea");
        return data;
    }

    private static JsonNode Migrate_15(JsonNode data)
    {
        if (data["state"]?["prestressing"] is not JsonObject prestressing)
        {
            return data;
        }

        // Both nodes are detached from prestressing before being placed in layout, since a
        // JsonNode that still has a parent cannot be added to another object. Missing values
        // become an empty strand list and an area of 150.
        var strands = prestressing["strands"];
        var strandArea = prestressing["individualStrandArea_mm2"];
        prestressing.Remove("strands");
        prestressing.Remove("individualStrandArea_mm2");

        prestressing["layout"] = new JsonObject
        {
            ["$type"] = "discrete",
            ["strands"] = strands ?? new JsonArray(),
            ["individualStrandArea_mm2"] = strandArea ?? JsonValue.Create(150d),
        };
        return data;
    }

    private static JsonNode Migrate_17(JsonNode data)
    {
        if (data["state"] is not JsonObject state)
        {
            return data;
        }

        if (state["useParabolicRectangular"] is { } useParabolic)
        {
            // The target object is created when absent so the moved flag is not lost.
            if (state["concrete"] is not JsonObject concrete)
            {
                concrete = new JsonObject();
                state["concrete"] = concrete;
            }

            concrete["useParabolicRectangular"] = useParabolic.GetValue<bool>();
            state.Remove("useParabolicRectangular");
        }

        if (state["includeSteelHardening"] is { } includeHardening)
        {
            if (state["steel"] is not JsonObject steel)
            {
                steel = new JsonObject();
                state["steel"] = steel;
            }

            steel["includeHardening"] = includeHardening.GetValue<bool>();
            state.Remove("includeSteelHardening");
        }

        return data;
    }

    private static JsonNode Migrate_18(JsonNode data)
    {
        if (data["state"] is not JsonObject state)
        {
            return data;
        }

        // Same shape as Migrate_17: each grade name moves into a gradeName key on its concrete or
        // steel object, created if missing, and the top-level key is removed.
        if (state["selectedConcreteGrade"] is { } concreteGrade)
        {
            if (state["concrete"] is not JsonObject concrete)
            {
                concrete = new JsonObject();
                state["concrete"] = concrete;
            }

            concrete["gradeName"] = concreteGrade.GetValue<string>();
            state.Remove("selectedConcreteGrade");
        }

        if (state["selectedSteelGrade"] is { } steelGrade)
        {
            if (state["steel"] is not JsonObject steel)
            {
                steel = new JsonObject();
                state["steel"] = steel;
            }

            steel["gradeName"] = steelGrade.GetValue<string>();
            state.Remove("selectedSteelGrade");
        }

        return data;
    }

    private static JsonNode Migrate_24(JsonNode data)
    {
        if (data["state"] is not JsonObject state)
        {
            return data;
        }

        // A missing design code falls back to "eu", which only affects the wind ψ row and the
        // default snow category chosen below.
        var naCode = state["designCode"]?["nationalAnnexCode"]?.GetValue<string>() ?? "eu";

        if (state["basicLoads"]?["items"] is not JsonArray items)
        {
            return data;
        }

        foreach (var item in items)
        {
            if (item is not JsonObject load)
            {
                continue;
            }

            // Missing fields take defaults, so an entry with no type becomes a permanent action
            // and missing ψ values count as 0.
            var type = load["type"]?.GetValue<string>() ?? "G";
            var category = load["category"]?.GetValue<string>() ?? "";
            var psi0 = load["psi0"]?.GetValue<double>() ?? 0d;
            var psi1 = load["psi1"]?.GetValue<double>() ?? 0d;
            var psi2 = load["psi2"]?.GetValue<double>() ?? 0d;

            // The action node is built before the old keys are removed, because its arguments were
            // read from them.
            load["action"] = BuildLegacyActionNode_v24(type, category, psi0, psi1, psi2, naCode);

            load.Remove("type");
            load.Remove("category");
            load.Remove("psi0");
            load.Remove("psi1");
            load.Remove("psi2");
            load.Remove("isVariableLoad");
        }

        return data;
    }

    /// <summary>
    /// Folds three flat override fields per check family into one nested object each; see
    /// MoveOverrideTriple for the key mapping.
    /// </summary>
    private static JsonNode Migrate_25(JsonNode data)
    {
        if (data["state"]?["designCheckSettings"] is not JsonObject settings)
        {
            return data;
        }

        MoveOverrideTriple(settings, "crackWidth", "crackWidthOverrides");
        MoveOverrideTriple(settings, "decompression", "decompressionOverrides");
        MoveOverrideTriple(settings, "minReinforcement", "minReinforcementOverrides");
        return data;
    }

    private static JsonObject BuildLegacyActionNode_v24(string type, string category, double psi0, double psi1, double psi2, string naCode)
    {
        // Permanent and accidental loads ignore category and ψ entirely.
        if (type == "G")
        {
            return new JsonObject { ["$type"] = "permanent" };
        }

        if (type == "A")
        {
            return new JsonObject { ["$type"] = "accidental" };
        }

        // A Custom category keeps the stored ψ values as they are.
        if (category == "Custom")
        {
            return CustomActionNode_v24(psi0, psi1, psi2);
        }

        // An empty category takes the per-type default; for type Q that is CategoryB, whose
        // canonical ψ is (0.7, 0.5, 0.3).
        if (category.Length == 0)
        {
            category = LegacyDefaultCategory_v24(type, naCode);
        }

        ((double, double, double) Psi, JsonObject? Node) canonical = category switch
        {
            "Wind" => (naCode == "se" ? (0.3, 0.2, 0d) : (0.6, 0.2, 0d), new JsonObject { ["$type"] = "wind" }),
            "Temperature" => ((0.6, 0.5, 0d), new JsonObject { ["$type"] = "temperature" }),
            _ when ImposedOrdinal_v24(category) is int imposed =>
                (ImposedCanonicalPsi_v24(category), new JsonObject { ["$type"] = "imposed", ["category"] = imposed }),
            _ when SnowOrdinal_v24(category) is int snow =>
                (SnowCanonicalPsi_v24(category), new JsonObject { ["$type"] = "snow", ["class"] = snow }),
            _ => ((psi0, psi1, psi2), null),
        };

        // A named node survives only when the stored ψ equals the category's canonical triple. A Q
        // load with ψ (0.7, 0.5, 0.3) becomes imposed category 1, while (0.7, 0.5, 0.2), or a
        // category none of the arms recognise, becomes a custom node that keeps the stored values.
        var (psi, node) = canonical;
        if (node is null || !PsiMatches_v24(psi, psi0, psi1, psi2))
        {
            return CustomActionNode_v24(psi0, psi1, psi2);
        }

        return node;
    }

    private static JsonObject CustomActionNode_v24(double psi0, double psi1, double psi2) =>
        new()
        {
            ["$type"] = "custom",
            ["psi0"] = psi0,
            ["psi1"] = psi1,
            ["psi2"] = psi2,
        };

    /// <summary>
    /// Compares component by component with an absolute tolerance of 1e-9 rather than exact
    /// equality.
    /// </summary>
    private static bool PsiMatches_v24((double, double, double) canonical, double psi0, double psi1, double psi2) =>
        Math.Abs(canonical.Item1 - psi0) < 1e-9
        && Math.Abs(canonical.Item2 - psi1) < 1e-9
        && Math.Abs(canonical.Item3 - psi2) < 1e-9;

    /// <summary>
    /// G and A never reach here because BuildLegacyActionNode_v24 returns first. S picks SnowZone1
    /// for "se", SnowNordic for "no" or "fi" and SnowBelow1000m otherwise; any other type returns
    /// an empty string, which matches no category and so yields a custom node.
    /// </summary>
    private static string LegacyDefaultCategory_v24(string type, string countryCode) =>
        type switch
        {
            "Q" => "CategoryB",
            "W" => "Wind",
            "S" => countryCode switch
            {
                "se" => "SnowZone1",
                "no" or "fi" => "SnowNordic",
                _ => "SnowBelow1000m",
            },
            "T" => "Temperature",
            _ => "",
        };

    /// <summary>
    /// Null for any other name is how the switch in BuildLegacyActionNode_v24 tells imposed
    /// categories apart from everything else.
    /// </summary>
    private static int? ImposedOrdinal_v24(string category) =>
        category switch
        {
            "CategoryA" => 0,
            "CategoryB" => 1,
            "CategoryC" => 2,
            "CategoryD" => 3,
            "CategoryE" => 4,
            "CategoryF" => 5,
            "CategoryG" => 6,
            "CategoryH" => 7,
            _ => null,
        };

    /// <summary>
    /// Only reached after ImposedOrdinal_v24 has accepted the name, so the throwing arm is not hit
    /// from BuildLegacyActionNode_v24.
    /// </summary>
    private static (double, double, double) ImposedCanonicalPsi_v24(string category) =>
        category switch
        {
            "CategoryA" => (0.7, 0.5, 0.3),
            "CategoryB" => (0.7, 0.5, 0.3),
            "CategoryC" => (0.7, 0.7, 0.6),
            "CategoryD" => (0.7, 0.7, 0.6),
            "CategoryE" => (1d, 0.9, 0.8),
            "CategoryF" => (0.7, 0.7, 0.6),
            "CategoryG" => (0.7, 0.5, 0.3),
            "CategoryH" => (0d, 0d, 0d),
            _ => throw new InvalidOperationException("No canonical imposed ψ for '" + category + "'."),
        };

    /// <summary>
    /// Null for any other name lets BuildLegacyActionNode_v24 fall through to its custom arm.
    /// </summary>
    private static int? SnowOrdinal_v24(string category) =>
        category switch
        {
            "SnowAbove1000m" => 0,
            "SnowBelow1000m" => 1,
            "SnowNordic" => 2,
            "SnowZone1" => 3,
            "SnowZone2" => 4,
            "SnowZone3Plus" => 5,
            _ => null,
        };

    /// <summary>
    /// Only reached after SnowOrdinal_v24 has accepted the name, so its throwing arm is likewise
    /// not hit from there.
    /// </summary>
    private static (double, double, double) SnowCanonicalPsi_v24(string category) =>
        category switch
        {
            "SnowAbove1000m" => (0.7, 0.5, 0.2),
            "SnowBelow1000m" => (0.5, 0.2, 0d),
            "SnowNordic" => (0.7, 0.5, 0.2),
            "SnowZone1" => (0.6, 0.3, 0.1),
            "SnowZone2" => (0.7, 0.4, 0.2),
            "SnowZone3Plus" => (0.8, 0.6, 0.2),
            _ => throw new InvalidOperationException("No canonical snow ψ for '" + category + "'."),
        };

    private static JsonNode Migrate_28(JsonNode data)
    {
        if (data["state"]?["designCheckSettings"]?["restraint"] is not JsonObject restraint)
        {
            return data;
        }

        var restraintType = restraint["$type"]?.GetValue<string>();
        // Other restraint kinds, and a restraint with no $type, keep their r_ax where it is.
        if (restraintType is not ("edgeRestrained" or "edgeAndEndRestrained"))
        {
            return data;
        }

        // r_ax moves into a new enEdge object, and a missing value becomes 0.5 there.
        var rAx = restraint["r_ax"]?.GetValue<double>();
        restraint.Remove("r_ax");
        restraint["edge"] = new JsonObject
        {
            ["$type"] = "enEdge",
            ["r_ax"] = rAx ?? 0.5,
        };
        return data;
    }

    private static JsonNode Migrate_43(JsonNode data)
    {
        if (data["state"]?["creepShrinkage"] is not JsonObject creepShrinkage)
        {
            return data;
        }

        // The old day count becomes a manual evaluation age; a block without t_days gets no
        // evaluationAge from this step.
        if (creepShrinkage["t_days"] is { } days)
        {
            creepShrinkage["evaluationAge"] = new JsonObject
            {
                ["$type"] = "manual",
                ["days"] = days.GetValue<double>(),
            };
            creepShrinkage.Remove("t_days");
        }

        return data;
    }

    private static JsonNode Migrate_44(JsonNode data)
    {
        if (data["state"] is not JsonObject state)
        {
            return data;
        }

        if (state["envelopeCombinations"] is not JsonObject envelope)
        {
            return data;
        }

        // A null or absent key list leaves envelopeCombinations as it is and creates no
        // combinationIntent.
        var keys = envelope["selectedEquationKeys"];
        if (keys is null)
        {
            return data;
        }

        // Removed before reuse because the node still belongs to envelope until then;
        // combinationIntent is created fresh, replacing any existing one.
        envelope.Remove("selectedEquationKeys");
        state["combinationIntent"] = new JsonObject { ["selectedEquationKeys"] = keys };
        return data;
    }

    private static JsonNode Migrate_45(JsonNode data)
    {
        if (data["state"] is JsonObject state)
        {
            state.Remove("envelopeCombinations");
        }

        return data;
    }

    private static JsonNode Migrate_46(JsonNode data)
    {
        if (data["state"]?["prestressing"]?["transferLoading"] is not JsonObject transferLoading)
        {
            return data;
        }

        // A missing id leaves transferLoading untouched; otherwise the id is wrapped in a
        // user-choice combination object.
        var idNode = transferLoading["loadCombinationId"];
        if (idNode is null)
        {
            return data;
        }

        var id = idNode.GetValue<string>();
        transferLoading.Remove("loadCombinationId");
        transferLoading["combination"] = new JsonObject
        {
            ["$type"] = "user",
            ["loadCombinationId"] = id,
        };
        return data;
    }

    private static JsonNode Migrate_48(JsonNode data)
    {
        if (data["state"]?["loadCombinations"]?["items"] is not JsonArray items)
        {
            return data;
        }

        foreach (var item in items)
        {
            if (item is JsonObject combination)
            {
                combination.Remove("isGenerated");
            }
        }

        return data;
    }

    private static JsonNode Migrate_49(JsonNode data)
    {
        if (data["state"]?["combinationIntent"] is JsonObject intent)
        {
            intent.Remove("excludedCombinations");
        }

        return data;
    }

    private static JsonNode Migrate_51(JsonNode data)
    {
        if (data["state"]?["geometry"] is not JsonObject geometry)
        {
            return data;
        }

        // Only sections typed exactly "Hollow Core" are touched.
        if (geometry["sectionType"]?.GetValue<string>() != "Hollow Core")
        {
            return data;
        }

        // The outline needs both sizes. Width and height are removed below even when only one of
        // them existed, so a lone dimension is discarded.
        if (geometry["width"] is { } width && geometry["height"] is { } height)
        {
            var width_mm = width.GetValue<double>();
            var height_mm = height.GetValue<double>();
            geometry["outline"] = new JsonObject
            {
                ["outlineType"] = "Rectangle",
                ["width_mm"] = width_mm,
                ["height_mm"] = height_mm,
            };
        }

        geometry.Remove("width");
        geometry.Remove("height");

        // The three catalogue fields are detached before being reattached under origin; any that
        // were missing are written there as JSON null.
        if (geometry["provenance"] is JsonObject provenance)
        {
            var profileId = provenance["profileId"];
            var catalogRevision = provenance["catalogRevision"];
            var source = provenance["source"];
            provenance.Remove("profileId");
            provenance.Remove("catalogRevision");
            provenance.Remove("source");

            geometry["origin"] = new JsonObject
            {
                ["originType"] = "CatalogProfile",
                ["profileId"] = profileId,
                ["catalogRevision"] = catalogRevision,
                ["source"] = source,
            };
        }

        geometry.Remove("provenance");
        return data;
    }

    private static JsonNode Migrate_53(JsonNode data)
    {
        if (data["state"] is not JsonObject state)
        {
            return data;
        }

        if (state["geometry"]?["sectionType"]?.GetValue<string>() != "Hollow Core")
        {
            return data;
        }

        // 2 is the HollowCoreSlab ordinal in Frozen.MemberType. It stays numeric so the
        // state.memberType site in PersistedEnumSites can name it, and it overwrites whatever
        // member type was stored.
        state["memberType"] = 2;
        return data;
    }

    private static JsonNode Migrate_54(JsonNode data)
    {
        if (data["state"] is not JsonObject state)
        {
            return data;
        }

        if (state["geometry"]?["sectionType"]?.GetValue<string>() != "Hollow Core")
        {
            return data;
        }

        if (state["stirrups"] is not JsonObject stirrups)
        {
            return data;
        }

        // Hollow-core members lose their stirrup cage: the flag is cleared and each per-cage key
        // is reset from its default key.
        stirrups["isEnabled"] = false;

        foreach (var (key, defaultKey) in ClearedCageKeys)
        {
            var fallback = stirrups[defaultKey];
            if (fallback is not null)
            {
                // Deep-cloned because the default key keeps its own node and a node cannot sit
                // under two keys at once; a missing default removes the per-cage key.
                stirrups[key] = fallback.DeepClone();
            }
            else
            {
                stirrups.Remove(key);
            }
        }

        return data;
    }

    private static JsonNode Migrate_55(JsonNode data)
    {
        if (data["state"]?["prestressing"] is not JsonObject prestressing)
        {
            return data;
        }

        var age = prestressing["ageAtTransfer_days"];
        if (age is null)
        {
            return data;
        }

        // The age is deep-cloned because at this point the node is still attached to
        // ageAtTransfer_days, which is removed only afterwards.
        prestressing["transferBasis"] = new JsonObject
        {
            ["$type"] = "byAge",
            ["ageAtTransfer_days"] = age.DeepClone(),
        };
        prestressing.Remove("ageAtTransfer_days");
        return data;
    }

    private static JsonNode Migrate_57(JsonNode data)
    {
        if (data["state"]?["prestressing"]?["layout"] is not JsonObject layout)
        {
            return data;
        }

        // Diameters are derived through SevenWireStrand.NominalDiameter_mm only from positive
        // areas; a missing, zero or negative area leaves the diameter unset, for the layout and
        // for each layer alike.
        if (layout["individualStrandArea_mm2"]?.GetValue<double>() is double strandArea && strandArea > 0d)
        {
            layout["individualStrandDiameter_mm"] = SevenWireStrand.NominalDiameter_mm(strandArea);
        }

        if (layout["layers"] is JsonArray layers)
        {
            foreach (var layer in layers.OfType<JsonObject>())
            {
                if (layer["a_p_strand_mm2"]?.GetValue<double>() is double layerArea && layerArea > 0d)
                {
                    layer["diameter_mm"] = SevenWireStrand.NominalDiameter_mm(layerArea);
                }
            }
        }

        return data;
    }

    private static JsonNode Migrate_58(JsonNode data)
    {
        if (data["state"] is not JsonObject state)
        {
            return data;
        }

        // Only ordinals 1 and 2, Slab and HollowCoreSlab in Frozen.MemberType, qualify; a missing
        // memberType skips the step.
        if (state["memberType"]?.GetValue<int>() is not (1 or 2))
        {
            return data;
        }

        foreach (var listName in new[] { "loadCombinations", "basicLoads" })
        {
            if (state[listName]?["items"] is not JsonArray items)
            {
                continue;
            }

            foreach (var item in items.OfType<JsonObject>())
            {
                // Only keys an item already has are zeroed; an item lacking one does not gain it.
                foreach (var key in OutOfScopeForceKeys)
                {
                    if (item.ContainsKey(key))
                    {
                        item[key] = 0;
                    }
                }
            }
        }

        return data;
    }

    private static JsonNode Migrate_59(JsonNode data)
    {
        // Each site is split on dots and walked from the document root. A path whose parts are
        // missing is skipped, while a numeric value with no name throws, except inside the
        // deactivated-checks list.
        foreach (var (path, names) in PersistedEnumSites)
        {
            RenameOrdinals(data, path.Split('.'), 0, names, path);
        }

        return data;
    }

    private static JsonNode Migrate_61(JsonNode data)
    {
        if (data["state"]?["prestressing"] is not JsonObject prestressing)
        {
            return data;
        }

        // The old shared stress moves to the default key; when neither key exists the default
        // becomes 1395.
        if (prestressing["initialStress_MPa"]?.GetValue<double>() is double initialStress)
        {
            prestressing.Remove("initialStress_MPa");
            prestressing["defaultInitialStress_MPa"] = initialStress;
        }

        var defaultStress = prestressing["defaultInitialStress_MPa"]?.GetValue<double>() ?? 1395d;
        prestressing["defaultInitialStress_MPa"] = defaultStress;

        if (prestressing["layout"] is not JsonObject layout)
        {
            return data;
        }

        // The layout's strand area is handled the same way, falling back to 150.
        if (layout["individualStrandArea_mm2"]?.GetValue<double>() is double strandArea)
        {
            layout.Remove("individualStrandArea_mm2");
            layout["defaultIndividualStrandArea_mm2"] = strandArea;
        }

        var defaultArea = layout["defaultIndividualStrandArea_mm2"]?.GetValue<double>() ?? 150d;
        layout["defaultIndividualStrandArea_mm2"] = defaultArea;

        // Each strand gets the defaults only where it has no value of its own, so per-strand
        // values survive.
        if (layout["strands"] is JsonArray strands)
        {
            foreach (var strand in strands.OfType<JsonObject>())
            {
                if (strand["a_p_strand_mm2"] is null)
                {
                    strand["a_p_strand_mm2"] = defaultArea;
                }

                if (strand["initialStress_MPa"] is null)
                {
                    strand["initialStress_MPa"] = defaultStress;
                }
            }
        }

        // Layers receive a stress default but no area, unlike discrete strands.
        if (layout["layers"] is JsonArray layers)
        {
            foreach (var layer in layers.OfType<JsonObject>())
            {
                if (layer["initialStress_MPa"] is null)
                {
                    layer["initialStress_MPa"] = defaultStress;
                }
            }
        }

        return data;
    }

    private static JsonNode Migrate_62(JsonNode data)
    {
        if (data["state"]?["geometry"] is not JsonObject geometry)
        {
            return data;
        }

        // Traced outlines and voids are renamed Explicit, the type AsReadFrom and AsReadHole
        // accept.
        if (geometry["outline"] is JsonObject outline && outline["outlineType"]?.GetValue<string>() == "Traced")
        {
            outline["outlineType"] = "Explicit";
        }

        if (geometry["voids"] is JsonArray voids)
        {
            foreach (var hole in voids.OfType<JsonObject>())
            {
                if (hole["voidType"]?.GetValue<string>() == "Traced")
                {
                    hole["voidType"] = "Explicit";
                }
            }
        }

        return data;
    }

    private static JsonNode Migrate_63(JsonNode data)
    {
        if (data["state"]?["geometry"] is not JsonObject geometry)
        {
            return data;
        }

        if (geometry["origin"] is not JsonObject origin)
        {
            return data;
        }

        // Only sections whose origin is TracedDrawing get asRead_mm, a copy of the current outline
        // as a flat coordinate list.
        if (origin["originType"]?.GetValue<string>() != "TracedDrawing")
        {
            return data;
        }

        origin["asRead_mm"] = AsReadFrom(geometry["outline"]);
        return data;
    }

    private static JsonArray AsReadFrom(JsonNode? outline)
    {
        // A traced section without an outline object is refused instead of being given an empty
        // boundary.
        if (outline is not JsonObject outlineObject)
        {
            throw new InvalidOperationException("A section traced from a drawing has an outline; this one has none, so there is nothing the drawing's citation can be graded against.");
        }

        var outlineType = outlineObject["outlineType"]?.GetValue<string>();
        switch (outlineType)
        {
            case "Explicit":
                if (outlineObject["boundary_mm"] is JsonArray boundary)
                {
                    var copy = new JsonArray();
                    // Each coordinate is read as a double and wrapped in a new node, so the copy
                    // shares no node with boundary_mm.
                    foreach (var coordinate in boundary.Select(c => (JsonNode)c!.GetValue<double>()))
                    {
                        copy.Add(coordinate);
                    }

                    return copy;
                }

                // An Explicit outline with no boundary array falls through to the refusal below.
                break;

            case "Rectangle":
                // A rectangle becomes a closed ring that starts and ends at the origin; width 1200
                // and height 200 give [0, 0, 1200, 0, 1200, 200, 0, 200, 0, 0].
                var width = outlineObject["width_mm"]!.GetValue<double>();
                var height = outlineObject["height_mm"]!.GetValue<double>();
                return new JsonArray { 0d, 0d, width, 0d, width, height, 0d, height, 0d, 0d };
        }

        // Any other or missing outline type is refused.
        throw new InvalidOperationException("state.geometry.outline states '" + outlineType + "', which is no outline this build can read a boundary out of.");
    }

    private static JsonNode Migrate_64(JsonNode data)
    {
        if (data["state"]?["geometry"] is not JsonObject geometry)
        {
            return data;
        }

        if (geometry["origin"] is not JsonObject origin)
        {
            return data;
        }

        if (origin["originType"]?.GetValue<string>() != "TracedDrawing")
        {
            return data;
        }

        // Mirrors Migrate_63 for the holes: asReadVoids_mm is written only for TracedDrawing
        // origins.
        origin["asReadVoids_mm"] = AsReadVoidsFrom(geometry["voids"]);
        return data;
    }

    private static JsonArray AsReadVoidsFrom(JsonNode? voids)
    {
        if (voids is null)
        {
            // A missing voids entry means a section without holes, recorded as an empty list.
            return new JsonArray();
        }

        if (voids is not JsonArray holes)
        {
            throw new InvalidOperationException("state.geometry.voids is not a list of holes, so there is nothing the drawing's citation can be graded against.");
        }

        var result = new JsonArray();
        // Holes are converted in order, so the i-th boundary belongs to the i-th void, and any
        // hole that cannot be read aborts the whole step.
        foreach (var boundary in holes.Select(AsReadHole))
        {
            result.Add(boundary);
        }

        return result;
    }

    private static JsonArray AsReadHole(JsonNode? hole)
    {
        if (hole is not JsonObject holeObject)
        {
            throw new InvalidOperationException("state.geometry.voids holds an entry that is not a hole.");
        }

        // Only Explicit holes with a boundary array can be copied; anything else, including a hole
        // with no voidType, reported as unstated, is refused.
        if (holeObject["voidType"]?.GetValue<string>() == "Explicit" && holeObject["boundary_mm"] is JsonArray boundary)
        {
            var copy = new JsonArray();
            foreach (var coordinate in boundary.Select(c => (JsonNode)c!.GetValue<double>()))
            {
                copy.Add(coordinate);
            }

            return copy;
        }

        throw new InvalidOperationException("state.geometry.voids holds a '" + (holeObject["voidType"]?.GetValue<string>() ?? "unstated") + "' hole, which this build cannot read a boundary out of without re-deriving one.");
    }

    private static JsonNode Migrate_65(JsonNode data)
    {
        if (data["state"] is not JsonObject state)
        {
            return data;
        }

        // Stamps a forming description onto the main steel grade and both stirrup grade slots;
        // absent slots, or grades with an unknown name, are left as they are.
        StampForming(state["steel"]?["grade"]);
        StampForming(state["stirrups"]?["grade"]);
        StampForming(state["stirrups"]?["defaultGrade"]);
        return data;
    }

    internal static void StampForming(JsonNode? node)
    {
        if (node is not JsonObject grade)
        {
            return;
        }

        var name = grade["name"]?.GetValue<string>();
        if (name is null)
        {
            return;
        }

        // The lookup is ordinal and case-sensitive, so a name must match a key exactly, spaces and
        // parentheses included.
        if (!FormingByDesignation.TryGetValue(name, out var forming))
        {
            return;
        }

        // Invokes the factory for a fresh node, replacing any forming node the grade already had.
        grade["forming"] = forming();
    }

    private static JsonObject Formed(string type, string source, string? halvingClause = null, double? cap_MPa = null)
    {
        var forming = new JsonObject
        {
            ["$type"] = type,
            ["sourceReference"] = source,
        };

        // Without a clause only the type and source are written. With one, the clause and cap are
        // added, and a missing cap is written as JSON null, as for the entries that pass only a
        // clause.
        if (halvingClause is null)
        {
            return forming;
        }

        forming["compressiveStrengthClause"] = halvingClause;
        forming["compressiveStrengthCap_MPa"] = cap_MPa;
        return forming;
    }

    private static JsonNode Migrate_69(JsonNode data)
    {
        if (data["state"]?["prestressing"] is not JsonObject prestressing)
        {
            return data;
        }

        if (prestressing["strandPattern"] is not JsonObject pattern)
        {
            return data;
        }

        var published = new JsonObject { ["patternType"] = "Published" };
        // ToList snapshots the properties because the loop removes them from pattern, and each
        // value has to leave pattern before published can take it. patternType is set first, so it
        // leads the new object.
        foreach (var property in pattern.ToList())
        {
            pattern.Remove(property.Key);
            published[property.Key] = property.Value;
        }

        prestressing["strandPattern"] = published;
        return data;
    }

    private static JsonNode Migrate_74(JsonNode data)
    {
        if (data["state"]?["reinforcement"] is not JsonObject reinforcement)
        {
            return data;
        }

        // A missing bar list becomes an empty one. The node is removed from reinforcement before
        // being reattached under the Explicit layout.
        var bars = reinforcement["bars"] ?? new JsonArray();
        reinforcement.Remove("bars");
        reinforcement["layout"] = new JsonObject
        {
            ["layoutType"] = "Explicit",
            ["bars"] = bars,
        };
        return data;
    }

    private static JsonNode Migrate_76(JsonNode data)
    {
        if (data["state"]?["concreteRates"]?["rows"] is not JsonArray rows)
        {
            return data;
        }

        foreach (var row in rows.OfType<JsonObject>())
        {
            // Only Engineer rows with a quotedFor text are rewritten.
            if (row["kind"]?.GetValue<string>() != "Engineer")
            {
                continue;
            }

            var quotedFor = row["quotedFor"]?.GetValue<string>();
            if (quotedFor is null)
            {
                continue;
            }

            // The stored text must parse as a ConcreteStrengthClass member; text that does not
            // stops the migration with a JsonException quoting it.
            if (!Enum.TryParse<ConcreteStrengthClass>(quotedFor, out var strengthClass))
            {
                throw new JsonException("v75 quotedFor '" + quotedFor + "' names no ConcreteStrengthClass.");
            }

            // Replaced by the name ConcreteStrengthClasses.Name returns for the parsed member.
            row["quotedFor"] = ConcreteStrengthClasses.Name(strengthClass);
        }

        return data;
    }

    private static JsonNode Migrate_78(JsonNode data)
    {
        if (data["state"]?["designCheckSettings"]?["deactivatedChecks"] is not JsonArray checks)
        {
            return data;
        }

        // Walks backwards so RemoveAt does not shift entries still to be checked. Every string
        // occurrence is removed, while numeric entries are left alone.
        for (var i = checks.Count - 1; i >= 0; i--)
        {
            if (checks[i] is JsonValue value
                && value.GetValueKind() == JsonValueKind.String
                && value.GetValue<string>() == "HollowCoreFilledCoreShear")
            {
                checks.RemoveAt(i);
            }
        }

        return data;
    }

    private static JsonNode Migrate_83(JsonNode data)
    {
        // An absent fire block, or one not switched on, is left untouched.
        if (data["state"]?["fire"] is not JsonObject fire || fire["isOn"]?.GetValue<bool>() != true)
        {
            return data;
        }

        var sectionType = data["state"]?["geometry"]?["sectionType"]?.GetValue<string>();
        // Fire stays on only for Hollow Core and Slab Strip sections; any other section type,
        // including a missing one, switches it off.
        if (sectionType is "Hollow Core" or "Slab Strip")
        {
            return data;
        }

        fire["isOn"] = false;
        return data;
    }

    private static JsonNode Migrate_85(JsonNode data)
    {
        if (data["state"]?["stirrups"] is not JsonObject stirrups)
        {
            return data;
        }

        if (stirrups["flangeTransverseReinforcement"] is not JsonObject transverse)
        {
            return data;
        }

        // The flange gets a deep copy of the stirrup grade, so later edits to one do not reach the
        // other; without a stirrup grade it parses StirrupDefaultGrade_v85.
        transverse["grade"] = stirrups["grade"]?.DeepClone() ?? JsonNode.Parse(StirrupDefaultGrade_v85);
        return data;
    }

    private static JsonNode Migrate_87(JsonNode data)
    {
        if (data["state"]?["designCheckSettings"]?["deactivatedChecks"] is not JsonArray checks)
        {
            return data;
        }

        // Replaces entries in place, so a forward walk is enough; a list that already held
        // DetailingStirrups can end up holding it twice.
        for (var i = 0; i < checks.Count; i++)
        {
            if (checks[i] is JsonValue value
                && value.GetValueKind() == JsonValueKind.String
                && value.GetValue<string>() == "DetailingMinShearReinforcement")
            {
                checks[i] = "DetailingStirrups";
            }
        }

        return data;
    }

    private static JsonNode Migrate_88(JsonNode data)
    {
        // Reads memberType as a name, the form Frozen.MemberType gives it.
        if (data["state"]?["memberType"]?.GetValue<string>() != "Slab")
        {
            return data;
        }

        if (data["state"]?["stirrups"] is not JsonObject stirrups)
        {
            return data;
        }

        // A missing, zero or negative leg count leaves transverseSpacing unset; otherwise 4 legs
        // give 1000 / 4 = 250.
        if (stirrups["legCount"]?.GetValue<int>() is not int legCount || legCount <= 0)
        {
            return data;
        }

        stirrups["transverseSpacing"] = 1000d / legCount;
        return data;
    }

    private static JsonNode Migrate_91(JsonNode data)
    {
        if (data["state"] is not JsonObject state)
        {
            return data;
        }

        var isSlab = state["memberType"]?.GetValue<string>() == "Slab";
        var stirrups = state["stirrups"] as JsonObject;
        // A non-slab member without stirrups is left as it is, while a slab always ends up with a
        // smearedLinks object.
        if (stirrups is null && !isSlab)
        {
            return data;
        }

        // The kind depends only on whether the member is a slab, and the keys it drops come from
        // the matching list.
        var dropped = isSlab ? KeysSmearedLinksNeverRead : TransverseKeysAClosedLinkNeverReads;
        var links = new JsonObject { ["$type"] = isSlab ? "smearedLinks" : "closedLink" };

        // Values are deep-cloned because the old stirrups object still owns them until
        // state["stirrups"] is replaced; with no stirrups the loop copies nothing.
        foreach (var (key, value) in stirrups ?? new JsonObject())
        {
            // The old $type is skipped so it cannot overwrite the new tag.
            if (key == "$type" || dropped.Contains(key))
            {
                continue;
            }

            links[key] = value?.DeepClone();
        }

        state["stirrups"] = links;
        return data;
    }

    private static JsonNode Migrate_95(JsonNode data)
    {
        if (data["state"]?["concreteRates"]?["rows"] is not JsonArray rows)
        {
            return data;
        }

        foreach (var row in rows.OfType<JsonObject>())
        {
            // A price that is not a positive figure becomes null and is marked not indicative,
            // whatever the row's kind.
            if (IsNotAFigure_v95(row["pricePerM3"]))
            {
                row["pricePerM3"] = null;
                row["priceIsIndicative"] = false;
            }

            // The CO2 figure is cleared the same way, but only on Engineer rows.
            if (row["kind"]?.GetValue<string>() == "Engineer" && IsNotAFigure_v95(row["co2PerM3"]))
            {
                row["co2PerM3"] = null;
            }
        }

        return data;
    }

    /// <summary>
    /// True only for a numeric value that is not greater than zero; strings, nulls and missing
    /// entries are left alone. A price of 0 or -5 becomes null, while 12.5 stays.
    /// </summary>
    private static bool IsNotAFigure_v95(JsonNode? figure) =>
        figure is JsonValue value
        && value.GetValueKind() == JsonValueKind.Number
        && !(value.GetValue<double>() > 0d);

    private static JsonNode Migrate_97(JsonNode data)
    {
        if (data["state"]?["reinforcement"]?["layout"] is not JsonObject layout)
        {
            return data;
        }

        if (layout["layoutType"]?.GetValue<string>() != "Pattern")
        {
            return data;
        }

        if (layout["request"] is not JsonObject request)
        {
            return data;
        }

        // topDiameter copies diameter, or is written as JSON null when diameter is absent.
        request["topDiameter"] = request["diameter"]?.DeepClone();
        return data;
    }

    private static JsonNode Migrate_103(JsonNode data)
    {
        if (data["state"] is not JsonObject state)
        {
            return data;
        }

        if (state["creepShrinkage"] is not JsonObject creepShrinkage)
        {
            // A missing block is created so every state ends up with the flag.
            creepShrinkage = new JsonObject();
            state["creepShrinkage"] = creepShrinkage;
        }

        // An auto flag that is missing or false counts as manual.
        var bothManual = creepShrinkage["isCreepAutoCalculation"]?.GetValue<bool>() != true
            && creepShrinkage["isShrinkageAutoCalculation"]?.GetValue<bool>() != true;

        // With both flags missing, no creep coefficient and a shrinkage strain of 0.0003, the flag
        // is true; a strain of 0.0004 or a creep coefficient of 1.5 makes it false.
        var leftAtOldDefault = bothManual
            && (creepShrinkage["manualCreepCoefficient"]?.GetValue<double>() ?? OldDefaultCreep_v100) == OldDefaultCreep_v100
            && (creepShrinkage["manualShrinkageStrain"]?.GetValue<double>() ?? OldDefaultShrinkage_v100) == OldDefaultShrinkage_v100;

        creepShrinkage["creepLeftAtOldDefault"] = leftAtOldDefault;
        return data;
    }

    private static JsonNode Migrate_104(JsonNode data)
    {
        // producersOwn is added only when missing, so an existing statement is kept.
        if (data["state"]?["prestressing"] is JsonObject prestressing && prestressing["producersOwn"] is null)
        {
            prestressing["producersOwn"] = new JsonObject { ["statement"] = "notStated" };
        }

        return data;
    }

    private static JsonNode Migrate_106(JsonNode data)
    {
        if (data["state"] is not JsonObject state)
        {
            return data;
        }

        if (state["designCheckSettings"] is not JsonObject settings)
        {
            // The settings object is created when absent so the default strain level always lands.
            settings = new JsonObject();
            state["designCheckSettings"] = settings;
        }

        if (settings["crackWidthStrainLevel"] is null)
        {
            settings["crackWidthStrainLevel"] = "TensionSurface";
        }

        return data;
    }

    private static JsonNode Migrate_41(JsonNode data)
    {
        if (data["state"]?["designCheckSettings"] is not JsonObject settings)
        {
            return data;
        }

        if (settings["minimumEccentricity"] is { } eccentricity)
        {
            // The same integer is copied, so it stays an ordinal for the MinimumEccentricityMode
            // table.
            settings["minimumEccentricityMode"] = eccentricity.GetValue<int>();
            settings.Remove("minimumEccentricity");
        }

        return data;
    }

    private static JsonNode Migrate_36(JsonNode data)
    {
        if (data["state"] is not JsonObject state)
        {
            return data;
        }

        // Bare grade names become full grade objects; a name the frozen tables do not list throws.
        if (state["concrete"] is JsonObject concrete && concrete["gradeName"] is { } concreteGrade)
        {
            concrete["grade"] = ConcreteGradeNode_v36(concreteGrade.GetValue<string>());
            concrete.Remove("gradeName");
        }

        if (state["steel"] is JsonObject steel && steel["gradeName"] is { } steelGrade)
        {
            steel["grade"] = ReinforcementGradeNode_v36(steelGrade.GetValue<string>());
            steel.Remove("gradeName");
        }

        return data;
    }

    /// <summary>
    /// Only the name and fck are filled in; every override starts as null.
    /// </summary>
    private static JsonObject ConcreteGradeNode_v36(string gradeName) =>
        new()
        {
            ["name"] = gradeName,
            ["fck_MPa"] = FrozenConcreteFck_v36(gradeName),
            ["fcmOverride"] = null,
            ["fctmOverride"] = null,
            ["fctk005Override"] = null,
            ["ecmOverride"] = null,
            ["epsilonCu3Override"] = null,
        };

    private static JsonObject ReinforcementGradeNode_v36(string gradeName)
    {
        var (fyk, ductilityClass, plainBar) = FrozenReinforcement_v36(gradeName);
        // Bond is written as ordinal 1 for plain bars and 0 otherwise.
        return new JsonObject
        {
            ["name"] = gradeName,
            ["fyk_MPa"] = fyk,
            ["ductility"] = new JsonObject { ["$type"] = ductilityClass },
            ["bond"] = plainBar ? 1 : 0,
            ["esOverride"] = null,
        };
    }

    /// <summary>
    /// Looks up fck by exact name across two naming families; the K names do not carry their fck in
    /// the number, so K30 gives 25.
    /// </summary>
    private static double FrozenConcreteFck_v36(string gradeName) =>
        gradeName switch
        {
            "C20/25" => 20,
            "C25/30" => 25,
            "C30/37" => 30,
            "C35/45" => 35,
            "C40/50" => 40,
            "C45/55" => 45,
            "C50/60" => 50,
            "C28/35" => 28,
            "C32/40" => 32,
            "C54/65" => 54,
            "C58/70" => 58,
            "K20" => 16,
            "K25" => 20,
            "K30" => 25,
            "K35" => 28,
            "K40" => 32,
            "K45" => 35,
            "K50" => 40,
            "K55" => 45,
            "K60" => 50,
            "K70" => 58,
            _ => throw new InvalidOperationException("This project was saved with the concrete grade '" + gradeName + "', and older project files recorded only the grade name. ZalroNo Section does not publish that grade, so the strength it stands for cannot be recovered."),
        };

    private static (double Fyk, string DuctilityClass, bool PlainBar) FrozenReinforcement_v36(string gradeName)
    {
        (int Fyk, string DuctilityClass, bool PlainBar) grade = gradeName switch
        {
            "B400" => (400, "A", false),
            "B500A" => (500, "A", false),
            "B500B" => (500, "B", false),
            "B500C" => (500, "C", false),
            "K500C-T" => (500, "C", false),
            "Ks40" => (400, "C", false),
            "Ks60" => (600, "B", false),
            "Ss26" => (260, "C", true),
            "St37" => (235, "C", true),
            _ => throw new InvalidOperationException("This project was saved with the reinforcement grade '" + gradeName + "', and older project files recorded only the grade name. ZalroNo Section does not publish that grade, so the properties it stands for cannot be recovered."),
        };

        // Fyk widens from int to double on return.
        return (grade.Fyk, grade.DuctilityClass, grade.PlainBar);
    }

    private static JsonNode Migrate_38(JsonNode data)
    {
        if (data["state"] is not JsonObject state || state["stirrups"] is not JsonObject stirrups)
        {
            return data;
        }

        // The grade and the default grade are converted separately, and either may be absent.
        if (stirrups["steelGrade"] is { } steelGrade)
        {
            stirrups["grade"] = StirrupGradeNode_v38(steelGrade.GetValue<string>());
            stirrups.Remove("steelGrade");
        }

        if (stirrups["defaultSteelGrade"] is { } defaultSteelGrade)
        {
            stirrups["defaultGrade"] = StirrupGradeNode_v38(defaultSteelGrade.GetValue<string>());
            stirrups.Remove("defaultSteelGrade");
        }

        return data;
    }

    /// <summary>
    /// The nine designations FrozenReinforcement_v36 also knows reuse ReinforcementGradeNode_v36;
    /// the listed others get an unclassified ductility object with supplied elongation and
    /// hardening values, and any other name throws.
    /// </summary>
    private static JsonObject StirrupGradeNode_v38(string gradeName) =>
        gradeName switch
        {
            "B400" or "Ks40" or "Ks60" or "Ss26" or "St37" or "B500A" or "B500B" or "B500C" or "K500C-T"
                => ReinforcementGradeNode_v36(gradeName),
            "Ks 600S" => UnclassifiedGradeNode_v38(gradeName, 600d, false, "BBK 04 §7.3.1", 3d, 1.08),
            "Ss 260S" => UnclassifiedGradeNode_v38(gradeName, 260d, true, "BBK 04 §7.3.1", 3d, 1.08),
            "Ks 60" => UnclassifiedGradeNode_v38(gradeName, 590d, false, "NR 1988 §6:6632", 3d, 1.1),
            "Ks 40 (6-16 mm)" => UnclassifiedGradeNode_v38(gradeName, 390d, false, "NR 1988 §6:6632", 3d, 1.1),
            "Ks 40 (16-25 mm)" => UnclassifiedGradeNode_v38(gradeName, 370d, false, "NR 1988 §6:6632", 3d, 1.1),
            "Ks 40 (25-32 mm)" => UnclassifiedGradeNode_v38(gradeName, 350d, false, "NR 1988 §6:6632", 3d, 1.1),
            "Ss 22" => UnclassifiedGradeNode_v38(gradeName, 220d, true, "NR 1988 §6:6632", 3d, 1.1),
            _ => throw new InvalidOperationException("This project was saved with the stirrup grade '" + gradeName + "', and older project files recorded only the grade name. ZalroNo Section does not publish that grade, so the properties it stands for cannot be recovered."),
        };

    /// <summary>
    /// Stores the supplied elongation and hardening ratio as given, under an unclassified tag
    /// together with their source reference.
    /// </summary>
    private static JsonObject UnclassifiedGradeNode_v38(string gradeName, double fyk_MPa, bool plainBar, string sourceReference, double epsilonUk_Percent, double hardeningRatio) =>
        new()
        {
            ["name"] = gradeName,
            ["fyk_MPa"] = fyk_MPa,
            ["ductility"] = new JsonObject
            {
                ["$type"] = "unclassified",
                ["sourceReference"] = sourceReference,
                ["suppliedEpsilonUk_Percent"] = epsilonUk_Percent,
                ["suppliedHardeningRatio"] = hardeningRatio,
            },
            ["bond"] = plainBar ? 1 : 0,
            ["esOverride"] = null,
        };

    /// <summary>
    /// With prefix crackWidth, crackWidthEvaluatedCombination and crackWidthUnconservativeAck
    /// become crackWidthOverrides.evaluatedCombination and .unconservativeAck. A missing field is
    /// left out of the folded object, and nothing is written when all three are missing.
    /// </summary>
    private static void MoveOverrideTriple(JsonObject settings, string prefix, string target)
    {
        var evaluated = settings[prefix + "EvaluatedCombination"];
        var unconservative = settings[prefix + "UnconservativeAck"];
        var fallback = settings[prefix + "FallbackTransitionAck"];

        if (evaluated is null && unconservative is null && fallback is null)
        {
            return;
        }

        // Removed before folding so each node is free to take its new parent.
        settings.Remove(prefix + "EvaluatedCombination");
        settings.Remove(prefix + "UnconservativeAck");
        settings.Remove(prefix + "FallbackTransitionAck");

        var folded = new JsonObject();
        if (evaluated is not null)
        {
            folded["evaluatedCombination"] = evaluated;
        }
        if (unconservative is not null)
        {
            folded["unconservativeAck"] = unconservative;
        }
        if (fallback is not null)
        {
            folded["fallbackTransitionAck"] = fallback;
        }

        settings[target] = folded;
    }

    /// <summary>
    /// Example: "state.basicLoads.items[*].action.category" splits into five segments; at items[*]
    /// each array element is walked with the remaining segments action and category, and the
    /// numeric category of each element is replaced by its name.
    /// </summary>
    private static void RenameOrdinals(JsonNode? node, string[] segments, int index, IReadOnlyDictionary<int, string> names, string path)
    {
        // A missing node ends the walk quietly, so a path a document does not contain is skipped.
        if (node is null || index >= segments.Length)
        {
            return;
        }

        var segment = segments[index];

        // A [*] segment strips its marker, looks up that array and recurses into each element with
        // the next segment.
        if (segment.EndsWith("[*]", StringComparison.Ordinal))
        {
            if (node[segment[..^3]] is not JsonArray elements)
            {
                return;
            }

            foreach (var element in elements)
            {
                RenameOrdinals(element, segments, index + 1, names, path);
            }

            return;
        }

        // A [] segment names an array of numbers that is renamed as a whole, ending the walk.
        if (segment.EndsWith("[]", StringComparison.Ordinal))
        {
            if (node[segment[..^2]] is not JsonArray values)
            {
                return;
            }

            RenameArrayElements(values, names, path);
            return;
        }

        // Intermediate segments simply descend.
        if (index < segments.Length - 1)
        {
            RenameOrdinals(node[segment], segments, index + 1, names, path);
            return;
        }

        // The last segment is renamed only when the parent is an object that holds the key;
        // otherwise nothing changes.
        if (node is not JsonObject parent || !parent.TryGetPropertyValue(segment, out var leaf))
        {
            return;
        }

        var name = Renamed(leaf, names, path);
        if (name is not null)
        {
            parent[segment] = name;
        }
    }

    private static void RenameArrayElements(JsonArray values, IReadOnlyDictionary<int, string> names, string path)
    {
        // Walks backwards because unmapped entries of the deactivated-checks list are removed by
        // index; non-numeric entries, already names, are skipped.
        for (var i = values.Count - 1; i >= 0; i--)
        {
            if (values[i] is not JsonValue value || value.GetValueKind() != JsonValueKind.Number)
            {
                continue;
            }

            var ordinal = value.GetValue<int>();
            if (names.TryGetValue(ordinal, out var name))
            {
                values[i] = name;
            }
            else if (path == DeactivatedChecksPath)
            {
                values.RemoveAt(i);
            }
            else
            {
                throw Unmapped(path, ordinal);
            }
        }
    }

    private static string? Renamed(JsonNode? leaf, IReadOnlyDictionary<int, string> names, string path)
    {
        // Returns null for a leaf that is not a number, so a name already written stays untouched;
        // an unknown number throws.
        if (leaf is not JsonValue value || value.GetValueKind() != JsonValueKind.Number)
        {
            return null;
        }

        var ordinal = value.GetValue<int>();
        if (!names.TryGetValue(ordinal, out var name))
        {
            throw Unmapped(path, ordinal);
        }

        return name;
    }

    /// <summary>
    /// The message text comes from ProjectFileRefusalCopy.UnmappedPersistedValue with the site path
    /// and the offending ordinal.
    /// </summary>
    private static InvalidOperationException Unmapped(string path, int ordinal) =>
        new(ProjectFileRefusalCopy.UnmappedPersistedValue(path, ordinal));

    /// <summary>
    /// Builds the shared lookup tables once, before any step reads them.
    /// </summary>
    static ProjectFile()
    {
        OutOfScopeForceKeys = [
            "my_kNm", "vx_kN", "t_kNm",
        ];

        ClearedCageKeys =
        [
            ("diameter", "defaultDiameter"),
            ("spacing", "defaultSpacing"),
            ("legCount", "defaultLegCount"),
            ("grade", "defaultGrade"),
            ("bendDiameter", "defaultBendDiameter"),
        ];

        // Keys are compared ordinally; the Ps and NR-family cold-worked entries pass a clause
        // without a cap.
        FormingByDesignation = new(StringComparer.Ordinal)
        {
            ["B400"] = () => Formed("unspecifiedByStandard", "BS 4449 §6"),
            ["B500A"] = () => Formed("unspecifiedByStandard", "BS 4449 §6"),
            ["B500C"] = () => Formed("unspecifiedByStandard", "BS 4449 §6"),
            ["B500B"] = () => Formed("heatTreated", "Engström (Chalmers 2007) p. 4-29"),
            ["K500C-T"] = () => Formed("heatTreated", "SS 212540:2014 tabell B.2"),
            ["Ks 600S"] = () => Formed("hotRolled", "Engström (Chalmers 2007) p. 4-29"),
            ["Ss 260S"] = () => Formed("hotRolled", "Engström (Chalmers 2007) p. 4-29"),
            ["Ks 60"] = () => Formed("hotRolled", "NR 1988 §6:6231"),
            ["Ks 40 (6-16 mm)"] = () => Formed("hotRolled", "NR 1988 §6:6231"),
            ["Ks 40 (16-25 mm)"] = () => Formed("hotRolled", "NR 1988 §6:6231"),
            ["Ks 40 (25-32 mm)"] = () => Formed("hotRolled", "NR 1988 §6:6231"),
            ["Ss 22"] = () => Formed("hotRolled", "NR 1988 §6:6231"),
            ["Ns 500 (nät)"] = () => Formed("coldWorked", "BBK 04 p. 269", "BBK 04 §2.5.2", 420),
            ["Nps 500 (nät)"] = () => Formed("coldWorked", "BBK 04 p. 269", "BBK 04 §2.5.2", 420),
            ["Ps 50"] = () => Formed("coldWorked", "NR 1988 §6:6231", "NR 1988 §6:6232"),
            ["Ns 50 (nät)"] = () => Formed("coldWorked", "NR 1988 §6:6231", "NR 1988 §6:6232"),
            ["Nps 50 (nät)"] = () => Formed("coldWorked", "NR 1988 §6:6231", "NR 1988 §6:6232"),
        };

        KeysSmearedLinksNeverRead = ["legCount", "defaultLegCount", "columnZone", "flangeTransverseReinforcement"];

        TransverseKeysAClosedLinkNeverReads = ["transverseSpacing"];

        // Sites a document lacks are skipped by RenameOrdinals, so one list covers every member
        // type.
        PersistedEnumSites =
        [
            ("state.memberType", Frozen.MemberType),
            ("state.steel.grade.bond", Frozen.BondType),
            ("state.stirrups.grade.bond", Frozen.BondType),
            ("state.stirrups.defaultGrade.bond", Frozen.BondType),
            ("state.steel.grade.ductility.epsilonUk_Percent.source", Frozen.MaterialValueSource),
            ("state.steel.grade.ductility.hardeningRatio.source", Frozen.MaterialValueSource),
            ("state.stirrups.grade.ductility.epsilonUk_Percent.source", Frozen.MaterialValueSource),
            ("state.stirrups.grade.ductility.hardeningRatio.source", Frozen.MaterialValueSource),
            ("state.stirrups.defaultGrade.ductility.epsilonUk_Percent.source", Frozen.MaterialValueSource),
            ("state.stirrups.defaultGrade.ductility.hardeningRatio.source", Frozen.MaterialValueSource),
            ("state.basicLoads.items[*].action.category", Frozen.ImposedCategory),
            ("state.basicLoads.items[*].action.class", Frozen.SnowClass),
            ("state.loadCombinations.items[*].limitState", Frozen.LimitState),
            ("state.designCheckSettings.crackWidthOverrides.evaluatedCombination.limitState", Frozen.LimitState),
            ("state.designCheckSettings.crackWidthOverrides.unconservativeAck.evaluated", Frozen.LimitState),
            ("state.designCheckSettings.crackWidthOverrides.unconservativeAck.codePrescribed", Frozen.LimitState),
            ("state.designCheckSettings.crackWidthOverrides.fallbackTransitionAck.evaluated", Frozen.LimitState),
            ("state.designCheckSettings.crackWidthOverrides.fallbackTransitionAck.codePrescribed", Frozen.LimitState),
            ("state.designCheckSettings.decompressionOverrides.evaluatedCombination.limitState", Frozen.LimitState),
            ("state.designCheckSettings.decompressionOverrides.unconservativeAck.evaluated", Frozen.LimitState),
            ("state.designCheckSettings.decompressionOverrides.unconservativeAck.codePrescribed", Frozen.LimitState),
            ("state.designCheckSettings.decompressionOverrides.fallbackTransitionAck.evaluated", Frozen.LimitState),
            ("state.designCheckSettings.decompressionOverrides.fallbackTransitionAck.codePrescribed", Frozen.LimitState),
            ("state.designCheckSettings.minReinforcementOverrides.evaluatedCombination.limitState", Frozen.LimitState),
            ("state.designCheckSettings.minReinforcementOverrides.unconservativeAck.evaluated", Frozen.LimitState),
            ("state.designCheckSettings.minReinforcementOverrides.unconservativeAck.codePrescribed", Frozen.LimitState),
            ("state.designCheckSettings.minReinforcementOverrides.fallbackTransitionAck.evaluated", Frozen.LimitState),
            ("state.designCheckSettings.minReinforcementOverrides.fallbackTransitionAck.codePrescribed", Frozen.LimitState),
            ("state.creepShrinkage.cementClass", Frozen.CementClass),
            ("state.creepShrinkage.dryingExposure.mode", Frozen.DryingExposureMode),
            ("state.prestressing.relaxationClass", Frozen.RelaxationClass),
            ("state.designCheckSettings.ulsFailureLoadPath", Frozen.UlsLoadPath),
            ("state.designCheckSettings.minimumEccentricityMode", Frozen.MinimumEccentricityMode),
            ("state.designCheckSettings.profiledBarBondSource", Frozen.ProfiledBarBondSource),
            (DeactivatedChecksPath, Frozen.DesignCheckType),
            ("state.designCheckSettings.restraint.edge.aggregate.rock", Frozen.AggregateType),
            ("state.designCheckSettings.restraint.edge.aggregate.sand", Frozen.AggregateSand),
            ("state.designCheckSettings.restraint.end.aggregate.rock", Frozen.AggregateType),
            ("state.designCheckSettings.restraint.end.aggregate.sand", Frozen.AggregateSand),
            ("state.designCheckSettings.restraint.internal.aggregate.rock", Frozen.AggregateType),
            ("state.designCheckSettings.restraint.internal.aggregate.sand", Frozen.AggregateSand),
            ("state.exposureClassParameters.exposureClass", Frozen.ExposureClass),
            ("state.exposureClassParameters.freezeThawClass", Frozen.FreezeThawClass),
            ("state.exposureClassParameters.lifeClass", Frozen.LifeClass),
            ("state.exposureClassParameters.corrosionSensitivity", Frozen.CorrosionSensitivity),
            ("state.exposureClassParameters.structuralClass", Frozen.StructuralClass),
            ("state.exposureClassParameters.pcKlinker", Frozen.PCKlinker),
        ];
    }
}
