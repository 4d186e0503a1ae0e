using Markdig;
using Markdig.Extensions.Mathematics;
using Markdig.Renderers;
using Markdig.Renderers.Wpf;
using Run = System.Windows.Documents.Run;

namespace ZalroNo.Desktop.Markdown;

/// <summary>
/// MathInline WPF renderer — renders LaTeX text with proper subscript/superscript baseline shift.
/// Parses $...$ content for _{...} and ^{...} and applies WPF baseline alignment.
/// </summary>
public sealed class MathInlineWpfRenderer : WpfObjectRenderer<MathInline>
{
    /// <summary>
    /// Sub- and superscript runs use a fixed size, independent of the surrounding text size.
    /// </summary>
    private const double SubSuperScriptFontSize = 10.0;

    protected override void Write(WpfRenderer renderer, MathInline obj)
    {
        // The tokenizer splits the content into runs, each tagged with a baseline style.
        var tokens = LatexInlineTokenizer.Tokenize(obj.Content.ToString());

        foreach (var token in tokens)
        {
            // Every run is italic, matching math notation, whatever its style.
            var run = new Run(token.Text) { FontStyle = System.Windows.FontStyles.Italic };

            switch (token.Style)
            {
                // Styles other than Subscript and Superscript keep the default baseline and font
                // size.
                case LatexInlineStyle.Subscript:
                    run.BaselineAlignment = System.Windows.BaselineAlignment.Subscript;
                    run.FontSize = SubSuperScriptFontSize;
                    break;
                case LatexInlineStyle.Superscript:
                    run.BaselineAlignment = System.Windows.BaselineAlignment.Superscript;
                    run.FontSize = SubSuperScriptFontSize;
                    break;
            }

            renderer.WriteInline(run);
        }
    }
}

/// <summary>
/// Markdig extension that registers MathInlineWpfRenderer as the MathInline renderer
/// for WPF output. Add to pipeline instead of UseMathematics() alone.
/// </summary>
public sealed class MathWpfExtension : IMarkdownExtension
{
    public void Setup(MarkdownPipelineBuilder pipeline)
    {
        // No parser extension needed — the mathematics extension provides the MathInline node.
    }

    public void Setup(MarkdownPipeline pipeline, IMarkdownRenderer renderer)
    {
        if (renderer is WpfRenderer wpfRenderer)
        {
            // AddIfNotAlready prevents duplicate renderers when Setup runs more than once.
            wpfRenderer.ObjectRenderers.AddIfNotAlready<MathInlineWpfRenderer>();
        }
    }
}

/// <summary>
/// MarkdownPipelineBuilder extension for convenient registration of the MathWpfExtension.
/// Call .UseMathWpf() instead of .UseMathematics() when building the pipeline.
/// </summary>
public static class MathWpfExtensionBuilderExtensions
{
    public static MarkdownPipelineBuilder UseMathWpf(this MarkdownPipelineBuilder pipeline)
    {
        // UseMathematics must be applied so the parser produces MathInline nodes for this
        // renderer.
        pipeline.UseMathematics();
        // The check keeps repeated UseMathWpf calls from registering the extension twice.
        if (!pipeline.Extensions.Contains<MathWpfExtension>())
        {
            pipeline.Extensions.Add(new MathWpfExtension());
        }
        return pipeline;
    }
}
