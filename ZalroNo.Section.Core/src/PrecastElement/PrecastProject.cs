using System.Collections.Immutable;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using ZalroNo.DesignCodes.Eurocode2.Materials;
using ZalroNo.Persistence;
using ZalroNo.Section.Core.MemberEngine;
using ZalroNo.Section.Core.SectionPicker;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Eurocode2.Versions;
using ZalroNo.Section.Member;
using ZalroNo.Section.PrefabCatalog;

namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>
///     The precast application's shared project: the design basis and the members under consideration.
///     It is everything a project saves, and everything the desk holds — the working device and the saved file agree
///     because the file holds no more than the project.
/// </summary>
[Migratable(40)]
public sealed partial record PrecastProject {
    private const string ClassEveryProfileCarriedBeforeSchema10 = "XC1";

    // Revision 15 stored each bearing's length once, on the tab, though only the support changes it. The text's rule, held since first written: a value the tab alone
    // is entitled to change stays on the tab, anything else is stored where it is owned — so a support's length moves onto its bearing there, and the tab reads it
    // through the derived accessor rather than holding its own copy. A length a tab had replaced gained a [You] record at the value it had then; a length it carried
    // never became one, because it never differed from the support's own, and the override panel still reads onward for it.
    private static readonly string[] StagesInOrder_v15 = ["transfer", "storage", "erection", "finalShort", "finalLong"];

    private static JsonNode Migrate_2(JsonNode data) {
        // Project level only. An existing value, even an empty object, is kept.
        if(data["relativeHumidity"] is null) {
            data["relativeHumidity"] = new JsonObject();
        }

        return data;
    }

    private static JsonNode Migrate_4(JsonNode data) {
        // A file with no members array passes through unchanged, and entries that are not objects
        // are skipped; the later steps follow the same rule.
        foreach(var member in data["members"]?.AsArray() ?? []) {
            if(member is not JsonObject memberObject) {
                continue;
            }

            // Returns the existing creepShrinkage where there is one, so only its missing keys are
            // filled below. A new one starts with an empty relativeHumidity.
            var shrinkage = memberObject["creepShrinkage"] ??=
                new JsonObject { ["relativeHumidity"] = new JsonObject() };

            shrinkage["source"] ??= "FromInputs";
            shrinkage["overrides"] ??= NoStageEntries();
            shrinkage["typed"] ??= NoStageEntries();

            memberObject["finalBearings"] ??=
                new JsonObject { ["left"] = BearingNotStated(), ["right"] = BearingNotStated() };
        }

        return data;
    }

    private static JsonNode Migrate_5(JsonNode data) {
        foreach(var member in data["members"]?.AsArray() ?? []) {
            if(member is not JsonObject memberObject) {
                continue;
            }

            memberObject["loads"] ??= new JsonArray();
        }

        return data;
    }

    private static JsonNode Migrate_6(JsonNode data) {
        foreach(var member in data["members"]?.AsArray() ?? []) {
            if(member is not JsonObject memberObject) {
                continue;
            }

            memberObject["freeEdges"] ??= "NotStated";
        }

        return data;
    }

    private static JsonNode Migrate_7(JsonNode data) {
        foreach(var member in data["members"]?.AsArray() ?? []) {
            if(member is not JsonObject memberObject) {
                continue;
            }

            memberObject["cutBlocks"] ??= new JsonArray();
        }

        return data;
    }

    private static JsonNode Migrate_8(JsonNode data) {
        // The room the slab crosses was held nowhere.
        foreach(var member in data["members"]?.AsArray() ?? []) {
            if(member is not JsonObject memberObject) {
                continue;
            }

            memberObject["fire"] ??= new JsonObject { ["$type"] = "notRequired" };
        }

        return data;
    }

    private static JsonNode Migrate_9(JsonNode data) {
        data["freeEdges"] ??= "NotStated";

        return data;
    }

    private static JsonNode Migrate_10(JsonNode data) {
        // A class every profile of the serie had always carried, retired for the class the member keeps.
        foreach(var member in data["members"]?.AsArray() ?? []) {
            if(member is not JsonObject memberObject) {
                continue;
            }

            // Only members with no exposure gain one; an exposure already saved is kept whole,
            // whatever its class.
            memberObject["exposure"] ??= new JsonObject { ["class"] = ClassEveryProfileCarriedBeforeSchema10, ["maxCrackWidth"] = new JsonObject { ["$type"] = "fromTheAnnex" } };
        }

        return data;
    }

    private static JsonNode Migrate_13(JsonNode data) {
        foreach(var member in data["members"]?.AsArray() ?? []) {
            if(member?["stages"]?["transfer"] is JsonObject transfer) {
                // Said by the drawing where a strength at transfer is known, the app's default otherwise.
                transfer["basisSetBy"] ??= transfer["basis"]?["$type"]?.GetValue<string>() == "byStrength" ||
                                           member["section"]?["prestressing"]?["strengthAtTransferOrigin"] is JsonObject
                    ? "Drawing"
                    : "AppDefault";

                // Nothing said an age for release, and the check ran as though it had been said.
                transfer["ageSetBy"] ??= "AppDefault";
            }
        }

        return data;
    }

    private static JsonNode Migrate_14(JsonNode data) {
        foreach(var member in data["members"]?.AsArray() ?? []) {
            if(member?["section"]?["prestressing"] is JsonObject prestressing) {
                // The producer's own statement was never made; it reads as not stated.
                prestressing["producersOwn"] ??= new JsonObject { ["statement"] = "notStated" };
            }
        }

        return data;
    }

    private static JsonNode Migrate_15(JsonNode data) {
        foreach(var member in data["members"]?.AsArray() ?? []) {
            if(member?["stages"] is not JsonObject stages) {
                continue;
            }

            foreach(var side in new[] { "left", "right" }) {
                double? before = null;

                // Stages are walked in the order StagesInOrder_v15 holds, so before is the length
                // of the nearest earlier stage on this side that had one. A stage with no bearing
                // or no length leaves it untouched.
                foreach(var (stage, index) in StagesInOrder_v15.Select((stage, index) => (stage, index))) {
                    if(stages[stage]?["supports"]?[side] is not JsonObject bearing ||
                       bearing["bearingLength_m"] is not JsonValue length) {
                        continue;
                    }

                    var value = length.GetValue<double>();

                    // Reads value and before as they stand when called. The first length on a side
                    // is always stated, since before is still null. A later one is stated only
                    // where it differs from the one before it, and carried otherwise.
                    JsonObject Recorded() =>
                        value != before
                            ? new JsonObject { ["$type"] = "stated", ["length_m"] = value }
                            : new JsonObject { ["$type"] = "carried" };

                    bearing.Remove("bearingLength_m");
                    bearing["bearingLength"] = Recorded();

                    // A tab that changed the length kept its own, and a [You] record:
                    if(stages["supports"]?[index]?[side] is JsonObject tabBearing) {
                        var tabLength = (tabBearing["bearingLength_m"] as JsonValue)?.GetValue<double>();
                        tabBearing.Remove("bearingLength_m");
                        tabBearing["bearingLength"] = tabLength is { } tabValue && tabValue != value
                            ? new JsonObject { ["$type"] = "stated", ["length_m"] = tabValue }
                            : Recorded();
                    }

                    // Must come after both records are made. Set earlier, every length would
                    // compare equal to itself and read as carried.
                    before = value;
                }
            }
        }

        return data;
    }

    private static JsonNode Migrate_17(JsonNode data) {
        // The end of this member was finished to a flat line; nothing said so.
        foreach(var member in data["members"]?.AsArray() ?? []) {
            foreach(var side in new[] { "left", "right" }) {
                // Only sides whose final bearing is saved as an object gain a fill, and an
                // existing fill is kept.
                if(member?["finalBearings"]?[side] is JsonObject finalSupport && finalSupport["fill"] is null) {
                    finalSupport["fill"] = new JsonObject { ["$type"] = "none" };
                }
            }
        }

        return data;
    }

    private static JsonNode Migrate_18(JsonNode data) {
        // The basis for transfer stopped being one basis for everything past pushing the strands:
        foreach(var member in data["members"]?.AsArray() ?? []) {
            if(member?["section"]?["prestressing"] is JsonObject prestressing) {
                prestressing.Remove("transferBasis");
            }
        }

        return data;
    }

    private static JsonNode Migrate_19(JsonNode data) {
        // Creep and shrinkage had no typed values for a topping; the final stages start with none.
        foreach(var member in data["members"]?.AsArray() ?? []) {
            if(member?["creepShrinkage"] is not JsonObject typed) {
                continue;
            }

            // Only members that already have creepShrinkage gain toppingTyped; one without it
            // gains nothing here.
            typed["toppingTyped"] ??= new JsonObject { ["finalShort"] = new JsonObject(), ["finalLong"] = new JsonObject() };
        }

        return data;
    }

    private static JsonNode Migrate_20(JsonNode data) => data;

    private static JsonNode Migrate_21(JsonNode data) {
        // A member saved before link zones were kept has none.
        foreach(var member in data["members"]?.AsArray() ?? [])
            if(member is JsonObject memberObject && memberObject["linkZones"] is null) {
                memberObject["linkZones"] = new JsonArray();
            }

        return data;
    }

    private static JsonNode Migrate_22(JsonNode data) => data;

    private static JsonNode Migrate_23(JsonNode data) => data;

    private static JsonNode Migrate_24(JsonNode data) {
        // The first link's distance from the end reads as 50 mm where it was never stated.
        foreach(var member in data["members"]?.AsArray() ?? [])
            if(member is JsonObject memberObject) {
                memberObject["firstLink_mm"] ??= 50;
            }

        return data;
    }

    private static JsonNode Migrate_25(JsonNode data) => data;

    private static JsonNode Migrate_26(JsonNode data) {
        // A member saved before these keys reads cot θ = 2.5 and cot θ_f = 1.0.
        foreach(var member in data["members"]?.AsArray() ?? []) {
            if(member is JsonObject memberObject) {
                memberObject["cotTheta"] ??= 2.5;
                memberObject["cotThetaF"] ??= 1.0;
            }
        }

        return data;
    }

    private static JsonNode Migrate_27(JsonNode data) => data;

    private static JsonNode Migrate_28(JsonNode data) {
        // A part's strands used to be whatever the prefab manufacturer drew, with no way to return from an edit to the drawing the part came with.
        foreach(var member in data["members"]?.AsArray() ?? []) {
            foreach(var rowNode in member?["section"]?["ownStrands"]?["rows"]?.AsArray() ?? []) {
                if(rowNode is not JsonObject row || row["across_mm"] is not JsonArray across) {
                    continue;
                }

                // DeepClone because a JsonNode can have only one parent, and each value still sits
                // in across. Every strand starts with no debonded length at either end.
                row["strands"] = new JsonArray(across.Select(x => (JsonNode)new JsonObject {
                    ["across_mm"] = x?.DeepClone(),
                    ["debonded"] = new JsonObject { ["left_m"] = 0, ["right_m"] = 0 }
                }).ToArray());

                // Removed only after the strands are built from it. A row with no across_mm array
                // is left as it is.
                row.Remove("across_mm");
            }
        }

        return data;
    }

    private static JsonNode Migrate_29(JsonNode data) {
        // A point load said nothing about lying on the top face.
        foreach(var member in data["members"]?.AsArray() ?? []) {
            foreach(var loadNode in member?["loads"]?.AsArray() ?? []) {
                // A shape with no $type reads as null and is not a point. Only point loads gain
                // the key, and a value already saved is kept.
                if(loadNode?["shape"] is JsonObject { } position && (string)position["$type"]! == "point") {
                    // No load has said otherwise, ever.
                    position["onTheTopFace"] ??= false;
                }
            }
        }

        return data;
    }

    private static JsonNode Migrate_30(JsonNode data) {
        // Set only where the file has no limits, so limits already saved keep their ratios.
        data["deflectionLimits"] ??= new JsonObject { ["sagSpanRatio"] = 250, ["movementSpanRatio"] = 500 };

        return data;
    }

    private static JsonNode Migrate_31(JsonNode data) {
        // A member saved before transport was kept has none.
        foreach(var member in data["members"]?.AsArray() ?? [])
            if(member?["stages"] is JsonObject memberStages) {
                // Members without a stages object are skipped, and a transport stage already saved
                // is kept.
                memberStages["transport"] ??= new JsonObject { ["$type"] = "none" };
            }

        return data;
    }

    private static JsonNode Migrate_32(JsonNode data) => data;

    private static JsonNode Migrate_33(JsonNode data) => data;

    private static JsonNode Migrate_35(JsonNode data) {
        // A topping member's final short-term stage moves to three days after erection, and its long-term stage by as much, no earlier than that.
        foreach(var member in data["members"]?.AsArray() ?? []) {
            // Only members carrying topping.movedFinalShortFrom_days are moved.
            if(member?["topping"]?["movedFinalShortFrom_days"] is null) {
                continue;
            }

            // A member missing any of the three stages, or any of their start ages, is passed over
            // unchanged.
            if(member["stages"] is not JsonObject stages || stages["erection"]?["startAge_days"]?.GetValue<double>() is not { } erected ||
               stages["finalShort"] is not JsonObject finalShort ||
               finalShort["startAge_days"]?.GetValue<double>() is not { } storageStarts ||
               stages["finalLong"] is not JsonObject finalLong ||
               finalLong["startAge_days"]?.GetValue<double>() is not { } finalLongStarts) {
                continue;
            }

            // Example: erection at 28 days gives 31. A final short-term start of 60 moves to 31,
            // which is 29 days earlier, and a long-term start of 100 moves to 71. A long-term
            // start of 40 would give 11, so it is held at 31.
            var pouredFrom = erected + 3;

            // A final short-term stage that already starts at or before three days past erection
            // is left where it is, and so is its long-term stage.
            if(storageStarts <= pouredFrom) {
                continue;
            }

            finalShort["startAge_days"] = pouredFrom;
            finalLong["startAge_days"] = Math.Max(pouredFrom, finalLongStarts - (storageStarts - pouredFrom));
        }

        return data;
    }

    private static JsonNode Migrate_36(JsonNode data) => data;

    private static JsonNode Migrate_37(JsonNode data) => data;

    private static JsonNode Migrate_38(JsonNode data) => data;

    private static JsonNode Migrate_40(JsonNode data) {
        // A member saved before the strain level was kept reads it at the tension surface.
        foreach(var member in data["members"]?.AsArray() ?? []) {
            if(member is JsonObject memberObject && memberObject["crackWidthStrainLevel"] is null) {
                memberObject["crackWidthStrainLevel"] = "TensionSurface";
            }
        }

        return data;
    }

    private static JsonObject NoStageEntries() => new() {
        ["transfer"] = new JsonObject (),
        ["storage"] = new JsonObject (),
        ["erection"] = new JsonObject (),
        ["finalShort"] = new JsonObject (),
        ["finalLong"] = new JsonObject ()
    };

    private static JsonObject BearingNotStated() => new() {
        ["material"] = new JsonObject { ["$type"] = "notStated" },
        ["bedding"] = new JsonObject { ["$type"] = "notStated" }
    };

    /// <summary>Every project has a design code, always read at the 2004 edition of Eurocode 2.</summary>
    public required DesignCodeState DesignCode {
        get;
        // Whatever edition the value carries is replaced, on construction, on reading a file and
        // on every with that sets DesignCode, so no project holds another edition.
        init => field = value with { EurocodeVersionCode = Eurocode2EditionCode.Ec2004.Instance.Code };
    }

    /// <summary>The relative humidity the members' concrete dries in, stage by stage.</summary>
    public required StageHumidity RelativeHumidity { get; init; }

    /// <summary>The project's choice of cement — the concrete's age-strength class.</summary>
    public CementClass? CementClass { get; init; }

    /// <summary>Which of this project's elements free edges stand along.</summary>
    public required PrecastFreeEdges FreeEdges { get; init; }

    /// <summary>The app's working limits for what a member may do when it stands alone: its own weight present, but nothing else.</summary>
    public required DeflectionLimits DeflectionLimits { get; init; }

    /// <summary>What a check of a member's own weight across work that raised it afterwards measures itself against.</summary>
    public PermanentFactors PermanentFactors { get; init; }

    /// <summary>Whether cover and spacing to the prestress are checked where they govern a shear capacity.</summary>
    public bool ChecksStrandCoverAndSpacing { get; init; }

    /// <summary>
    ///     Whether the note on strand cover and spacing has been dismissed.
    /// </summary>
    /// <remarks>
    ///     Said for one project, never per member. A save made before the field existed reads as not yet dismissed.
    /// </remarks>
    public bool StrandCoverNoteDismissed { get; init; }

    /// <summary>A project holds at least one member; <see cref="Removing" /> never takes its last.</summary>
    public required ImmutableList<PrecastMember> Members { get; init; }

    /// <summary>
    ///     The design basis the project's checks read, composed from this project's own fields — one definition of
    ///     which, shared by everything that sizes, checks or stands a member.
    /// </summary>
    [JsonIgnore]
    public PrecastBasis Basis => new(DesignCode, RelativeHumidity, CementClass, FreeEdges, DeflectionLimits,
        PermanentFactors, StrandDetailing.Of(ChecksStrandCoverAndSpacing));

    /// <summary>The member with this identity, or <c>null</c> when there is none.</summary>
    public PrecastMember? Find(Guid memberId) => Members.Find(member => member.Id == memberId);

    /// <summary>The project carrying the member in place of its predecessor of the same identity.</summary>
    public PrecastProject With(PrecastMember member) {
        ArgumentNullException.ThrowIfNull(member);

        // Matches by Id alone; everything else about the member may differ from what it replaces.
        var index = Members.FindIndex(existing => existing.Id == member.Id);

        if(index < 0) {
            throw new ArgumentException($"The project holds no member {member.Id}; add it with Adding.", nameof(member));
        }

        // SetItem keeps the member's place in the list.
        return this with { Members = Members.SetItem(index, member) };
    }

    /// <summary>The project carrying the member among its members — the precast desk's way of opening a further member.</summary>
    public PrecastProject Adding(PrecastMember member) {
        ArgumentNullException.ThrowIfNull(member);

        // Identity and name are both kept unique. The member is appended, so it stands last in the
        // list the desk presents.
        if(Find(member.Id) is not null) {
            throw new ArgumentException($"The project already holds member {member.Id}.", nameof(member));
        }

        if(Members.Any(existing => SameName(existing.Name, member.Name))) {
            throw new ArgumentException($"The project already holds a member named {member.Name}.", nameof(member));
        }

        return this with { Members = Members.Add(member) };
    }

    /// <summary>
    ///     Why the member may not be called <paramref name="name" />, or <c>null</c> when it may.
    /// </summary>
    /// <remarks>
    ///     Read off <see cref="Members" />, never off the pad's own copy: the pad derives from the model and follows it,
    ///     so a name typed there may not have been handed back yet while it is examined.
    /// </remarks>
    public MemberNameRefusal? NameRefusal(Guid memberId, string name) {
        ArgumentNullException.ThrowIfNull(name);

        if(string.IsNullOrWhiteSpace(name)) {
            return new MemberNameRefusal.Blank();
        }

        // Excludes the member itself, so a member may keep its name or change only its case or
        // surrounding spaces. An id that matches no member is checked against every name.
        var existing = Members.Find(existing => existing.Id != memberId && SameName(existing.Name, name));

        return existing is null ? null : new MemberNameRefusal.Taken(existing.Name);
    }

    /// <summary>The project carrying the member called <paramref name="name" /> in place of the one it carried.</summary>
    /// <remarks>
    ///     The member's identity is what a later analysis, design, drawing and schedule are found by, so changing what it
    ///     is called says nothing about what it is — a saved file keeps every result meant for the member under the new
    ///     name, and a reopened member stands as it did.
    /// </remarks>
    public PrecastProject Renaming(Guid memberId, string name) {
        var member = Find(memberId) ??
                     throw new ArgumentException($"The project holds no member {memberId} to rename.", nameof(memberId));

        var refusal = NameRefusal(memberId, name);

        if(refusal is not null) {
            throw new ArgumentException($"{member.Name} cannot be named '{name}': {refusal}.", nameof(name));
        }

        // Stored trimmed. The refusal compared trimmed names, so the stored name is exactly the
        // one checked.
        return With(member with { Name = name.Trim() });
    }

    /// <summary>
    /// Trimmed and compared ordinally without regard to case: "P1 " and "p1" are the same name.
    /// </summary>
    private static bool SameName(string a, string b) =>
        string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);

    /// <summary>The project carrying the member removed — the precast desk's way of discarding one it no longer wants to carry.</summary>
    public PrecastProject Removing(Guid memberId) {
        var index = Members.FindIndex(member => member.Id == memberId);

        if(index < 0) {
            throw new ArgumentException($"The project holds no member {memberId} to remove.", nameof(memberId));
        }

        // Checked after the lookup, so an unknown id throws ArgumentException even when only one
        // member remains.
        if(Members.Count == 1) {
            throw new InvalidOperationException(
                "A project keeps at least one member; its last one cannot be removed.");
        }

        return this with { Members = Members.RemoveAt(index) };
    }

    /// <summary>The project carrying the member moved by <paramref name="by" /> places along the list the desk presents.</summary>
    public PrecastProject Moving(Guid memberId, int by) {
        var index = Members.FindIndex(member => member.Id == memberId);

        if(index < 0) {
            throw new ArgumentException($"The project holds no member {memberId} to move.", nameof(memberId));
        }

        var target = index + by;

        // Keeps the target within the current count, so a member is never moved off either end.
        if(target < 0 || target >= Members.Count) {
            throw new ArgumentOutOfRangeException(nameof(by),
                by,
                $"{Members[index].Name} is member {index + 1} of {Members.Count}, so it cannot move {by} places.");
        }

        // The target index applies to the list after removal, which places the member right in
        // both directions: moving the second of A, B, C, D by 2 gives A, C, D, B. Members[index]
        // reads the list before removal, since it is immutable. A by of 0 gives an equal list.
        return this with {
            Members = Members.RemoveAt(index).Insert(target, Members[index])
        };
    }

    /// <summary>The project carrying the member stood at the picked catalog profile, with no premises typed.</summary>
    public PrecastProject PickingProfile(Guid memberId, HollowCoreProfile profile, StrandPatternRef picked) =>
        PickingProfile(memberId, profile, picked, RungPremises.None);

    /// <summary>The project carrying the member stood at the wanted section — its sublevel, row and orientation in the picked catalog profile.</summary>
    /// <param name="typed">Premises typed into the rung's compositional fields; none where it has none, as <see cref="PickingProfile(Guid,HollowCoreProfile,StrandPatternRef)" /> passes.</param>
    public PrecastProject PickingProfile(Guid memberId, HollowCoreProfile profile, StrandPatternRef picked,
        RungPremises typed) {
        ArgumentNullException.ThrowIfNull(profile);

        var member = Find(memberId);

        if(member is null) {
            // An unknown member leaves the project as it is instead of throwing, unlike With and
            // Renaming.
            return this;
        }

        var picking = With(member.PreviewProfile(profile, picked, Basis).Member.TakingPremises(typed));

        // Compares the saved forms, so a pick that changes nothing a file would hold hands back
        // this same instance rather than an equal copy.
        return PrecastProjectFile.Write(picking) == PrecastProjectFile.Write(this) ? this : picking;
    }

    /// <summary>
    ///     The project carrying a member the author's own, stood exactly where the source member stands — and nothing
    ///     else, so it may be changed into whatever it is needed to be without touching the source.
    /// </summary>
    public PrecastProject Duplicating(Guid memberId, Guid copyId) {
        var member = Find(memberId) ??
                     throw new ArgumentException($"The project holds no member {memberId} to duplicate.",
                         nameof(memberId));

        return Adding(member.CopiedAs(copyId, CopyName(member.Name)));
    }

    /// <summary>"P1 (2)" of a source named "P1", and "P1 (3)" of one named "P1 (2)".</summary>
    private string CopyName(string source) {
        var match = CopyNumber().Match(source);
        var stem = match.Success ? match.Groups["stem"].Value : source;

        // Range(2, Members.Count + 1) tries "(2)" up to "(Count + 2)". That is Count + 1
        // candidates against at most Count taken names, so First always finds one. The greedy stem
        // strips only the last " (n)": "A (2) (3)" gives the stem "A (2)".
        return Enumerable.Range(2, Members.Count + 1).Select(n => $"{stem} ({n})")
            .First(name => !Members.Any(existing => SameName(existing.Name, name)));
    }

    [GeneratedRegex(@"^(?<stem>.+) \((?<n>[0-9]+)\)$")]
    private static partial Regex CopyNumber();

    /// <summary>The project carrying the named safety class of the standard — the one in force under its national annex, when no class is named.</summary>
    public PrecastProject WithSafetyClass(string safetyClassCode) => this with {
        DesignCode = DesignCode with { SafetyClassCode = safetyClassCode }
    };

    /// <summary>
    ///     The project carrying the stage's relative humidity — its fraction, or <c>null</c> for the honest "not stated".
    /// </summary>
    public PrecastProject WithHumidity(Stage stage, double? fraction) =>
        this with { RelativeHumidity = RelativeHumidity.With(stage, fraction) };

    /// <summary>The project carrying the named cement, or <c>null</c> — the honest "not stated" carried nothing.</summary>
    public PrecastProject WithCementClass(CementClass? cementClass) =>
        this with { CementClass = cementClass };

    /// <summary>The project carrying the free edges set in place of those it carried.</summary>
    public PrecastProject WithFreeEdges(PrecastFreeEdges freeEdges) =>
        this with { FreeEdges = freeEdges };

    /// <summary>The project carrying the deflection limits set in place of those it carried.</summary>
    public PrecastProject WithDeflectionLimits(DeflectionLimits deflectionLimits) =>
        this with { DeflectionLimits = deflectionLimits };

    /// <summary>The project carrying the permanent-load factors set in place of those it carried.</summary>
    public PrecastProject WithPermanentFactors(PermanentFactors permanentFactors) =>
        this with { PermanentFactors = permanentFactors };

    /// <summary>The project carrying whether cover and spacing to the prestress are checked where they govern a shear capacity.</summary>
    public PrecastProject WithStrandCoverAndSpacing(bool checks) =>
        this with { ChecksStrandCoverAndSpacing = checks };

    /// <summary>The project with the note on strand cover and spacing dismissed.</summary>
    public PrecastProject WithStrandCoverNoteDismissed() =>
        this with { StrandCoverNoteDismissed = true };

    /// <summary>
    ///     The name for a member added from the drawing — one above every name already taken that reads as "P" followed
    ///     by a number, counting whatever the author has renamed too.
    /// </summary>
    public string NextMemberName() {
        // Only names of "P" or "p" followed by something int.TryParse accepts are counted; "P"
        // alone, "Beam" or "P1a" count as 0. DefaultIfEmpty keeps Max from throwing on an empty
        // list, and with no numbered name the result is "P1". Example: P1, p7 and Beam give "P8".
        var highest = Members
            .Select(member => member.Name.Length > 1 && member.Name[0] is 'P' or 'p' &&
                              int.TryParse(member.Name.AsSpan(1), out var number)
                ? number
                : 0)
            .DefaultIfEmpty(0)
            .Max();

        return $"P{highest + 1}";
    }

    /// <summary>The instance a project starts from — the drawing's defaults, and one imported generic member.</summary>
    public static PrecastProject New() {
        var generic = GenericMember.Create(Guid.NewGuid(), "P1");

        return new PrecastProject {
            DesignCode = PrecastProjectDefaults.DesignCode,
            RelativeHumidity = PrecastProjectDefaults.RelativeHumidity,
            CementClass = PrecastProjectDefaults.RapidHardeningCement,
            FreeEdges = PrecastProjectDefaults.FreeEdges,
            DeflectionLimits = DeflectionLimits.Default,
            Members = [generic]
        };
    }
}
