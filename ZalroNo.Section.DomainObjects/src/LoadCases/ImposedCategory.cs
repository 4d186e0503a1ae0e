namespace ZalroNo.Section.DomainObjects.LoadCases;

/// <summary>
/// The categories of use of an imposed load (EN 1991-1-1 Table 6.1, 6.7, 6.9).
/// </summary>
public enum ImposedCategory
{
    CategoryA = 0,
    CategoryB = 1,
    CategoryC = 2,
    CategoryD = 3,
    CategoryE = 4,
    CategoryF = 5,
    CategoryG = 6,
    CategoryH = 7,
}
