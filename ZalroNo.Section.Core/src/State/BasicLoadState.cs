/*
 * Holds one basic load: a required id, name and action, six section force components that default
 * to zero, and an optional loading condition. Type and variability are derived from the action and
 * left out of JSON, and Create assigns a fresh id.
 */
using ZalroNo.Section.DomainObjects.LoadCases;
using System;
using System.Text.Json.Serialization;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// A single basic load with its action and section forces.
/// </summary>
public sealed record BasicLoadState
{
    public required Guid Id { get; init; }

    public required string Name { get; init; }

    public required LoadAction Action { get; init; }

    public double N_kN { get; init; }

    public double Mx_kNm { get; init; }

    public double My_kNm { get; init; }

    public double Vx_kN { get; init; }

    public double Vy_kN { get; init; }

    public double T_kNm { get; init; }

    public LoadingCondition? LoadingCondition { get; init; }

    [JsonIgnore]
    public LoadType Type => Action.Type();

    [JsonIgnore]
    public bool IsVariableLoad => Action.IsVariable();

    /// <summary>
    /// Each call draws a new Guid, so two loads created with equal arguments still differ by Id.
    /// </summary>
    public static BasicLoadState Create(
        string name,
        LoadAction action,
        double n_kN = 0,
        double mx_kNm = 0,
        double my_kNm = 0,
        double vx_kN = 0,
        double vy_kN = 0,
        double t_kNm = 0) =>
        new()
        {
            Id = Guid.NewGuid(),
            Name = name,
            Action = action,
            N_kN = n_kN,
            Mx_kNm = mx_kNm,
            My_kNm = my_kNm,
            Vx_kN = vx_kN,
            Vy_kN = vy_kN,
            T_kNm = t_kNm,
        };

    /// <summary>
    /// The default load is a permanent action named Dead Load with every force zero.
    /// </summary>
    public static BasicLoadState CreateDefault() =>
        Create("Dead Load", new LoadAction.Permanent());
}
