/*
 * Names two ways tendon failure is treated; the private constructor limits the cases to these two
 * data-free nested records.
 */
using ZalroNo.DesignCodes.Eurocode2;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.DomainObjects;

using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Versions
{
	public abstract record TendonFailureRule
	{
		private TendonFailureRule()
		{
		}

		public sealed record ReducedTendonAreaUnderFrequentMoment : TendonFailureRule;
		public sealed record NoSectionVerification : TendonFailureRule;
	}
}
