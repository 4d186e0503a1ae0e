/*
 * Builds a calculation report for the current beam in two reactive stages and keeps both current
 * while the report window is open. The first stage turns the option flags, the calculation and the
 * window's open state into a Markdown string. It reads the model, the load case and chart view
 * models and the code checker, and inlines every drawing and chart as a base64 SVG image. The
 * second stage renders that Markdown to HTML with Markdig and inserts editable metadata and
 * summary blocks after the title. It then wraps the result in a full page with styles and a
 * script, writes the page to disk and publishes it as HtmlReport. The page script posts edited
 * metadata and free text back through the WebView2 message channel; UpdateMetadata stores such
 * values in the report settings, and RegenerateHtml rebuilds only the HTML stage.
 */
using BeamEC2.Core.Domain.LoadCombination;
using BeamEC2.Core.Domain.Report;
using BeamEC2.Core.Extensions;
using BeamEC2.Core.Interfaces.CrossSection;
using BeamEC2.Model;
using BeamEC2.Model.CodeCheck;
using BeamEC2.Model.CodeCheck.Eurocode;
using BeamEC2.Model.Serialization;
using BeamEC2.Model.Service;
using BeamEC2.Utilities.Extensions;
using BeamEC2.WPF.Controls;
using BeamEC2.WPF.Controls.Skia;
using BeamEC2.WPF.Helpers;
using BeamEC2.WPF.ViewModels.Charts;
using BeamEC2.WPF.ViewModels.Material;
using BeamEC2.WPF.ViewModels.Reinforcement;
using BeamEC2.WPF.ViewModels.Visualization;
using Markdig;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using System.Text.Json;
using SkiaSharp;

namespace BeamEC2.WPF.ViewModels;

/// <summary>
/// View model behind the report window; the constructor hands the base class a preference key under
/// which this window's always-on-top preference is kept.
/// </summary>
public class ReportGeneratorViewModel : WindowViewModelBase, Splat.IEnableLogger
{
    /// <summary>
    /// Read-only sources for the report: the checker supplies the design check rows, the
    /// cross-section view model the drawn section, the load case manager the load cases and the
    /// material view model the concrete properties.
    /// </summary>
    private readonly EurocodeCodeChecker _eurocodeCodeChecker;
    private readonly CrossSectionsViewModel _crossSectionsViewModel;
    private readonly LoadCaseManagerViewModel _loadCaseManagerViewModel;
    private readonly MaterialViewModel _materialViewModel;

    /// <summary>
    /// Holds the report settings: Metadata supplies the title and the metadata table rows, and
    /// FreeText the text of the summary box.
    /// </summary>
    private readonly ReportService _reportService;
    /// <summary>
    /// Chart view models whose current charts are snapshotted into SVG for the design diagram
    /// section; the ULS one also decides whether the redistribution note is written.
    /// </summary>
    private readonly ULSChartViewModel _ULSChartViewModel;
    private readonly SLSChartViewModel _SLSChartViewModel;
    private readonly DeflectionChartViewModel _DeflectionChartViewModel;
    /// <summary>
    /// Passed to every beam drawing, and supplies the baseline edge the drawings use.
    /// </summary>
    private readonly BeamViewModel _beamViewModel;


    /// <summary>
    /// Generation is gated on this flag. The Markdown stage builds nothing while it is false, and
    /// each switch to true forces a fresh report.
    /// </summary>
    [Reactive]
    public bool IsWindowOpen { get; set; }

    /// <summary>
    /// Output of the first stage and the input of the second, which reads its latest value on every
    /// tick.
    /// </summary>
    [ObservableAsProperty]
    public string? MarkdownReport { get; }

    /// <summary>
    /// Full page text from the second stage, or a small error page when building the page throws.
    /// </summary>
    [ObservableAsProperty]
    public string? HtmlReport { get; }

    /// <summary>
    /// True when the beam has at least one load combination with factor pairs, the same rule
    /// GenerateReport uses to fill the load combination section.
    /// </summary>
    [ObservableAsProperty]
    public bool IsShowLoadCombinationsVisible { get; }

    /// <summary>
    /// True when either longitudinal edge or the shear option has any reinforcement group; a null
    /// option anywhere along the chain counts as none.
    /// </summary>
    [ObservableAsProperty]
    public bool IsShowReinforcementVisible { get; }

    /// <summary>
    /// True only when the beam has more than one span.
    /// </summary>
    [ObservableAsProperty]
    public bool IsDrawTotalLengthVisible { get; }

    /// <summary>
    /// Shortcut to the model service's current beam; GenerateReport tests reinforcement presence
    /// through it.
    /// </summary>
    private BeamModel? Beam
        => ModelService.BeamModel;

    private IReadOnlyCollection<ConcreteDesignSection> DesignSections
        => ModelService.DesignSections;



    public ModelService ModelService { get; }
    public SettingsService SettingsService { get; }
    public ProjectManager ProjectManager { get; }
    public ReactiveCommand<Unit, Unit> SaveAsPdfCommand { get; }

    /// <summary>
    /// Receives the ticks pushed by RegenerateHtml. It is merged into the HTML stage so the page
    /// can be rebuilt without producing new Markdown.
    /// </summary>
    private readonly Subject<Unit> _regenerateHtml = new();
    /// <summary>
    /// Fixed at construction from the process's current directory, so a later change of directory
    /// does not move the file; each successful HTML build overwrites it.
    /// </summary>
    public string HtmlSourcePath { get; }

    /// <summary>
    /// Wires both stages. Every ToPropertyEx call subscribes at once because deferSubscription is
    /// false, so the visibility properties hold values as soon as construction ends.
    /// </summary>
    public ReportGeneratorViewModel(
        Services.IPreferencesService preferencesService,
        BeamViewModel beamViewModel,
        ModelService modelService,
        SettingsService settingsService,
        EurocodeCodeChecker eurocodeCodeChecker,
        CrossSectionsViewModel crossSectionsViewModel,
        LoadCaseManagerViewModel loadCaseManagerViewModel,
        MaterialViewModel materialViewModel,
        ProjectManager projectManager,
        ReportService reportService,
        ULSChartViewModel ULSChartViewModel,
        SLSChartViewModel SLSChartViewModel,
        DeflectionChartViewModel DeflectionChartViewModel) : base(preferencesService, preferenceKey: "WindowPreferences.ReportGenerator.AlwaysOnTop")
    {
        // Each dependency is required; a null one throws ArgumentNullException before any
        // subscription exists.
        ModelService = modelService ?? throw new ArgumentNullException(nameof(modelService));
        SettingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
        _beamViewModel = beamViewModel ?? throw new ArgumentNullException(nameof(beamViewModel));
        _eurocodeCodeChecker = eurocodeCodeChecker ?? throw new ArgumentNullException(nameof(eurocodeCodeChecker));
        _crossSectionsViewModel = crossSectionsViewModel ?? throw new ArgumentNullException(nameof(crossSectionsViewModel));
        _loadCaseManagerViewModel = loadCaseManagerViewModel ?? throw new ArgumentNullException(nameof(loadCaseManagerViewModel));
        _materialViewModel = materialViewModel ?? throw new ArgumentNullException(nameof(materialViewModel));
        ProjectManager = projectManager ?? throw new ArgumentNullException(nameof(projectManager));
        _reportService = reportService ?? throw new ArgumentNullException(nameof(reportService));
        _ULSChartViewModel = ULSChartViewModel ?? throw new ArgumentNullException(nameof(ULSChartViewModel));
        _SLSChartViewModel = SLSChartViewModel ?? throw new ArgumentNullException(nameof(SLSChartViewModel));
        _DeflectionChartViewModel = DeflectionChartViewModel ?? throw new ArgumentNullException(nameof(DeflectionChartViewModel));
        SaveAsPdfCommand = CreateObservableCommand(() => { }, nameof(SaveAsPdfCommand));

        HtmlSourcePath = Path.Combine(Directory.GetCurrentDirectory(), "testReport.html");


        // Tests length divided by section height: below 11, the three "draw cross-section height"
        // options start switched off. Example: 6000 over 600 gives 10, so they are cleared; 9000
        // over 600 gives 15, so they stay on. This runs before the Markdown subscription exists,
        // so the new values become the skipped initial values instead of triggering a rebuild.
        if (Beam!.Length / Beam?.CrossSection!.Height < 11)
        {
            // SpansDrawCrossSectionHeight
            SpansDrawCrossSectionHeight = false;
            // LoadsDrawCrossSectionHeight
            LoadsDrawCrossSectionHeight = false;
            // ReinforcementDrawCrossSectionHeight
            ReinforcementDrawCrossSectionHeight = false;
        }

        // Recomputed each time the model service publishes a new beam.
        ModelService
            .WhenAnyValue(x => x.BeamModel)
            .Select((BeamModel beam) => beam.LoadCombinations.Where((LoadComb loadComb) => loadComb.LoadFactorPairs.Count > 0).Any())
            .ToPropertyEx(this, x => x.IsShowLoadCombinationsVisible, deferSubscription: false);

        ModelService
            .WhenAnyValue(x => x.BeamModel)
            .Select((BeamModel beam) => beam?.LongitudinalReinforcementOption?.UpperEdgeReinforcementGroups?.Any() == true
            || beam?.LongitudinalReinforcementOption?.LowerEdgeReinforcementGroups?.Any() == true
            || beam?.ShearReinforcementOption?.ReinforcementGroups.Any() == true)
            .ToPropertyEx(this, x => x.IsShowReinforcementVisible, deferSubscription: false);

        ModelService
            .WhenAnyValue(x => x.BeamModel)
            .Select((beam) => beam.Spans.Count > 1)
            .ToPropertyEx(this, x => x.IsDrawTotalLengthVisible, deferSubscription: false);

        // Trigger for the Markdown stage. WhenAnyValue emits the current value on subscription, so
        // each option stream skips it and only real changes count; IsWindowOpen counts only when
        // it turns true. StartWith adds one tick at subscription, and the IsWindowOpen filter
        // drops every tick while the window is closed, that one included. A new report option must
        // be added to this merge, or toggling it will not rebuild the report. ShowMetadata and
        // ShowReportSummary are absent because GenerateReport never reads them.
        Observable.Merge(
                this.WhenAnyValue(x => x.ShowSpansAndSupports).ToUnit().Skip(1),
                this.WhenAnyValue(x => x.SpansDrawCrossSectionHeight).ToUnit().Skip(1),
                this.WhenAnyValue(x => x.DrawSpanLengths).ToUnit().Skip(1),
                this.WhenAnyValue(x => x.DrawTotalLength).ToUnit().Skip(1),
                this.WhenAnyValue(x => x.ShowCrossSection).ToUnit().Skip(1),
                this.WhenAnyValue(x => x.ShowMaterialInfo).ToUnit().Skip(1),
                this.WhenAnyValue(x => x.ShowLoadCases).ToUnit().Skip(1),
                this.WhenAnyValue(x => x.LoadsDrawCrossSectionHeight).ToUnit().Skip(1),
                this.WhenAnyValue(x => x.LoadsDrawBeamDimensions).ToUnit().Skip(1),
                this.WhenAnyValue(x => x.ShowLoadCombinations).ToUnit().Skip(1),
                this.WhenAnyValue(x => x.ShowShearForceDiagram).ToUnit().Skip(1),
                this.WhenAnyValue(x => x.ShowBendingMomentDiagram).ToUnit().Skip(1),
                this.WhenAnyValue(x => x.ShowCrackWidthDiagram).ToUnit().Skip(1),
                this.WhenAnyValue(x => x.ShowDeflectionDiagram).ToUnit().Skip(1),
                this.WhenAnyValue(x => x.ShowReinforcement).ToUnit().Skip(1),
                this.WhenAnyValue(x => x.ReinforcementDrawCrossSectionHeight).ToUnit().Skip(1),
                this.WhenAnyValue(x => x.ReinforcementDrawBeamDimensions).ToUnit().Skip(1),
                this.WhenAnyValue(x => x.ShowULSChecks).ToUnit().Skip(1),
                this.WhenAnyValue(x => x.ShowSLSChecks).ToUnit().Skip(1),
                this.WhenAnyValue(x => x.ShowDetailingChecks).ToUnit().Skip(1),
                this.WhenAnyValue(x => x.ShowEquationsULS).ToUnit().Skip(1),
                this.WhenAnyValue(x => x.ShowEquationsSLS).ToUnit().Skip(1),
                this.WhenAnyValue(x => x.ShowEquationsDetailing).ToUnit().Skip(1),
                ModelService.WhenAnyValue(x => x.Calculation).ToUnit().Skip(1),
                this.WhenAnyValue(x => x.IsWindowOpen).Where(isOpen => isOpen).ToUnit())
            .StartWith(Unit.Default)
            .Where(_ => IsWindowOpen)
            .SelectGuarded(GenerateReport, ex =>
            {
                // A failure anywhere in GenerateReport is logged, and the message text becomes the
                // Markdown, so the HTML stage still renders a page that shows the error.
                Log.Error(ex, "Report generation failed: {Message}", ex.Message);
                return $"Report generation failed: {ex.Message}";
            })
            .ToPropertyEx(this, x => x.MarkdownReport, deferSubscription: false);

        // Trigger for the HTML stage. Its sources are explicit rebuild requests, project loads
        // paired by Zip with changes of the report settings, new Markdown, and the two page-only
        // options. Skip(1) drops the first tick of the merged stream. WithLatestFrom swaps every
        // tick for the current Markdown text, so every source rebuilds from the same input.
        Observable.Merge(
                _regenerateHtml,
                Observable.Zip(new[] { ProjectManager.ProjectLoaded.ToUnit(), _reportService.WhenAnyValue(x => x.Settings).ToUnit() }).ToUnit(),
                this.WhenAnyValue(x => x.MarkdownReport).ToUnit(),
                this.WhenAnyValue(x => x.ShowMetadata).ToUnit(),
                this.WhenAnyValue(x => x.ShowReportSummary).ToUnit())
            .Skip(1)
            .WithLatestFrom(this.WhenAnyValue(x => x.MarkdownReport), (_, md) => md)
            .SelectGuarded(
            markdownText =>
            {
                // The metadata is serialized as an array of label/value objects, the names the page
                // script reads and posts back, and inlined as the page's initial table data.
                string json = JsonSerializer.Serialize(_reportService.Settings.Metadata.Select(x => new { label = x.Label, value = x.Value }));

                // UseAdvancedExtensions turns on pipe tables, generic attributes (the {height=...}
                // and {style=...} suffixes written by GenerateReport) and math support, which
                // keeps the $...$ spans for MathJax. UseEmojiAndSmiley turns the
                // :white_check_mark: and :x: shortcodes into emoji, and UseBootstrap adds
                // Bootstrap classes to the rendered elements.
                var pipeline = new MarkdownPipelineBuilder()
                                .UseAdvancedExtensions()
                                .UseEmojiAndSmiley()
                                .UseBootstrap()
                                .Build();
                // The input may be an error message from the first stage; it is rendered the same
                // way as a report.
                var innerHtml = Markdown.ToHtml(markdownText, pipeline);


                // Both optional blocks go straight after the first closing h1 tag, which is the
                // report title. The summary is inserted first and the metadata second at the same
                // offset, so the page reads title, metadata table, summary. If there is no h1,
                // neither block is added.
                if (ShowReportSummary)
                {
                    var h1Index = innerHtml.IndexOf("</h1>", StringComparison.OrdinalIgnoreCase);
                    if (h1Index >= 0)
                    {
                        // The page script looks up the editable div by its id. The no-number class
                        // keeps this heading out of the h2 numbering styled in the head.
                        const string summaryHtml = """

                            <h2 class="no-number" style="margin-top:16px; margin-bottom:4px;">Report Summary</h2>
                            <div id="freetext-wrapper" style="margin:8px 0;">
                              <div id="freetext" contenteditable="true"
                                   style="min-height:4em;padding:4px;border:1px solid #ccc;outline:none;margin:4px 0;">
                              </div>
                            </div>
                            """;
                        // Example: if the title's closing tag starts at offset 120, the block goes
                        // in at 125, just past the five characters of the tag.
                        innerHtml = innerHtml.Insert(h1Index + "</h1>".Length, summaryHtml);
                    }
                }

                if (ShowMetadata)
                {
                    var h1Index = innerHtml.IndexOf("</h1>", StringComparison.OrdinalIgnoreCase);
                    if (h1Index >= 0)
                    {
                        // The table starts empty; the page script fills its tbody from the inlined
                        // metadata. Each row's remove button sits in the third column, which the
                        // print style hides together with the add button.
                        const string metadataHtml = """

                        <div id="metadata-wrapper" style="margin:0;">
                          <button id="add-meta-btn" style="display:block;margin:4px 0;">＋</button>
                          <table id="metadata" style="border-collapse: collapse; width:100%;">
                            <tbody></tbody>
                          </table>
                        </div>
                        """;
                        innerHtml = innerHtml.Insert(h1Index + "</h1>".Length, metadataHtml);
                    }
                }

                // Serialized to a JSON string literal so the page script can assign it directly.
                var jsonFreeText = JsonSerializer.Serialize(_reportService.Settings.FreeText);

                // The page is assembled by hand: a head with MathJax and styles, the rendered
                // article, then one inline script.
                var sb = new StringBuilder();
                sb.AppendLine("<!DOCTYPE html>");
                sb.AppendLine("<html>");
                sb.AppendLine("   <head>");
                sb.AppendLine("       <meta charset=\"utf-8\">");
                sb.AppendLine("       <meta name=\"viewport\" content=\"width=device-width, initial-scale=1\">");
                sb.AppendLine("       <title>Calculation Report</title>");

                #region scripts pdf

                if (true)
                {
                    // MathJax loads asynchronously and typesets the TeX in table cells and
                    // equation lines in the browser.
                    sb.AppendLine("       <script id=\"MathJax-script\" async src=\"https://cdn.jsdelivr.net/npm/mathjax@3/es5/tex-mml-chtml.js\"></script>");

                    sb.AppendLine("       <style>");

                    // The base stylesheet is an embedded resource; when the stream is not found,
                    // the page gets only the rules written below.
                    using var stream = System.Reflection.Assembly.GetExecutingAssembly()
                        .GetManifestResourceStream("ZalroNo.Beam.WPF.Resources.calculationReportStyle.css");
                    if (stream != null)
                    {
                        using var reader = new StreamReader(stream);
                        sb.AppendLine(reader.ReadToEnd());
                    }

                    // manually change for print
                    sb.AppendLine("           .markdown-body {");
                    sb.AppendLine("               box-sizing: border-box;");
                    sb.AppendLine("               min-width: 200px;");
                    sb.AppendLine("               margin: 0 auto;");
                    sb.AppendLine("               padding: 5px;");
                    sb.AppendLine("           }");
                    sb.AppendLine();
                    sb.AppendLine("           /* tighter cell padding for all data tables */");
                    sb.AppendLine("           .markdown-body table            { border-collapse: collapse; width: 100%; table-layout: fixed; }");
                    sb.AppendLine("           .markdown-body th,");
                    sb.AppendLine("           .markdown-body td              { padding: 4px 6px !important; }");
                    // Headings marked no-number, such as the Report Summary heading, skip the h2
                    // counter and get no ::before content.
                    sb.AppendLine("           .markdown-body h2.no-number { counter-increment: none; }");
                    sb.AppendLine("           .markdown-body h2.no-number::before { content: none; }");
                    sb.AppendLine();
                    // Narrow viewports get 15px padding instead of the 5px set above.
                    sb.AppendLine("           @media (max-width: 767px) {");
                    sb.AppendLine("               .markdown-body {");
                    sb.AppendLine("                   padding: 15px;");
                    sb.AppendLine("               }");
                    sb.AppendLine("           }");
                    sb.AppendLine("       </style>");
                    // Print-only rules: the editing controls vanish, and the free-text box loses
                    // its border or disappears entirely once the script has marked it empty.
                    sb.AppendLine("       <style media=\"print\">");
                    sb.AppendLine("         /* hide add/remove buttons and the whole button column */");
                    sb.AppendLine("         #add-meta-btn, .remove-meta-btn, #metadata td:nth-child(3) {");
                    sb.AppendLine("           display: none !important;");
                    sb.AppendLine("         }");
                    sb.AppendLine("       #freetext           { border:none !important; }");
                    sb.AppendLine("       #freetext.is-empty  { display:none !important; }");
                    sb.AppendLine("       </style>");
                }

                #endregion

                sb.AppendLine("   </head>");
                sb.AppendLine("   <body >");
                sb.AppendLine("       <article class=\"markdown-body\">");
                // Appended as is, since it already holds the rendered Markdown with the inserted
                // blocks.
                sb.Append(innerHtml);
                sb.AppendLine("       </article>");

                // The script renders the metadata rows and sends edits to the host through
                // window.chrome.webview.postMessage, the WebView2 channel. When the summary is
                // shown, it sends the free text the same way. The immediately invoked function
                // keeps its names out of the page's global scope.
                sb.AppendLine("       <script>");
                sb.AppendLine("         (function(){");
                sb.AppendLine("           const tbody = document.querySelector('#metadata tbody');");
                sb.AppendLine();
                sb.AppendLine("           // template for one row; label and value go in as text, not markup");
                // esc replaces &, < and > with entities before a value enters the row template, so
                // a label such as a<b shows as text instead of starting a tag.
                sb.AppendLine("           const esc = s => String(s).replace(/&/g,'&amp;').replace(/</g,'&lt;').replace(/>/g,'&gt;');");
                sb.AppendLine("           const rowTemplate = (l,v) =>");
                sb.AppendLine("             `<tr>` +");
                sb.AppendLine("               `<td contenteditable style=\"padding:4px;border:1px solid #ccc;\">${esc(l)}</td>` +");
                sb.AppendLine("               `<td contenteditable style=\"padding:4px;border:1px solid #ccc;\">${esc(v)}</td>` +");
                sb.AppendLine("               `<td style=\"padding:4px;border:1px solid #ccc;text-align:center;\"><button class='remove-meta-btn'>–</button></td>` +");
                sb.AppendLine("             `</tr>`;");
                sb.AppendLine();
                sb.AppendLine("           // render an array of rows");
                sb.AppendLine("           function render(rows) {");
                // render replaces the whole tbody each time it is called.
                sb.AppendLine("             tbody.innerHTML = rows.map(r=>rowTemplate(r.label,r.value)).join('');");
                sb.AppendLine("           }");
                sb.AppendLine();
                sb.AppendLine("           // post current data back to C#");
                sb.AppendLine("           function post() {");
                // post reads the first two cells of every row as trimmed text and sends the
                // complete list with type 'metadata', not just the row that changed.
                sb.AppendLine("             const items = Array.from(tbody.querySelectorAll('tr')).map(r=>({");
                sb.AppendLine("               label: r.children[0].innerText.trim(),");
                sb.AppendLine("               value: r.children[1].innerText.trim()");
                sb.AppendLine("             }));");
                sb.AppendLine("             window.chrome.webview.postMessage({type:'metadata', items });");
                sb.AppendLine("           }");
                sb.AppendLine();
                sb.AppendLine("           // sync on blur");
                // The listener is registered in the capture phase because blur does not bubble;
                // only blurs inside editable metadata cells cause a post.
                sb.AppendLine("           document.addEventListener('blur', e=>{");
                sb.AppendLine("             if (e.target.closest('#metadata td[contenteditable]')) post();");
                sb.AppendLine("           }, true);");
                sb.AppendLine();
                sb.AppendLine("           // add a new row");
                sb.AppendLine("           document.getElementById('add-meta-btn').addEventListener('click', ()=>{");
                // A new row starts with '-' in both cells and is posted at once, so the host's
                // list grows with it.
                sb.AppendLine("             tbody.insertAdjacentHTML('beforeend', rowTemplate('-','-'));");
                sb.AppendLine("             post();");
                sb.AppendLine("           });");
                sb.AppendLine();
                sb.AppendLine("           // remove a row");
                // One click handler on the document also covers remove buttons in rows added after
                // the first render.
                sb.AppendLine("           document.addEventListener('click', e=>{");
                sb.AppendLine("             if (!e.target.classList.contains('remove-meta-btn')) return;");
                sb.AppendLine("             e.target.closest('tr').remove();");
                sb.AppendLine("             post();");
                sb.AppendLine("           });");
                sb.AppendLine();
                // The free-text script is emitted only together with the summary block, because
                // the freetext element exists only then.
                if (ShowReportSummary)
                {
                    sb.AppendLine("           // ==== Free-text sync ====");
                    sb.AppendLine("          const freeTextBox = document.getElementById('freetext');");
                    // jsonFreeText is a JSON string literal, so assigning it through innerText
                    // shows the stored text as plain text.
                    sb.AppendLine($"          freeTextBox.innerText = {jsonFreeText};");
                    sb.AppendLine("           function markEmpty(){ freeTextBox.classList.toggle('is-empty', freeTextBox.innerText.trim()===''); }");
                    sb.AppendLine("           function postFree(){ window.chrome.webview.postMessage({type:'freetext', value: freeTextBox.innerText.trim()}); }");
                    sb.AppendLine("           freeTextBox.addEventListener('input', ()=>{ postFree(); markEmpty(); });");
                    // markEmpty sets the class that the print style uses to hide an empty box, and
                    // the first postFree sends the stored text back as soon as the page loads.
                    sb.AppendLine("           markEmpty(); postFree();");
                }
                // The metadata JSON becomes a JavaScript array literal of label/value objects.
                sb.AppendLine($"           const initial = {json};");

                sb.AppendLine("           render(initial);");
                // An empty list is not posted, so a page with no rows sends no metadata message at
                // load.
                sb.AppendLine("           if (initial.length) post();");
                sb.AppendLine("         })();");
                sb.AppendLine("       </script>");
                sb.AppendLine("   </body>");
                sb.AppendLine("</html>");

                var html = sb.ToString();
                // The file at HtmlSourcePath is overwritten before the HTML is published.
                File.WriteAllText(HtmlSourcePath, html);
                return html;
            }, ex =>
            {
                Log.Error(ex, "Report HTML generation failed: {Message}", ex.Message);
                // On failure, a minimal page with the message replaces the report.
                return $"<html><body><p>Report generation failed: {ex.Message}</p></body></html>";
            })
        .ToPropertyEx(this, x => x.HtmlReport, deferSubscription: false);

    }

    /// <summary>
    /// Replaces the report settings with a new object that merges the arguments into the current
    /// values; a null argument keeps the current free text or metadata list. Example:
    /// UpdateMetadata(freeText: "Checked") keeps the metadata list and swaps only the text.
    /// </summary>
    public void UpdateMetadata(string? freeText = null, IReadOnlyCollection<ReportMetadataItem>? items = null)
    {
        _reportService.Settings = new ReportMetadataSettings(
        freeText ?? _reportService.Settings.FreeText,
        items ?? _reportService.Settings.Metadata);
    }

    /// <summary>
    /// Pushes a tick into the HTML stage, which rebuilds the page from the current Markdown and
    /// settings without regenerating the Markdown.
    /// </summary>
    public void RegenerateHtml()
        => _regenerateHtml.OnNext(Unit.Default);


    /// <summary>
    /// Page-only option, on by default: adds the editable metadata table after the title.
    /// </summary>
    [Reactive]
    public bool ShowMetadata { get; set; } = true;
    /// <summary>
    /// Page-only option, off by default: adds the editable summary box and its sync script.
    /// </summary>
    [Reactive]
    public bool ShowReportSummary { get; set; }




    /// <summary>
    /// Options for the spans drawing in the Geometry section; SpansDrawCrossSectionHeight may be
    /// cleared at construction when length over height is below 11.
    /// </summary>
    [Reactive] public bool ShowSpansAndSupports { get; set; } = true;
    [Reactive] public bool SpansDrawCrossSectionHeight { get; set; } = true;
    [Reactive] public bool DrawSpanLengths { get; set; } = true;
    [Reactive] public bool DrawTotalLength { get; set; }



    /// <summary>
    /// Section switches read by GenerateReport; each one is in the trigger merge, so toggling it
    /// rebuilds the report.
    /// </summary>
    [Reactive] public bool ShowCrossSection { get; set; } = true;
    [Reactive] public bool ShowMaterialInfo { get; set; } = true;
    [Reactive] public bool ShowLoadCases { get; set; } = true;
    [Reactive] public bool LoadsDrawCrossSectionHeight { get; set; } = true;
    [Reactive] public bool LoadsDrawBeamDimensions { get; set; }
    [Reactive] public bool ShowLoadCombinations { get; set; } = true;
    [Reactive] public bool ShowShearForceDiagram { get; set; } = true;
    [Reactive] public bool ShowBendingMomentDiagram { get; set; } = true;
    [Reactive] public bool ShowCrackWidthDiagram { get; set; }
    [Reactive] public bool ShowDeflectionDiagram { get; set; }
    [Reactive] public bool ShowReinforcement { get; set; } = true;
    [Reactive] public bool ReinforcementDrawCrossSectionHeight { get; set; } = true;
    [Reactive] public bool ReinforcementDrawBeamDimensions { get; set; }


    /// <summary>
    /// Each of these adds its whole check table, headed by a shared Eurocode Design Checks heading.
    /// </summary>
    [Reactive] public bool ShowULSChecks { get; set; } = true;
    [Reactive] public bool ShowSLSChecks { get; set; } = true;
    [Reactive] public bool ShowDetailingChecks { get; set; } = true;

    /// <summary>
    /// Add each check's LaTeX lines below its table; they take effect only when the matching
    /// Show...Checks flag is also on.
    /// </summary>
    [Reactive] public bool ShowEquationsULS { get; set; }
    [Reactive] public bool ShowEquationsSLS { get; set; }
    [Reactive] public bool ShowEquationsDetailing { get; set; }

    /// <summary>
    /// Renders the beam with BeamSkiaDrawing into an SVG 800 units wide and appends it as a base64
    /// data URI image. One flag drives both longitudinal and shear reinforcement, drawSpanLengths
    /// becomes the drawing's beam dimension flag, and null load cases draw no loads. Every call in
    /// GenerateReport passes false for support reactions.
    /// </summary>
    private void AddBeamDrawing(StringBuilder markdownBuilder,
        IReadOnlyCollection<LoadCaseViewModel>? loadCases,
        bool drawCrossSectionHeight,
        bool drawReinforcement,
        bool drawSpanLengths,
        bool drawTotalLength,
        bool drawSupportReactions)
    {
        // No hovered object, redraw callback or annotation canvas is given, since the drawing
        // exists only for this single export.
        var beamDrawing = new BeamSkiaDrawing(
            _beamViewModel,
            loadCases,
            drawCrossSectionHeight: drawCrossSectionHeight,
            showLongitudinalReinforcement: drawReinforcement,
            showShearReinforcement: drawReinforcement,
            drawBeamDimensions: drawSpanLengths,
            drawTotalLength: drawTotalLength,
            drawSupportReactions: drawSupportReactions,
            hoveredObject: Guid.Empty,
            redrawAction: null,
            annotationCanvas: null,
            baselineEdge: _beamViewModel.SpansViewModel.BaselineEdge);

        using var imageStream = new MemoryStream();
        beamDrawing.SaveSvgImage(width: 800, imageStream);

        // The blank lines on both sides keep the image in its own paragraph, so it does not join a
        // table or heading line next to it.
        markdownBuilder.AppendLine();
        markdownBuilder.AppendLine($"![](data:image/svg+xml;base64,{Convert.ToBase64String(imageStream.ToArray())})");
        markdownBuilder.AppendLine();
    }


    /// <summary>
    /// Appends report sections to the Markdown in a fixed order, each behind its Show flag: logo
    /// and title, geometry, cross section, materials, load cases, load combinations, design
    /// diagrams, reinforcement and design checks. The Unit argument only carries the trigger tick.
    /// An exception escapes to the stage's error handler, except in chart exports, which catch
    /// failures per chart.
    /// </summary>
    private string GenerateReport(Unit _)
    {
        // The tables read the beam held by the current calculation.
        var beamModel = ModelService.Calculation.Beam;
        StringBuilder markdownBuilder = new();

        // The logo is read from the application's pack resources. When the resource is absent the
        // stream is null, and the image is written with no data.
        using var logStream = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/Resources/Images/CompanyLogo_200x100.png"))?.Stream;
        var pngBytes = Array.Empty<byte>();
        if (logStream != null)
        {
            using var memIcon = new MemoryStream();
            logStream.CopyTo(memIcon);
            pngBytes = memIcon.ToArray();
        }
        var logoBase64 = Convert.ToBase64String(pngBytes);

        // The {height=... align=...} suffix is a Markdig generic attribute and lands on the img
        // element.
        markdownBuilder.AppendLine($"![](data:image/png;base64,{logoBase64}){{height=\"75\" align=\"right\"}}");

        // Takes the first metadata item whose label contains "Title" (ordinal, case-sensitive).
        // Example: a label "Project Title" with value "Slab B2" gives the heading "Slab B2"; with
        // no match, the heading is "Calculation Report".
        var titleItem = _reportService.Settings.Metadata.FirstOrDefault(x => x.Label.Contains("Title"));
        var title = titleItem != null ? titleItem.Value : "Calculation Report";

        // This h1 is the anchor the HTML stage uses to place the metadata and summary blocks.
        markdownBuilder.AppendLine($"# {title}{{style=\"margin-top: 38px;\"}}");

        // The spans and cross-section subsections share this heading, so either flag emits it.
        if (ShowSpansAndSupports || ShowCrossSection)
        {
            markdownBuilder.AppendLine("## Geometry");
        }

        if (ShowSpansAndSupports)
        {
            // spanCounter numbers rows from 1 by pre-increment and is reset before the supports
            // table.
            int spanCounter = 0;
            markdownBuilder.AppendLine("### Spans");
            AddBeamDrawing(markdownBuilder, null, drawCrossSectionHeight: SpansDrawCrossSectionHeight, drawReinforcement: false,
                drawSpanLengths: true, drawTotalLength: DrawTotalLength, drawSupportReactions: false);

            // A ratio of 1.0 at both ends of every span gives the short table. Any other value on
            // any span adds both continuity columns for all spans. Example: a left ratio of 0.5
            // prints as "50 %".
            if (beamModel.Spans.Any((dg) => dg.LeftEndConnectionRigidityRatio != 1.0 || dg.RightEndConnectionRigidityRatio != 1.0))
            {
                markdownBuilder.AppendLine("| Span | Length (mm) | Continuity Factor, Left End | Continuity Factor, Right End |");
                markdownBuilder.AppendLine("|------|------------:|----------------------------:|-----------------------------:|");
                foreach (var span in beamModel.Spans)
                {
                    markdownBuilder.AppendLine($"| Span {++spanCounter} | {span.Length.ToUnitValue().ToText(false)} | {span.LeftEndConnectionRigidityRatio * 100} % | {span.RightEndConnectionRigidityRatio * 100} % |");
                }
            }
            else
            {
                markdownBuilder.AppendLine($"| Span | Length (mm) |");
                markdownBuilder.AppendLine("|------|------------:|");
                foreach (var span in beamModel.Spans)
                {
                    markdownBuilder.AppendLine($"| Span {++spanCounter} | {span.Length.ToUnitValue().ToText(false)} |");
                }
            }


            spanCounter = 0;
            markdownBuilder.AppendLine("### Supports");
            markdownBuilder.AppendLine("| Support | X (mm) | Width (mm) | $k_{x}$ (kN/m) | $k_{\\theta}$ (kNm/rad) | Type |");
            markdownBuilder.AppendLine("|---------|-------:|-----------:|-----------------:|-------------------------:|:----:|");


            foreach (var support in beamModel.Supports)
            {
                // Stiffness is printed only when that degree of freedom is free at the support's
                // node. A fixed one prints positive infinity, formatted by the current culture,
                // followed by "(rigid)".
                var t_stiffness_text = beamModel.Nodes[support].VerticalDof.IsFree
                    ? support.TranslationalStiffness.ToUnitValue().ToText(true)
                    : $"{double.PositiveInfinity} (rigid)";

                var r_stiffness_text = beamModel.Nodes[support].RotationalDof.IsFree
                    ? support.RotationalStiffness.ToUnitValue().ToText(true)
                    : $"{double.PositiveInfinity} (rigid)";

                // Each support gets its own drawing of that support alone, with no beam height or
                // offsets. It is exported as a 60 by 60 SVG and inlined in the Type column.
                var svgDrawing = new SupportsSkiaDrawing(
                    [support],
                    drawingManager: null,
                    beamHeight: 0,
                    isSingleSupportDrawing: true,
                    beamBottomOffsets: null,
                    sectionHeights: null);

                using var svgStream = new MemoryStream();
                svgDrawing.SaveSvgImage(width: 60, height: 60, stream: svgStream);

                markdownBuilder.AppendLine($"| Support {++spanCounter} | {support.X.ToUnitValue().ToText(false)} | {support.Width.ToUnitValue().ToText(false)} | {t_stiffness_text} | {r_stiffness_text} | ![](data:image/svg+xml;base64,{Convert.ToBase64String(svgStream.ToArray())}) |");
            }

            // Materialized once, so the redistribution helpers and the index loop see the same
            // order.
            var supportsList = beamModel.Supports.ToList();
            var spansList = beamModel.Spans.ToList();

            // The table appears only when the spans report redistributed moments. EffectiveFactors
            // is indexed by support position, so it needs an entry for each support. Example: a
            // factor of 0.85 prints as "85 %" of the elastic support moment.
            if (BeamEC2.Core.Domain.Geometry.SupportMomentRedistribution.IsRedistributed(spansList))
            {
                var factors = BeamEC2.Core.Domain.Geometry.SupportMomentRedistribution.EffectiveFactors(spansList);
                markdownBuilder.AppendLine();
                markdownBuilder.AppendLine("### Moment Redistribution");
                markdownBuilder.AppendLine("Ultimate limit state moments are redistributed from the linear elastic analysis according to EN 1992-1-1, 5.5.");
                markdownBuilder.AppendLine();
                markdownBuilder.AppendLine("| Support | Support Moment (% of elastic) |");
                markdownBuilder.AppendLine("|---------|------------------------------:|");
                for (int i = 0; i < supportsList.Count; i++)
                {
                    markdownBuilder.AppendLine($"| Support {i + 1} | {(factors[i] * 100).ToUnitValue().ToText(false)} % |");
                }
            }
        }


        // The property table uses the calculation beam's section, while the drawing shows the
        // section selected in the cross-section view model.
        if (ShowCrossSection)
        {
            IConcreteSection? crossSection = beamModel.CrossSection;
            var crossSectionDrawing = new CrossSectionSkiaDrawing(_crossSectionsViewModel.SelectedCrossSection);

            using var crossSectionStream = new MemoryStream();
            crossSectionDrawing.SaveSvgImage(210, 210, crossSectionStream);
            markdownBuilder.AppendLine();
            markdownBuilder.AppendLine($"### Cross Section ({crossSection.SectionType})");

            // A two-column HTML block with the property table on the left and the drawing on the
            // right. The blank lines inside the divs end the raw HTML blocks, so Markdig parses
            // the Markdown table and image between them.
            markdownBuilder.AppendLine("<div style=\"column-count: 2\">");
            markdownBuilder.AppendLine("  <div style=\"page-break-inside: avoid; break-inside: avoid-column;\">");

            markdownBuilder.AppendLine();
            markdownBuilder.AppendLine("| Variable | Value |");
            markdownBuilder.AppendLine("|----------|:------|");
            markdownBuilder.AppendLine($"| Area | $A={crossSection.Area.ToUnitValue().ToMathJax(includeUnit: true)}$ |");
            markdownBuilder.AppendLine($"| Second Moment of Area | $I_y={crossSection.SecondMomentOfArea.ToUnitValue().ToMathJax(includeUnit: true)}$ |");
            markdownBuilder.AppendLine($"| Self Weight | $g={crossSection.SelfWeight.ToUnitValue().ToMathJax(includeUnit: true)}$ |");
            markdownBuilder.AppendLine();

            markdownBuilder.AppendLine("  </div>");

            markdownBuilder.AppendLine("  <div>");
            markdownBuilder.AppendLine();
            markdownBuilder.AppendLine($"![](data:image/svg+xml;base64,{Convert.ToBase64String(crossSectionStream.ToArray())})");
            markdownBuilder.AppendLine();
            markdownBuilder.AppendLine("  </div>");

            markdownBuilder.AppendLine("</div>");

            markdownBuilder.AppendLine();
            // Listed only when some span overrides the height. Every span is then shown, and those
            // without an override are tagged "(default)".
            if (beamModel.Spans.Any((span) => span.HeightOverride != null))
            {
                markdownBuilder.AppendLine("**Per-span effective heights:**");
                markdownBuilder.AppendLine();
                markdownBuilder.AppendLine("| Span | Section |");
                markdownBuilder.AppendLine("|:-----|:--------|");
                int spanIndex = 1;
                foreach (var span in beamModel.Spans)
                {
                    var spanCrossSection = beamModel.GetSectionForSpan(span);
                    var tag = span.HeightOverride is not null ? string.Empty : " (default)";
                    markdownBuilder.AppendLine($"| Span {spanIndex} | {spanCrossSection.GetDisplayName()}{tag} |");
                    spanIndex++;
                }
                markdownBuilder.AppendLine();
            }
        }

        // Concrete values come from the material view model entry keyed by the concrete quality's
        // name; reinforcement data and partial factors come from the beam's material.
        if (ShowMaterialInfo)
        {
            markdownBuilder.AppendLine();
            markdownBuilder.AppendLine("## Exposure Class");
            var crossSectionViewModel = _materialViewModel.ConcreteViewModels[beamModel.ConcreteMaterial.ConcreteQuality.Name];

            markdownBuilder.AppendLine();
            markdownBuilder.AppendLine("### Material Properties");

            markdownBuilder.AppendLine($"**Concrete**: {crossSectionViewModel.Name}  ");
            markdownBuilder.AppendLine($"**Longitudinal Reinforcement**: {beamModel.ConcreteMaterial.LongitudinalReinforcementQuality.Name}  ");
            markdownBuilder.AppendLine($"**Shear Reinforcement**: {beamModel.ConcreteMaterial.ShearReinforcementQuality.Name}  ");
            markdownBuilder.AppendLine();

            markdownBuilder.AppendLine("| Variable | Value |");
            markdownBuilder.AppendLine("|---------:|---------:|");


            markdownBuilder.AppendLine($"| Concrete Compressive Strength (Characteristic) | $f_{{ck}}={crossSectionViewModel.Concrete.fck.ToUnitValue().ToMathJax(true)}$ |");
            markdownBuilder.AppendLine($"| Concrete Compressive Strength (Mean) | $f_{{cm}}={crossSectionViewModel.Concrete.fcm.ToUnitValue().ToMathJax(true)}$ |");
            markdownBuilder.AppendLine($"| Concrete Tensile Strength (Characteristic) | $f_{{ctk0,05}}={crossSectionViewModel.Concrete.fctk005.ToUnitValue().ToMathJax(true)}$ |");
            markdownBuilder.AppendLine($"| Concrete Tensile Strength (Mean) | $f_{{ctm}}={crossSectionViewModel.Concrete.fctm.ToUnitValue().ToMathJax(true)}$ |");
            markdownBuilder.AppendLine($"| Concrete Elastic Modulus | $E_{{cm}}={crossSectionViewModel.Concrete.Ecm.ToUnitValue().ToMathJax(true)}$ |");
            markdownBuilder.AppendLine();
            markdownBuilder.AppendLine("| Variable | Value |");
            markdownBuilder.AppendLine("|---------:|---------:|");


            markdownBuilder.AppendLine($"| Longitudinal Reinforcement Yield Strength | $f_{{yk}}={beamModel.ConcreteMaterial.LongitudinalReinforcementQuality.fyk.ToUnitValue().ToMathJax(true)}$ |");
            var longDuctility = beamModel.ConcreteMaterial.LongitudinalReinforcementQuality.DuctilityClass;
            // The user-stated ductility row appears only when the longitudinal rebar quality has
            // no ductility class of its own and a stated class exists.
            if (longDuctility == null && beamModel.ConcreteMaterial.StatedDuctilityClass != null)
                markdownBuilder.AppendLine($"| Longitudinal Reinforcement Ductility Class (user-defined) | {beamModel.ConcreteMaterial.StatedDuctilityClass.Value} |");
            markdownBuilder.AppendLine($"| Shear Reinforcement Yield Strength | $f_{{ywk}}={beamModel.ConcreteMaterial.ShearReinforcementQuality.fyk.ToUnitValue().ToMathJax(true)}$ |");

            markdownBuilder.AppendLine($"| Partial safety factor for concrete | $\\gamma_{{c}}={beamModel.ConcreteMaterial.NationalAnnex.gamma_c.ToUnitValue().ToMathJax(true)}$ |");
            markdownBuilder.AppendLine($"| Partial safety factor for rebar | $\\gamma_{{s}}={beamModel.ConcreteMaterial.NationalAnnex.gamma_s.ToUnitValue().ToMathJax(true)}$ |");



            markdownBuilder.AppendLine("### Exposure Class");
            markdownBuilder.AppendLine("| Variable | Value |");
            markdownBuilder.AppendLine("|---------:|---------:|");

            var exposureInput = beamModel.ConcreteMaterial.ExposureClassInputParameters;
            // With separate edges, both upper and lower values are listed; otherwise the
            // lower-edge values stand for the whole section.
            if (exposureInput.UseDifferentUpperAndLower)
            {
                markdownBuilder.AppendLine($"| Exposure Class (Upper) | {beamModel.ConcreteMaterial.ExposureClass_UpperEdge} |");
                markdownBuilder.AppendLine($"| Exposure Class (Lower) | {beamModel.ConcreteMaterial.ExposureClass_LowerEdge} |");

                markdownBuilder.AppendLine($"| Nominal concrete cover (Upper) | $c_{{nom}}={beamModel.ConcreteMaterial.ExposureClassOutputParameters_UpperEdge.MinimumCover.ToUnitValue().ToMathJax(true)}$ |");
                markdownBuilder.AppendLine($"| Nominal concrete cover (Lower) | $c_{{nom}}={beamModel.ConcreteMaterial.ExposureClassOutputParameters_LowerEdge.MinimumCover.ToUnitValue().ToMathJax(true)}$ |");

                // A null maximum crack width is written as \inf, which MathJax shows as the
                // infinity sign.
                markdownBuilder.AppendLine($"| Limiting crack width (Upper) | $w_{{k,max}}={beamModel.ConcreteMaterial.ExposureClassOutputParameters_UpperEdge.MaximumCrackWidth?.ToUnitValue().ToMathJax(true) ?? @"\inf"}$ |");
                markdownBuilder.AppendLine($"| Limiting crack width (Lower) | $w_{{k,max}}={beamModel.ConcreteMaterial.ExposureClassOutputParameters_LowerEdge.MaximumCrackWidth?.ToUnitValue().ToMathJax(true) ?? @"\inf"}$ |");
                markdownBuilder.AppendLine($"| Crack safety factor (Upper) | $\\zeta={beamModel.ConcreteMaterial.ExposureClassOutputParameters_UpperEdge.CrackSafetyFactor.ToUnitValue().ToMathJax(true)}$ |");
                markdownBuilder.AppendLine($"| Crack safety factor (Lower) | $\\zeta={beamModel.ConcreteMaterial.ExposureClassOutputParameters_LowerEdge.CrackSafetyFactor.ToUnitValue().ToMathJax(true)}$ |");
            }
            else
            {
                markdownBuilder.AppendLine($"| Exposure Class | {beamModel.ConcreteMaterial.ExposureClass_LowerEdge} |");


                markdownBuilder.AppendLine($"| Nominal concrete cover | $c_{{nom}}={beamModel.ConcreteMaterial.ExposureClassOutputParameters_LowerEdge.MinimumCover.ToUnitValue().ToMathJax(true)}$ |");

                markdownBuilder.AppendLine($"| Limiting crack width | $w_{{k,max}}={beamModel.ConcreteMaterial.ExposureClassOutputParameters_LowerEdge.MaximumCrackWidth?.ToUnitValue().ToMathJax(true) ?? @"\inf"}$ |");
                markdownBuilder.AppendLine($"| Crack safety factor | $\\zeta={beamModel.ConcreteMaterial.ExposureClassOutputParameters_LowerEdge.CrackSafetyFactor.ToUnitValue().ToMathJax(true)}$ |");
            }
            // These rows follow either layout.
            markdownBuilder.AppendLine($"| Life Class | {beamModel.ConcreteMaterial.ExposureClassInputParameters.LifeClass} |");
            markdownBuilder.AppendLine($"| w/c Ratio | $vct_{{ekv}}={beamModel.ConcreteMaterial.ExposureClassInputParameters.MaxVctEkv.ToUnitValue().ToMathJax(true)}$ |");
            markdownBuilder.AppendLine($"| Corrosion Sensitivity | {beamModel.ConcreteMaterial.ExposureClassInputParameters.Korrosionskanslig} |");


            markdownBuilder.AppendLine("### Creep & Shrinkage");
            markdownBuilder.AppendLine("| Variable | Value |");
            markdownBuilder.AppendLine("|---------:|---------:|");
            markdownBuilder.AppendLine($"| Creep | $\\phi={beamModel.Creep.Result.ToUnitValue().ToMathJax(true)}$ |");
            // The shrinkage strain is multiplied by 1000 and shown with a per-mille sign: 0.0004
            // becomes 0.4 ‰.
            markdownBuilder.AppendLine($"| Shrinkage | $\\varepsilon_{{cs}}={(beamModel.Shrinkage.Result * 1000).ToUnitValue().ToMathJax(true)} \u2030$ |");

            // The time and climate inputs are listed only when creep and shrinkage are computed
            // automatically.
            if (beamModel.ConcreteMaterial.CreepShrinkageParameters.CalculateCreepShrinkageAuto)
            {
                // Days become years by dividing by 365 and rounding: 18250 days gives 50 years,
                // and 28 days gives 0.
                markdownBuilder.AppendLine($"| Time for creep/shrinkage | $t={beamModel.ConcreteMaterial.CreepShrinkageParameters.t.Days}$ days $\\approx {Math.Round(beamModel.ConcreteMaterial.CreepShrinkageParameters.t.Days / 365.0)}$ years |");
                markdownBuilder.AppendLine($"| Time until loading | $t_0={beamModel.ConcreteMaterial.CreepShrinkageParameters.t0.Days}$ days $\\approx {Math.Round(beamModel.ConcreteMaterial.CreepShrinkageParameters.t0.Days / 365.0)}$ years |");
                // RH is stored as a fraction: 0.5 prints as 50%.
                markdownBuilder.AppendLine($"| Relative Humidity | {beamModel.ConcreteMaterial.CreepShrinkageParameters.RH * 100.0}% |");
                markdownBuilder.AppendLine($"| Cement Class | {beamModel.ConcreteMaterial.CreepShrinkageParameters.CementClass} |");
                markdownBuilder.AppendLine($"| Drying Exposure | {beamModel.ConcreteMaterial.CreepShrinkageParameters.DryingExposed} |");
            }
        }

        // Each load case gets a heading with its duration, a drawing of that case alone, and one
        // table for each load type that has entries. Values are converted to kN, kNm, kN/m and mm
        // before formatting.
        if (ShowLoadCases)
        {
            markdownBuilder.AppendLine();
            markdownBuilder.AppendLine("## Load Cases");
            // Load cases come from the load case manager's cache in its item order, not from the
            // beam model.
            foreach (var loadCase in _loadCaseManagerViewModel.LoadCaseViewModelsCache.Items)
            {
                // Load cases section
                markdownBuilder.AppendLine();
                markdownBuilder.AppendLine($"### {loadCase.Name} ({loadCase.Duration})");

                AddBeamDrawing(markdownBuilder, [loadCase], drawCrossSectionHeight: LoadsDrawCrossSectionHeight, drawReinforcement: false,
                    drawSpanLengths: LoadsDrawBeamDimensions, drawTotalLength: false, drawSupportReactions: false);

                if (loadCase.PointLoads.Any())
                {
                    markdownBuilder.AppendLine();
                    markdownBuilder.AppendLine($"#### Point Loads");
                    markdownBuilder.AppendLine("| $P$ (kN) | $x$ (mm) |");
                    markdownBuilder.AppendLine("|---------:|---------:|");
                    foreach (var pl in loadCase.PointLoads)
                        markdownBuilder.AppendLine($"| {pl.Amplitude.ToUnit(UnitsNet.Units.ForceUnit.Kilonewton).ToUnitValue().ToText(false)} | {pl.X_Global.ToUnit(UnitsNet.Units.LengthUnit.Millimeter).ToUnitValue().ToText(false)} |");

                }
                if (loadCase.PointMoments.Any())
                {
                    markdownBuilder.AppendLine();
                    markdownBuilder.AppendLine($"#### Point Moments");
                    markdownBuilder.AppendLine("| $M$ (kNm) | $x$ (mm) |");
                    markdownBuilder.AppendLine("|----------:|---------:|");
                    foreach (var pm in loadCase.PointMoments)
                        markdownBuilder.AppendLine($"| {pm.Amplitude.ToUnit(UnitsNet.Units.TorqueUnit.KilonewtonMeter).ToUnitValue().ToText(false)} | {pm.X_Global.ToUnit(UnitsNet.Units.LengthUnit.Millimeter).ToUnitValue().ToText(false)} |");
                }
                if (loadCase.UniformLoads.Any())
                {
                    markdownBuilder.AppendLine();
                    markdownBuilder.AppendLine($"#### Uniform Loads");
                    markdownBuilder.AppendLine("| $q$ (kN/m) | $x_0$ (mm) | $x_1$ (mm) |");
                    markdownBuilder.AppendLine("|-----------:|-----------:|-----------:|");
                    foreach (var ul in loadCase.UniformLoads)
                        markdownBuilder.AppendLine($"| {ul.Amplitude.ToUnit(UnitsNet.Units.ForcePerLengthUnit.KilonewtonPerMeter).ToUnitValue().ToText(false)} | {ul.X0_Global.ToUnit(UnitsNet.Units.LengthUnit.Millimeter).ToUnitValue().ToText(false)} | {ul.X1_Global.ToUnit(UnitsNet.Units.LengthUnit.Millimeter).ToUnitValue().ToText(false)} |");
                }
                if (loadCase.TrapezoidalLoads.Any())
                {
                    markdownBuilder.AppendLine();
                    markdownBuilder.AppendLine($"#### Trapezoidal Loads");
                    markdownBuilder.AppendLine("| $q_0$ (kN/m) | $q_1$ (kN/m) | $x_0$ (mm) | $x_1$ (mm) |");
                    markdownBuilder.AppendLine("|-------------:|-------------:|-----------:|-----------:|");
                    foreach (var tl in loadCase.TrapezoidalLoads)
                        markdownBuilder.AppendLine($"| {tl.AmplitudeQ0.ToUnit(UnitsNet.Units.ForcePerLengthUnit.KilonewtonPerMeter).ToUnitValue().ToText(false)} | {tl.AmplitudeQ1.ToUnit(UnitsNet.Units.ForcePerLengthUnit.KilonewtonPerMeter).ToUnitValue().ToText(false)} | {tl.X0_Global.ToUnit(UnitsNet.Units.LengthUnit.Millimeter).ToUnitValue().ToText(false)} | {tl.X1_Global.ToUnit(UnitsNet.Units.LengthUnit.Millimeter).ToUnitValue().ToText(false)} |");
                }
            }
        }



        if (ShowLoadCombinations)
        {
            // Lists only combinations with at least one factor pair, the same rule as
            // IsShowLoadCombinationsVisible. If none are left, the whole section, heading
            // included, is skipped.
            var combs = beamModel.LoadCombinations.Where((loadComb) => loadComb.LoadFactorPairs.Count > 0).ToList();

            if (combs.Count != 0)
            {
                markdownBuilder.AppendLine();
                markdownBuilder.AppendLine("## Load Combinations");

                foreach (var comb in combs)
                {
                    markdownBuilder.AppendLine($"### {comb.Name}");
                    markdownBuilder.AppendLine("| Name | $\\gamma_{sup}$ | $\\gamma_{inf}$ |");
                    markdownBuilder.AppendLine("|------|-----------------:|-----------------:|");
                    // Factors print with two decimals: 1.35 stays "1.35", and 1 becomes "1.00".
                    foreach (var pair in comb.LoadFactorPairs)
                        markdownBuilder.AppendLine($"| {pair.LoadCase.Name} | {pair.SuperiorFactor:0.00} | {pair.InferiorFactor:0.00} |");
                }
            }
        }

        // One heading serves all four diagram flags.
        if (ShowShearForceDiagram || ShowBendingMomentDiagram || ShowCrackWidthDiagram || ShowDeflectionDiagram)
        {
            markdownBuilder.AppendLine("## Design Diagrams");
        }

        // The redistribution note is added only when the ULS charts are redistributed and at least
        // one of the two ULS diagrams is shown.
        if (_ULSChartViewModel.IsMomentRedistributed)
        {
            if (ShowShearForceDiagram || ShowBendingMomentDiagram)
            {
                markdownBuilder.AppendLine();
                markdownBuilder.AppendLine("The shear forces and moments in the diagrams below are redistributed (EN 1992-1-1, 5.5).");
                markdownBuilder.AppendLine();
            }
        }

        // Each diagram is the chart view model's current chart exported to SVG; a failed export
        // leaves that diagram and its heading out.
        if (ShowShearForceDiagram)
        {
            AddCartesianChartSvg("Shear Force Diagram", _ULSChartViewModel.ShearResistanceChart);
        }

        if (ShowBendingMomentDiagram)
        {
            AddCartesianChartSvg("Bending Moment Diagram", _ULSChartViewModel.MomentResistanceChart);
        }

        if (ShowCrackWidthDiagram)
        {
            AddCartesianChartSvg("Crack Width Diagram", _SLSChartViewModel.CrackWidthChart);
        }

        if (ShowDeflectionDiagram)
        {
            AddCartesianChartSvg("Deflection Diagram", _DeflectionChartViewModel.DeflectionChart);
        }

        // Presence uses the same null-tolerant tests as IsShowReinforcementVisible, so an empty or
        // absent option leaves the section out even when ShowReinforcement is on.
        var hasUpperReinforcement = Beam?.LongitudinalReinforcementOption?.UpperEdgeReinforcementGroups?.Any() == true;
        var hasLowerReinforcement = Beam?.LongitudinalReinforcementOption?.LowerEdgeReinforcementGroups?.Any() == true;
        var hasShearReinforcement = Beam?.ShearReinforcementOption?.ReinforcementGroups.Any() == true;

        if (ShowReinforcement
            && (hasUpperReinforcement || hasLowerReinforcement || hasShearReinforcement))
        {
            markdownBuilder.AppendLine("## Reinforcement");

            AddBeamDrawing(markdownBuilder, null, drawCrossSectionHeight: ReinforcementDrawCrossSectionHeight, drawReinforcement: true,
                drawSpanLengths: ReinforcementDrawBeamDimensions, drawTotalLength: false, drawSupportReactions: false);

            // If any upper group is of type B, the table gets a b column filled on every row;
            // otherwise that column is left out. Rows are sorted by TagNumber, and the tag is the
            // slab tag for a slab strip section and the beam tag otherwise.
            if (hasUpperReinforcement)
            {
                markdownBuilder.AppendLine("### Reinforcement Upper Edge");
                if (Beam?.LongitudinalReinforcementOption?.UpperEdgeReinforcementGroups?.Any(x => x.ReinforcementType == BeamEC2.Core.Domain.Geometry.Reinforcement.ReinforcementType.B) == true)
                {
                    markdownBuilder.AppendLine("| Tag | $x_0$ (mm) | $x_1$ (mm) | $a$ (mm) | $b$ (mm) | $z$ (mm) |");
                    markdownBuilder.AppendLine("|----:|-----------:|-----------:|---------:|---------:|---------:|");
                    foreach (var longReinf in ModelService.Calculation.Beam.LongitudinalReinforcementOption.UpperEdgeReinforcementGroups.OrderBy(x => x.TagNumber))
                    {
                        var tagText = ModelService.Calculation.Beam.CrossSection is BeamEC2.Core.Domain.Geometry.CrossSection.SlabStripSection
                            ? longReinf.SlabTag
                            : longReinf.BeamTag;
                        markdownBuilder.AppendLine($"| {tagText} | {longReinf.X0.ToUnit(UnitsNet.Units.LengthUnit.Millimeter).ToUnitValue().ToText(false)} | {longReinf.X1.ToUnit(UnitsNet.Units.LengthUnit.Millimeter).ToUnitValue().ToText(false)} | {longReinf.a.ToUnitValue().ToText(false)} | {longReinf.b.ToUnitValue().ToText(false)} | {(longReinf.DistanceToEdge).ToUnitValue().ToText(false)} |");
                    }
                }
                else
                {
                    markdownBuilder.AppendLine("| Tag | $x_0$ (mm) | $x_1$ (mm) | $a$ (mm) | $z$ (mm) |");
                    markdownBuilder.AppendLine("|----:|-----------:|-----------:|---------:|---------:|");
                    foreach (var longReinf in ModelService.Calculation.Beam.LongitudinalReinforcementOption.UpperEdgeReinforcementGroups.OrderBy(x => x.TagNumber))
                    {
                        var tagText = ModelService.Calculation.Beam.CrossSection is BeamEC2.Core.Domain.Geometry.CrossSection.SlabStripSection
                            ? longReinf.SlabTag
                            : longReinf.BeamTag;
                        markdownBuilder.AppendLine($"| {tagText} | {longReinf.X0.ToUnit(UnitsNet.Units.LengthUnit.Millimeter).ToUnitValue().ToText(false)} | {longReinf.X1.ToUnit(UnitsNet.Units.LengthUnit.Millimeter).ToUnitValue().ToText(false)} | {longReinf.a.ToUnitValue().ToText(false)} | {(longReinf.DistanceToEdge).ToUnitValue().ToText(false)} |");
                    }
                }
            }

            if (hasLowerReinforcement)
            {
                // Applies the same layout rules as the upper edge to the lower groups.
                if (Beam?.LongitudinalReinforcementOption?.LowerEdgeReinforcementGroups?.Any(x => x.ReinforcementType == BeamEC2.Core.Domain.Geometry.Reinforcement.ReinforcementType.B) == true)
                {
                    markdownBuilder.AppendLine("### Reinforcement Lower Edge");
                    markdownBuilder.AppendLine("| Tag | $x_0$ (mm) | $x_1$ (mm) | $a$ (mm) | $b$ (mm) | $z$ (mm) |");
                    markdownBuilder.AppendLine("|----:|-----------:|-----------:|---------:|---------:|---------:|");
                    foreach (var longReinf in ModelService.Calculation.Beam.LongitudinalReinforcementOption.LowerEdgeReinforcementGroups.OrderBy(x => x.TagNumber))
                    {
                        var tagText = ModelService.Calculation.Beam.CrossSection is BeamEC2.Core.Domain.Geometry.CrossSection.SlabStripSection
                            ? longReinf.SlabTag
                            : longReinf.BeamTag;
                        markdownBuilder.AppendLine($"| {tagText} | {longReinf.X0.ToUnit(UnitsNet.Units.LengthUnit.Millimeter).ToUnitValue().ToText(false)} | {longReinf.X1.ToUnit(UnitsNet.Units.LengthUnit.Millimeter).ToUnitValue().ToText(false)} | {longReinf.a.ToUnitValue().ToText(false)} | {longReinf.b.ToUnitValue().ToText(false)} | {(longReinf.DistanceToEdge).ToUnitValue().ToText(false)} |");
                    }
                }
                else
                {
                    markdownBuilder.AppendLine("### Reinforcement Lower Edge");
                    markdownBuilder.AppendLine("| Tag | $x_0$ (mm) | $x_1$ (mm) | $a$ (mm) | $z$ (mm) |");
                    markdownBuilder.AppendLine("|----:|-----------:|-----------:|---------:|---------:|");
                    foreach (var longReinf in ModelService.Calculation.Beam.LongitudinalReinforcementOption.LowerEdgeReinforcementGroups.OrderBy(x => x.TagNumber))
                    {
                        var tagText = ModelService.Calculation.Beam.CrossSection is BeamEC2.Core.Domain.Geometry.CrossSection.SlabStripSection
                            ? longReinf.SlabTag
                            : longReinf.BeamTag;
                        markdownBuilder.AppendLine($"| {tagText} | {longReinf.X0.ToUnit(UnitsNet.Units.LengthUnit.Millimeter).ToUnitValue().ToText(false)} | {longReinf.X1.ToUnit(UnitsNet.Units.LengthUnit.Millimeter).ToUnitValue().ToText(false)} | {longReinf.a.ToUnitValue().ToText(false)} | {(longReinf.DistanceToEdge).ToUnitValue().ToText(false)} |");
                    }
                }
            }

            // Shear groups are listed in their stored order with range, diameter and spacing.
            if (hasShearReinforcement)
            {
                markdownBuilder.AppendLine("### Shear Reinforcement");
                markdownBuilder.AppendLine("| $x_0$ (mm) | $x_1$ (mm) | $\\phi$ (mm) | $s$ (mm) |");
                markdownBuilder.AppendLine("|-----------:|-----------:|------------:|---------:|");
                foreach (var shearReinf in ModelService.Calculation.Beam.ShearReinforcementOption.ReinforcementGroups)
                {
                    markdownBuilder.AppendLine($"| {shearReinf.X0.ToUnit(UnitsNet.Units.LengthUnit.Millimeter).ToUnitValue().ToText(false)} | {shearReinf.X1.ToUnit(UnitsNet.Units.LengthUnit.Millimeter).ToUnitValue().ToText(false)} | {shearReinf.Diameter.ToUnitValue().ToText(false)} | {shearReinf.Spacing.ToUnitValue().ToText(false)} |");
                }
            }
        }

        // One heading serves all three check tables.
        if (ShowULSChecks || ShowSLSChecks || ShowDetailingChecks)
        {
            markdownBuilder.AppendLine("## Eurocode Design Checks");
        }



        // Rows are the checker's current design checks of ULS type; the ratio and status cells
        // come from the local formatters at the end of this method.
        if (ShowULSChecks)
        {
            markdownBuilder.AppendLine("### Ultimate Limit State (ULS)");
            markdownBuilder.AppendLine("| Paragraph | Check | Utilization Ratio | Status |");
            markdownBuilder.AppendLine("|-----------|-------|------------------:|-------:|");
            var ulsChecks = _eurocodeCodeChecker.DesignChecks.Items
                .Where(x => x.DesignCheckType == BeamEC2.Core.Design.DesignCheckType.ULS)
                .ToList();

            foreach (var check in ulsChecks)
            {
                markdownBuilder.AppendLine($"| {check.Paragraph}" +
                    $"| {check.ShortDescription} | {getHtmlRatio(check)} | {getHtmlStatus(check)} |");
            }

            // Each check gets a subheading and its LaTeX lines, except those containing \color.
            // Each line is wrapped in $...$ and ends with two spaces, a Markdown hard line break,
            // so the equations stack.
            if (ShowEquationsULS)
            {
                markdownBuilder.AppendLine();
                foreach (var check in ulsChecks)
                {
                    markdownBuilder.AppendLine($"#### {check.ShortDescription}");
                    foreach (var eqn in check.LatexEquations.Where(eqn => !eqn.Contains(@"\color")))
                    {
                        markdownBuilder.AppendLine($"${eqn}$  ");
                    }
                }
            }
        }

        // Same structure as the ULS block, filtered to SLS checks.
        if (ShowSLSChecks)
        {
            markdownBuilder.AppendLine("### Serviceability Limit State (SLS)");
            markdownBuilder.AppendLine("| Paragraph | Check | Utilization Ratio | Status |");
            markdownBuilder.AppendLine("|-----------|-------|------------------:|-------:|");
            var slsChecks = _eurocodeCodeChecker.DesignChecks.Items
                .Where(x => x.DesignCheckType == BeamEC2.Core.Design.DesignCheckType.SLS)
                .ToList();

            foreach (var check in slsChecks)
            {
                markdownBuilder.AppendLine($"| {check.Paragraph}" +
                    $"| {check.ShortDescription} | {getHtmlRatio(check)} | {getHtmlStatus(check)} |");
            }

            if (ShowEquationsSLS)
            {
                markdownBuilder.AppendLine();
                foreach (var check in slsChecks)
                {
                    markdownBuilder.AppendLine($"#### {check.ShortDescription}");
                    foreach (var eqn in check.LatexEquations.Where(eqn => !eqn.Contains(@"\color")))
                    {
                        markdownBuilder.AppendLine($"${eqn}$  ");
                    }
                }
            }
        }

        // Same structure again, filtered to detailing checks.
        if (ShowDetailingChecks)
        {
            markdownBuilder.AppendLine("### Detailing Checks");
            markdownBuilder.AppendLine("| Paragraph | Check | Utilization Ratio | Status |");
            markdownBuilder.AppendLine("|-----------|-------|------------------:|-------:|");
            var detailingChecks = _eurocodeCodeChecker.DesignChecks.Items
                .Where(x => x.DesignCheckType == BeamEC2.Core.Design.DesignCheckType.Detailing)
                .ToList();

            foreach (var check in detailingChecks)
            {
                markdownBuilder.AppendLine($"| {check.Paragraph} " +
                    $"| {check.ShortDescription} | {getHtmlRatio(check)} | {getHtmlStatus(check)} |");
            }

            if (ShowEquationsDetailing)
            {
                markdownBuilder.AppendLine();
                foreach (var check in detailingChecks)
                {
                    markdownBuilder.AppendLine($"#### {check.ShortDescription}");
                    foreach (var eqn in check.LatexEquations.Where(eqn => !eqn.Contains(@"\color")))
                    {
                        markdownBuilder.AppendLine($"${eqn}$  ");
                    }
                }
            }
        }
        // The local functions below either capture markdownBuilder or need only a check, so they
        // belong to this method alone.
        return markdownBuilder.ToString();

        // Snapshots the chart view model and draws the chart into an SVG canvas backed by a memory
        // stream. It then appends a heading and the SVG as a base64 image. Errors are logged and
        // swallowed, so one failing chart does not stop the report.
        void AddCartesianChartSvg(string title, Helpers.ChartViewModel chartViewModel)
        {
            try
            {
                using MemoryStream memoryStream = new MemoryStream();
                using SKManagedWStream skStream = new SKManagedWStream(memoryStream);
                var (chart, snapshot) = ChartHelpers.GetSnapshotChart(chartViewModel);
                using (snapshot)
                {
                    // Width and height are clamped to at least 1, so a chart with zero size still
                    // gives a valid canvas rectangle; a height of 0 becomes 1.
                    var chartHeight = Math.Max(1, chart.Height);
                    var chartWidth = Math.Max(1, chart.Width);
                    // SkiaSharp's SVG canvas completes its document when disposed, so the bytes
                    // are read only after this using block ends.
                    using (var canvas = SKSvgCanvas.Create(SKRect.Create(chartWidth, chartHeight), skStream))
                    {
                        chart.DrawOnCanvas(canvas);
                        canvas.Flush();
                    }

                    memoryStream.Position = 0L;
                    // The heading is written only after drawing succeeds, so a failure leaves no
                    // empty heading behind.
                    markdownBuilder.AppendLine($"### {title}");
                    markdownBuilder.AppendLine($"![](data:image/svg+xml;base64,{Convert.ToBase64String(memoryStream.ToArray())})");
                }
            }
            catch (Exception ex)
            {
                // The chart title is logged as a structured property so each failing chart can be
                // identified.
                Log.Error(ex, "SVG export for {ChartTitle} failed", title);
            }
        }

        // Maps the status to a coloured ratio cell. The "0.0 %" format multiplies by 100, so 0.853
        // prints as "85.3 %". N/A shows a dash, and any other status appears as its own text.
        static string getHtmlRatio(BeamEC2.Core.Design.DesignCheck check)
            => (check.Status) switch
            {
                "PASS" => $"<span style=\"color:#00CC00\">{check.UtilizationRatio:0.0 %}</span>",
                "FAIL" => $"<span style=\"color:#FF0000\">{check.UtilizationRatio:0.0 %}</span>",
                "N/A" => $"<span style=\"color:#FF9900\">-</span>",
                _ => check.Status
            };

        // Builds the status cell with emoji shortcodes for PASS and FAIL, which Markdig's emoji
        // extension turns into symbols; any other status passes through as plain text.
        static string getHtmlStatus(BeamEC2.Core.Design.DesignCheck check)
            => (check.Status) switch
            {
                "PASS" => $":white_check_mark: <span style=\"color:#00CC00\">{check.Status}</span>",
                "FAIL" => $":x: <span style=\"color:#FF0000\">{check.Status}</span>",
                "N/A" => $"<span style=\"color:#FF9900\">{check.Status}</span>",
                _ => check.Status
            };
    }


}
