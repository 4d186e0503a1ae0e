/*
 * This record holds the loads near a support together with an optional text giving why they were
 * withheld.
 */
using System.Collections.Immutable;
using Serilog.Core;
using UnitsNet;
using MathNet.Numerics;
using ZalroNo.Section.DomainObjects.Expressions;
using Serilog;
using static UnitsNet.UnitConverter;
using static ZalroNo.Section.DomainObjects.Expressions.Expr;
namespace ZalroNo.Section.DesignCodes.Checks.MemberRows;

/// <summary>
/// WithheldBecause is null unless a caller passes a value.
/// </summary>
public sealed record LoadsNearASupport(
    ImmutableArray<LoadNearASupport> Loads,
    string? WithheldBecause = null);
