using ZalroNo.UI.Theming;

namespace ZalroNo.Section.WPF.Theming;

/// <summary>One registered design variant - a folder under Themes/Variants/.</summary>
/// <param name="Name">The folder name, also the value given with <see cref="DesignVariant.Flag"/>.</param>
/// <param name="Summary">What the variant is for.</param>
/// <param name="Accent">The variant's own accent.</param>
/// <param name="HasTokens">The folder ships <c>Tokens.xaml</c>.</param>
/// <param name="HasStyles">The folder ships <c>Styles.xaml</c>.</param>
/// <param name="HasThemeTokens">
/// The folder ships a light/dark token pair, <c>Tokens.Light.xaml</c> and
/// <c>Tokens.Dark.xaml</c>.
/// </param>
public sealed record DesignVariantDefinition(string Name, string Summary, ProductAccent Accent, bool HasTokens, bool HasStyles, bool HasThemeTokens = false);

/// <summary>
/// The design-variant switch.
/// </summary>
/// <remarks>
/// <para>
/// A variant is chosen by the command-line flag or the environment variable;
/// the command line takes precedence. No variant is registered, so the
/// product's own accent and resources are used.
/// </para>
/// </remarks>
public static class DesignVariant
{
    /// <summary>The command-line flag.</summary>
    public const string Flag = "--variant";

    /// <summary>The environment variable.</summary>
    public const string EnvironmentVariable = "ZALRONO_VARIANT";

    /// <summary>
    /// {0} is the definition's Name and {1} the file name. The Name comes from the registered
    /// definition, not the requested text, so a name matched case-insensitively still yields the
    /// folder's own spelling.
    /// </summary>
    const string OverlayUriFormat = "pack://application:,,,/ZalroNo%20Section;component/Themes/Variants/{0}/{1}";

    /// <summary>
    /// The variant this process shows, resolved once on first read.
    /// </summary>
    static readonly System.Lazy<DesignVariantDefinition> Selected = new(Resolve, System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);

    /// <summary>
    /// The registered variants. Empty.
    /// </summary>
    public static IReadOnlyList<DesignVariantDefinition> Registered { get; } =
        System.Array.Empty<DesignVariantDefinition>();

    /// <summary>The variant named, or null for the product.</summary>
    /// <remarks>
    /// Returns null when no name is given or no variant is registered, and
    /// throws when a name matches no registered variant, so a misspelt name
    /// fails rather than silently showing the product.
    /// </remarks>
    static DesignVariantDefinition Resolve()
    {
        // The command line wins only when the flag has a value. A flag followed by a blank value
        // is not null, so it masks the environment variable and the check below returns the
        // product.
        string? requested = FromCommandLine() ?? System.Environment.GetEnvironmentVariable(EnvironmentVariable);
        if (string.IsNullOrWhiteSpace(requested))
        {
            return null!;
        }

        // With nothing registered, any requested name returns the product. The misspelt-name error
        // can only occur once at least one variant is registered.
        if (Registered.Count == 0)
        {
            return null!;
        }

        // Surrounding whitespace is dropped before matching, and the match ignores case.
        requested = requested.Trim();
        var named = Registered.FirstOrDefault(v => string.Equals(v.Name, requested, System.StringComparison.OrdinalIgnoreCase));
        if (named is null)
        {
            // This throws inside the Lazy in ExecutionAndPublication mode, which caches the
            // exception. Every later read of Active rethrows the same error rather than retrying.
            throw new System.InvalidOperationException(
                $"There is no design variant named '{requested}'. " +
                $"Registered variants: {string.Join("; ", Registered.Select(v => $"{v.Name} ({v.Summary})"))}. " +
                $"Add one as a folder under Themes/Variants/ plus an entry in " +
                $"{nameof(DesignVariant)}.{nameof(Registered)} - a misspelt name fails here rather than rendering the product unchanged and looking like the variant did nothing.");
        }

        return named;
    }

    /// <summary>
    /// The value following the flag on the command line, or null when the
    /// flag is absent.
    /// </summary>
    static string? FromCommandLine()
    {
        string[] args = System.Environment.GetCommandLineArgs();
        // Stopping one short of the end means a flag given as the last argument, with no value, is
        // ignored. The first occurrence of the flag wins, and args[0] is the program path.
        for (int i = 0; i < args.Length - 1; i++)
        {
            if (args[i].Equals(Flag, System.StringComparison.OrdinalIgnoreCase))
            {
                return args[i + 1];
            }
        }

        return null;
    }

    /// <summary>The variant this process is showing, or null for the product.</summary>
    public static DesignVariantDefinition Active => Selected.Value;

    /// <summary>The active variant's accent, or the product accent.</summary>
    public static ProductAccent Accent => Active?.Accent ?? AccentRamp.Accent;

    /// <summary>The active variant's token overlay, or null for the product.</summary>
    public static System.Uri TokensOverlay
    {
        get
        {
            var variant = Active;
            // The property type is non-nullable, yet it is null when no variant is active or the
            // folder ships no Tokens.xaml. Callers must check.
            return variant is { HasTokens: true } ? OverlayUri(variant, "Tokens.xaml") : null!;
        }
    }

    /// <summary>The active variant's style overlay, or null for the product.</summary>
    public static System.Uri StylesOverlay
    {
        get
        {
            var variant = Active;
            return variant is { HasStyles: true } ? OverlayUri(variant, "Styles.xaml") : null!;
        }
    }

    /// <summary>
    /// The active variant's rendering-token overlay for the light or dark
    /// theme, or null for the product.
    /// </summary>
    public static System.Uri ThemeTokensOverlay(bool isDark)
    {
        var variant = Active;
        // This is null both without an active variant and with one that ships no light/dark token
        // pair.
        if (variant is not { HasThemeTokens: true })
        {
            return null!;
        }

        string file = isDark ? "Tokens.Dark.xaml" : "Tokens.Light.xaml";
        return OverlayUri(variant, file);
    }

    static System.Uri OverlayUri(DesignVariantDefinition variant, string file) =>
        new(string.Format(OverlayUriFormat, variant.Name, file), System.UriKind.Absolute);
}
