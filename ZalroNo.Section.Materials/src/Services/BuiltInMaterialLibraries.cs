/*
 * Holds the built-in concrete libraries as static read-only values: each library is built once
 * from a table of grades by one of four private factory helpers. The helpers turn a designation
 * and strengths into a grade record and a stable lowercase id. The All list gathers the libraries
 * in display order, and the three lookup methods search that list. Because the libraries are
 * static auto-property initializers that run in textual order, All must stay declared after the
 * five libraries it lists, or it would capture nulls.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using ZalroNo.Section.Materials.Models;

namespace ZalroNo.Section.Materials.Services;

/// <summary>Built-in material standard libraries.</summary>
public static class BuiltInMaterialLibraries
{
    /// <summary>Reference for the tensile inputs of NR 1988's K grades.</summary>
    private const string NrTensileClause = "NR 1988 §6:6222";

    /// <summary>Reference for the tensile inputs of BKR 94's K grades.</summary>
    private const string Bkr94TensileClause = "BKR 94 §7:222";

    /// <summary>Reference for the tensile inputs of BKR (BFS 2004:9)'s CC grades, BBK 04 tabell 7:222a.</summary>
    private const string Bkr2004TensileClause = "BKR tabell 7:222a";

    /// <summary>
    /// Eurocode standard library.
    /// </summary>
    public static ConcreteLibrary Eurocode { get; } = new()
    {
        Id = "eurocode-en-1992-1-1",
        Name = "EC2",
        Reference = "Table 3.1",
        Description = "European standard for concrete structures. Standard grades from C20/25 to C50/60.",
        Region = "European",
        InForce = new DomainObjects.Materials.InForcePeriod(new DateOnly(2011, 5, 2), null),
        Flag = DomainObjects.Materials.StandardFlag.EuropeanUnion,
        IsBuiltIn = true,
        SortOrder = 0,
        Grades = DomainObjects.Materials.StandardMaterials.Concrete.Grades.Select(EurocodeLibraryGrade).ToImmutableList(),
    };

    /// <summary>
    /// NR 1988 K grades, measured on 150 × 300 cylinders.
    /// </summary>
    public static ConcreteLibrary Nybyggnadsregler1988 { get; } = new()
    {
        Id = "nr-1988",
        Name = "NR 1988",
        Reference = "§6:6221",
        Description = "Swedish K-grades per Nybyggnadsregler BFS 1988:18 §6:6221. The K number is the required strength on a 150 mm cube; the strength shown is NR's f_cck, the true 0,05-fractile on a 150 × 300 cylinder, which is EN 1992-1-1's f_ck.",
        Region = "Swedish",
        InForce = new DomainObjects.Materials.InForcePeriod(new DateOnly(1989, 1, 1), new DateOnly(1994, 1, 1)),
        Flag = DomainObjects.Materials.StandardFlag.Sweden,
        IsBuiltIn = true,
        IsSuperseded = true,
        SortOrder = 3,
        Grades =
        [
            KGrade("nr1988", NrTensileClause, 16, fcck: 11.5, fctk: 1.05),
            KGrade("nr1988", NrTensileClause, 20, fcck: 14.5, fctk: 1.20),
            KGrade("nr1988", NrTensileClause, 25, fcck: 18.0, fctk: 1.40),
            KGrade("nr1988", NrTensileClause, 30, fcck: 21.5, fctk: 1.60),
            KGrade("nr1988", NrTensileClause, 35, fcck: 25.0, fctk: 1.80),
            KGrade("nr1988", NrTensileClause, 40, fcck: 28.5, fctk: 1.95),
            KGrade("nr1988", NrTensileClause, 45, fcck: 32.0, fctk: 2.10),
            KGrade("nr1988", NrTensileClause, 50, fcck: 35.5, fctk: 2.25),
            KGrade("nr1988", NrTensileClause, 55, fcck: 39.0, fctk: 2.40),
            KGrade("nr1988", NrTensileClause, 60, fcck: 42.5, fctk: 2.50),
            KGrade("nr1988", NrTensileClause, 70, fcck: 49.5, fctk: 2.50),
            KGrade("nr1988", NrTensileClause, 80, fcck: 56.5, fctk: 2.50),
        ],
    };

    /// <summary>
    /// BKR 94 K grades, measured on 150 × 300 cylinders.
    /// </summary>
    public static ConcreteLibrary Bkr94 { get; } = new()
    {
        Id = "bkr-94",
        Name = "BKR 94",
        Reference = "§7:221",
        Description = "Swedish K-grades per Boverkets konstruktionsregler BFS 1993:58 §7:221 tabell a. The K number is the required strength on a 150 mm cube; the strength shown is BKR's f_cck, 85 % of the 0,05-fractile on a 150 × 300 cylinder, the correction factor covering long-term effects. BKR hands it to the same design divisor as the cylinder fractile, so it is BKR's own design-basis strength.",
        Region = "Swedish",
        InForce = new DomainObjects.Materials.InForcePeriod(new DateOnly(1994, 1, 1), null),
        Flag = DomainObjects.Materials.StandardFlag.Sweden,
        IsBuiltIn = true,
        IsSuperseded = true,
        SortOrder = 4,
        Grades =
        [
            KGrade("bkr94", Bkr94TensileClause, 16, fcck: 11.5, fctk: 1.05),
            KGrade("bkr94", Bkr94TensileClause, 20, fcck: 14.5, fctk: 1.20),
            KGrade("bkr94", Bkr94TensileClause, 25, fcck: 18.0, fctk: 1.40),
            KGrade("bkr94", Bkr94TensileClause, 30, fcck: 21.5, fctk: 1.60),
            KGrade("bkr94", Bkr94TensileClause, 35, fcck: 25.0, fctk: 1.80),
            KGrade("bkr94", Bkr94TensileClause, 40, fcck: 28.5, fctk: 1.95),
            KGrade("bkr94", Bkr94TensileClause, 45, fcck: 32.0, fctk: 2.10),
            KGrade("bkr94", Bkr94TensileClause, 50, fcck: 35.5, fctk: 2.25),
            KGrade("bkr94", Bkr94TensileClause, 55, fcck: 39.0, fctk: 2.40),
            KGrade("bkr94", Bkr94TensileClause, 60, fcck: 42.5, fctk: 2.50),
            KGrade("bkr94", Bkr94TensileClause, 70, fcck: 49.5, fctk: 2.60),
            KGrade("bkr94", Bkr94TensileClause, 80, fcck: 56.5, fctk: 2.65),
        ],
    };

    /// <summary>
    /// BKR (BFS 2004:9) C classes, measured on 150 × 300 cylinders.
    /// </summary>
    public static ConcreteLibrary Bkr2004 { get; } = new()
    {
        Id = "bkr-bfs-2004-9",
        Name = "BKR (BFS 2004:9)",
        Reference = "tabell 7:221a",
        Description = "Swedish C-classes of BKR (BFS 1993:58 as amended through BFS 2004:9) avsnitt 7:221, read from BBK 04 tabell 7:221a. Both the compressive strength and the tensile strength of tabell 7:222a include long-term effects, so a class reads below the EN 1992-1-1 class of the same name and BKR hands it to the same 1,5 design divisor. Values above 11,5 MPa require utförandeklass I or II, above 24,0 MPa utförandeklass I.",
        Region = "Swedish",
        InForce = new DomainObjects.Materials.InForcePeriod(new DateOnly(2004, 8, 1), null),
        Flag = DomainObjects.Materials.StandardFlag.Sweden,
        IsBuiltIn = true,
        IsSuperseded = true,
        SortOrder = 5,
        Grades =
        [
            BkrGrade("C 12/15", fcck: 11.5, fctk: 1.05),
            BkrGrade("C 16/20", fcck: 15.5, fctk: 1.25),
            BkrGrade("C 20/25", fcck: 19.0, fctk: 1.45),
            BkrGrade("C 25/30", fcck: 24.0, fctk: 1.70),
            BkrGrade("C 28/35", fcck: 27.0, fctk: 1.80),
            BkrGrade("C 30/37", fcck: 29.0, fctk: 1.90),
            BkrGrade("C 32/40", fcck: 30.5, fctk: 2.00),
            BkrGrade("C 35/45", fcck: 33.5, fctk: 2.10),
            BkrGrade("C 40/50", fcck: 38.0, fctk: 2.40),
            BkrGrade("C 45/55", fcck: 43.0, fctk: 2.55),
            BkrGrade("C 50/60", fcck: 47.5, fctk: 2.75),
            BkrGrade("C 54/65", fcck: 51.5, fctk: 2.80),
            BkrGrade("C 55/67", fcck: 52.0, fctk: 2.85),
            BkrGrade("C 58/70", fcck: 55.0, fctk: 2.90),
            BkrGrade("C 60/75", fcck: 57.0, fctk: 2.95),
        ],
    };

    /// <summary>
    /// Swedish standard SS 137003 national annex (Eurocode-based with Swedish requirements).
    /// Contains the additional Swedish grades.
    /// </summary>
    public static ConcreteLibrary SwedishSS137003 { get; } = new()
    {
        Id = "swedish-ss-137003",
        Name = "SS 137003",
        Reference = "Tabell 1",
        Description = "Swedish national annex grades per SS 137003 / SS-EN 206:2013 Appendix L. Supplements Eurocode with C28/35, C32/40, C54/65, C58/70.",
        Region = "Swedish",
        InForce = new DomainObjects.Materials.InForcePeriod(new DateOnly(2015, 5, 5), null),
        Flag = DomainObjects.Materials.StandardFlag.Sweden,
        IsBuiltIn = true,
        SortOrder = 2,
        Grades =
        [
            CreateSwedishSS137003Grade("C28/35", 28.0),
            CreateSwedishSS137003Grade("C32/40", 32.0),
            CreateSwedishSS137003Grade("C54/65", 54.0),
            CreateSwedishSS137003Grade("C58/70", 58.0),
        ],
    };

    /// <summary>All built-in libraries.</summary>
    public static ImmutableList<ConcreteLibrary> All { get; } =
    [
        Eurocode,
        SwedishSS137003,
        Nybyggnadsregler1988,
        Bkr94,
        Bkr2004
    ];

    /// <summary>Find a grade by ID across all libraries.</summary>
    public static ConcreteLibraryGrade? FindGradeById(string gradeId)
    {
        // Libraries are searched in All order (Eurocode, SS 137003, NR 1988, BKR 94, BKR 2004), so
        // if two libraries ever shared a grade id, the earlier library would win.
        foreach (var library in All)
        {
            // Ids are compared with ordinal, case-sensitive equality, so "EC2-C30-37" does not
            // match "ec2-c30-37".
            var grade = library.Grades.FirstOrDefault(g => g.Id == gradeId);
            // Returns on the first match without scanning the remaining libraries.
            if (grade is not null) return grade;
        }
        // Reached when no library holds the id, including a null or empty id, because every
        // generated id has a non-empty prefix.
        return null;
    }

    /// <summary>Find a grade by library ID and grade name.</summary>
    public static ConcreteLibraryGrade? FindGradeByName(string libraryId, string gradeName)
    {
        // An unknown library id leaves library null, and the null-conditional on the next line
        // turns that into a null result rather than an exception.
        var library = All.FirstOrDefault(l => l.Id == libraryId);
        // Matches the grade's display name exactly, so callers must use each library's own form,
        // e.g. "K 16" for the K grades or "C 12/15 (BBK 04)" for BKR 2004, not the bare class
        // name.
        return library?.Grades.FirstOrDefault(g => g.Grade.Name == gradeName);
    }

    /// <summary>Find a library by ID.</summary>
    public static ConcreteLibrary? GetLibrary(string? libraryId)
        => string.IsNullOrEmpty(libraryId) ? null : All.FirstOrDefault(l => l.Id == libraryId);

    /// <summary>
    /// Wraps an existing shared standard grade without copying or altering its values. The id is
    /// derived from the name, e.g. "C30/37" becomes "ec2-c30-37".
    /// </summary>
    private static ConcreteLibraryGrade EurocodeLibraryGrade(DomainObjects.Materials.ConcreteGrade grade)
    {
        // The grade order follows the source sequence because Select and ToImmutableList keep it.
        return new ConcreteLibraryGrade
        {
            Id = $"ec2-{grade.Name.ToLowerInvariant().Replace("/", "-")}",
            Grade = grade,
        };
    }

    /// <summary>
    /// Builds one K grade from its cube number. For idPrefix "nr1988" and cube 16, the id is
    /// "nr1988-k16", the name is "K 16" and the description is "16 MPa cube strength". The
    /// compressive value stored is fcck, not the cube number.
    /// </summary>
    private static ConcreteLibraryGrade KGrade(string idPrefix, string tensileClause, int cube, double fcck, double fctk)
    {
        // The with expression copies the code-derived grade and changes only the description and
        // tensile override. The compressive input from CodeDerived stays as it is.
        return new ConcreteLibraryGrade
        {
            Id = $"{idPrefix}-k{cube}",
            Grade = DomainObjects.Materials.ConcreteGrade.CodeDerived($"K {cube}", fcck) with
            {
                Description = $"{cube} MPa cube strength",
                Fctk005Override = new DomainObjects.Materials.MaterialOverride<double>.Published(fctk, tensileClause),
            },
        };
    }

    /// <summary>
    /// Builds a BKR 2004 C class and ties its tensile value to the 7:222a clause. The id drops
    /// spaces and turns slashes into hyphens, so "C 12/15" becomes "bkr2004-c12-15".
    /// </summary>
    private static ConcreteLibraryGrade BkrGrade(string designation, double fcck, double fctk)
    {
        // The name gets a "(BBK 04)" suffix, so "C 25/30 (BBK 04)" stays apart from the Eurocode
        // grade of the same class. Unlike KGrade, no description is set.
        return new ConcreteLibraryGrade
        {
            Id = $"bkr2004-{designation.ToLowerInvariant().Replace(" ", "").Replace("/", "-")}",
            Grade = DomainObjects.Materials.ConcreteGrade.CodeDerived($"{designation} (BBK 04)", fcck) with
            {
                Fctk005Override = new DomainObjects.Materials.MaterialOverride<double>.Published(fctk, Bkr2004TensileClause),
            },
        };
    }

    /// <summary>
    /// Creates an SS 137003 grade from its class name and cylinder strength. For example, "C28/35"
    /// gives the id "ss137003-c28-35".
    /// </summary>
    private static ConcreteLibraryGrade CreateSwedishSS137003Grade(string name, double fckCyl)
    {
        // Unlike the K and BKR helpers, this helper sets no tensile override, so only the name and
        // cylinder strength reach CodeDerived.
        return new ConcreteLibraryGrade
        {
            Id = $"ss137003-{name.ToLowerInvariant().Replace("/", "-")}",
            Grade = DomainObjects.Materials.ConcreteGrade.CodeDerived(name, fckCyl),
        };
    }
}
