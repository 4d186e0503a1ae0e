using UnitsNet;

namespace BeamEC2.Core.Domain.Loads
{
	public partial class UniformLoad
	{
		/// <summary>
		/// Full constructor behind the public one and UpdateWith; a null created time becomes now.
		/// </summary>
		private UniformLoad(Guid id, ForcePerLength amplitude, Length x0Global, Length x1Global, LoadCoordinates loadCoordinates, bool isInactivated, DateTime? created)
			: base(id, x0Global, x1Global, loadCoordinates, isInactivated, created ?? DateTime.Now)
		{
			Amplitude = amplitude;
		}
	}
}
