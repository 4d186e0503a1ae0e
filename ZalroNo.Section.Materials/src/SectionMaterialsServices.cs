using Microsoft.Extensions.DependencyInjection;
using ZalroNo.Section.Materials.Services;

namespace ZalroNo.Section.Materials;

/// <summary>Composition-root registrations of the grade libraries and their catalogues.</summary>
public static class SectionMaterialsServices
{
    /// <summary>
    /// One of each for the whole app: the catalogues relay the library and usage changes they subscribe
    /// to, so every picker sees the same grades.
    /// </summary>
    public static IServiceCollection AddSectionMaterials(this IServiceCollection services)
    {
        services.AddSingleton<GradeUsageService>();
        services.AddSingleton<MaterialLibraryService>();
        services.AddSingleton<SteelGradeService>();
        services.AddSingleton<ConcreteGradeCatalog>();
        services.AddSingleton<ReinforcementGradeCatalog>();
        return services;
    }
}
