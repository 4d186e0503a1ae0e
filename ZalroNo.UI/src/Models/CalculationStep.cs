using System.Windows;

namespace ZalroNo.UI.Models;

/// <summary>
/// Represents a single step in the calculation process for transparency and verification.
/// Supports NBR 8681 documentation artifacts (demanda, capacidade, ação).
/// </summary>
/// <param name="Description">Demand description (e.g., "First-order structural period"). BR 1.3.6</param>
/// <param name="LaTeX">LaTeX formula string that was rendered.</param>
/// <param name="Annotation">Optional text annotation (legacy).</param>
/// <param name="IsFirstSection">When true, renders top divider and larger gap (NBR 8681 §3.7.1-2).</param>
/// <param name="Reference">NBR section, Eurocode, or corrigendum anchor. BR 1.3.7</param>
/// <param name="Explanation">Plain English rationale for this step. BR 1.3.9</param>
/// <param name="Label">Optional short label shown in a code-analysis callout.</param>
public sealed record CalculationStep(
    string Description,
    string LaTeX,
    string? Annotation = null,
    bool IsFirstSection = false,
    string? Reference = null,
    string? Explanation = null,
    string? Label = null);
