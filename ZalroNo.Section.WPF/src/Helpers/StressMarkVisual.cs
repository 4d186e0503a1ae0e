/*
 * Holds one stress mark ready to draw: its line geometry, limit flags, display strings and
 * position.
 */
using System;
using System.Windows.Media;
using ZalroNo.Section.Core.Visualization.StrainForce;

namespace ZalroNo.Section.WPF.Helpers;

public sealed record StressMarkVisual( Geometry Line, bool IsLimit, bool Exceeds, string Symbol, string Index, string Figure, double X, double Y );
