/*
 * Declares a material contract giving density, stress-strain profile, a meshing flag and elastic
 * modulus, using UnitsNet quantity types.
 */
using UnitsNet;
using ZalroNo.Section.DomainObjects.StressStrainProfiles;
using ZalroNo.Section.NumericExtensions;
using System.Diagnostics.CodeAnalysis;

namespace ZalroNo.Section.DomainObjects.Materials
{
    public interface IMaterial
    {
        Density Density { get; }
        StressStrainProfile StressStrainProfile { get; }
        bool IsMeshed { get; }
        
        /// <summary>
        /// The modulus is typed as Pressure because UnitsNet has no separate stress type.
        /// </summary>
        Pressure ElasticModulus { get; }
    }
}
