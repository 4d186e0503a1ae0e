/*
 * Record pairing the l_x lengths, held in an immutable array, with the AlphaL step expression.
 */
using System.Collections.Immutable;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.EN1168;

public sealed record TransferAtSection(ImmutableArray<Length> l_x, StepExpr AlphaL);
