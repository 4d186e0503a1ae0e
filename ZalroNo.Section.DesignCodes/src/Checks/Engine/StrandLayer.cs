/*
 * Immutable data for one strand layer: its tendon ids, transmission lengths, transfer and final
 * forces, final stress, nominal diameter, bond condition, and bond strength and anchorage length
 * as step expressions.
 */
using System;
using System.Collections.Immutable;
using ZalroNo.Section.DesignCodes.Eurocode2.Prestress;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

public sealed record StrandLayer(ImmutableArray<Guid> TendonIds,   
    TransmissionLengths TransmissionLengths,
    Force TransferForce,  
    Force FinalForce,
    CalcValue<Pressure> FinalStress,
    Length NominalDiameter,
    StrandBondCondition Bond,
    StepExpr BondStrength,
    StepExpr AnchorageLength);
