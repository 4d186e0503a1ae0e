/*
 * Represents torsion wall reinforcement steel as a closed choice: stated grades for longitudinal
 * bars and links, or an explicit not-stated marker. Each grade rejects a non-positive yield
 * strength or modulus.
 */
using System;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Torsion;

public abstract record TorsionWallSteel
{
    /// <summary>
    /// The private constructor lets only the nested records derive, so Stated and NotStated are the
    /// only cases.
    /// </summary>
    private TorsionWallSteel()
    {
    }

    public sealed record Stated(WallSteelGrade Longitudinal, WallSteelGrade Links) : TorsionWallSteel;

    public sealed record NotStated : TorsionWallSteel
    {
        private NotStated()
        {
        }

        /// <summary>
        /// One shared instance stands for every not-stated case.
        /// </summary>
        public static NotStated Instance { get; } = new();
    }
}

public sealed record WallSteelGrade
{
    public WallSteelGrade(UnitsNet.Pressure f_yk, UnitsNet.Pressure e_s)
    {
        switch (f_yk)
        {
            // Zero or negative megapascal values throw; a NaN also fails "> 0" and throws.
            case { Megapascals: not > 0 }:
                throw new ArgumentOutOfRangeException(nameof(f_yk), f_yk,
                    "The yield strength must be greater than zero.");
        }

        switch (e_s)
        {
            case { Megapascals: not > 0 }:
                throw new ArgumentOutOfRangeException(nameof(e_s), e_s, "The modulus of elasticity must be greater than zero.");
        }

        F_yk = f_yk;
        E_s = e_s;
    }

    public UnitsNet.Pressure F_yk { get; }
    public UnitsNet.Pressure E_s { get; }
}
