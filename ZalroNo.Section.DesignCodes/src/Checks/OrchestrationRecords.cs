using System;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

namespace ZalroNo.Section.DesignCodes.Checks;

/// <summary>The biaxial shear interaction state of one combination: <c>η_x</c>/<c>η_y</c> are the two axes' values, <paramref name="GoverningLoadCaseId"/> the governing combination, and <paramref name="Basis"/> the <see cref="BiaxialShearBasis"/> they were read on.</summary>
public sealed record BiaxialShearInteraction(
    Guid GoverningLoadCaseId,
    string GoverningLoadCaseName,
    double EtaX,
    double EtaY,
    BiaxialShearBasis Basis);

/// <summary>The value-form record of one pseudo-case that entered a check's ranking: the check, the pseudo-case's id and name, and its derivation.</summary>
public sealed record PseudoCaseUtilization(
    DesignCheckType Check,
    Guid Id,
    string Name,
    ZalroNo.Section.DomainObjects.Expressions.IPopupDesignResult Derivation)
{
    /// <summary>The pseudo-case's utilization U, read from its OWN explanation tree.</summary>
    public double Utilization => Derivation.UtilizationRatio;
}
