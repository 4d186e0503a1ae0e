/*
 * Immutable record of a named, typed load with forces N, Vx and Vy and torques Mx, My and T, all
 * as UnitsNet quantities.
 */
using UnitsNet;

namespace ZalroNo.Section.DomainObjects.LoadCases;

public record BasicLoad (
    string Name,
    LoadType Type,
    Force N,
    Torque Mx,
    Torque My,
    Force Vx,
    Force Vy,
    Torque T
    ) {

    /// <summary>
    /// Sets Vx, Vy and T to zero, so only N, Mx and My come from the caller.
    /// </summary>
    public static BasicLoad Create(string name, LoadType type, Force n, Torque mx, Torque my) {
        return new BasicLoad(name, type, n, mx, my, Force.Zero, Force.Zero, Torque.Zero);
    }

    /// <summary>
    /// Each read builds a new record named "New Load" of type G with every component zero.
    /// </summary>
    public static BasicLoad Empty => new BasicLoad("New Load", LoadType.G, Force.Zero, Torque.Zero, Torque.Zero, Force.Zero, Force.Zero, Torque.Zero);
}
