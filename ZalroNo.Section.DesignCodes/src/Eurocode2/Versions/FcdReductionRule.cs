/*
 * Picks how design concrete strength is reduced: by the national annex's alpha_cc, or by a
 * reference fck and ktc factor, which supplies no alpha_cc.
 */
using ZalroNo.DesignCodes.Eurocode2;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;

using UnitsNet;


namespace ZalroNo.Section.DesignCodes.Eurocode2.Versions
{
	public abstract record FcdReductionRule
	{
		private FcdReductionRule()
		{
		}

		public sealed record AnnexAlphaCc : FcdReductionRule
		{
			public override double? AlphaCc(IEurocode2NationalAnnex na) => na.AlphaCC;
			public override FcdReductionRule WithFckReplacedByFckT() => this;
		}
		public sealed record EtaCcKtc(Pressure FckRef, double Ktc) : FcdReductionRule
		{
			public override double? AlphaCc(IEurocode2NationalAnnex na) => null;
			/// <summary>
			/// Switching to fck(t) keeps FckRef but fixes Ktc at 0.85.
			/// </summary>
			public override FcdReductionRule WithFckReplacedByFckT() => this with { Ktc = 0.85 };

		}
		public abstract double? AlphaCc(IEurocode2NationalAnnex na);
		public abstract FcdReductionRule WithFckReplacedByFckT();
	}
}
