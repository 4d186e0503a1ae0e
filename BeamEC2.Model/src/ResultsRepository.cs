/*
 * Caches sectional results by position and load case combination. Each lookup asks the model
 * results only for pairs not yet stored, so repeated queries reuse earlier values.
 */
using System.Collections.Generic;
using BeamEC2.Core.Domain;
using BeamEC2.Core.Result;
using BeamEC2.Utilities;

namespace BeamEC2.Model
{
	public class ResultsRepository
	{
		private readonly Dictionary<XKey, Dictionary<ILoadCaseCombination, SectionalResult>> _results = new();

		public List<SectionalResult> GetResults(BeamModelResults modelResults, XKey x,
			IEnumerable<ILoadCaseCombination> loadCaseCombs)
		{
			if (!_results.TryGetValue(x, out var results))
			{
				results = new Dictionary<ILoadCaseCombination, SectionalResult>();
				_results.Add(x, results);
			}

			var res = new List<SectionalResult>();
			foreach (var combination in loadCaseCombs)
			{
				if (!results.TryGetValue(combination, out var sectionalResult))
				{
					// Each (x, combination) pair is computed once; later calls return the stored
					// result even when a different modelResults is passed.
					sectionalResult = modelResults.GetSectionalResult(x, combination);
					results.Add(combination, sectionalResult);
				}
				res.Add(sectionalResult);
			}
			return res;
		}
	}
}
