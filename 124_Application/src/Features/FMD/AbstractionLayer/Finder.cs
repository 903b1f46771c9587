/*
 * Keeps a registry of finding strategies keyed by finder type. Registering merges entries and
 * overwrites any existing type, and GetFinders returns the live dictionary itself, not a copy.
 */
using Application.Features.FMD.AbstractionLayer.Abstractions;
using Application.Features.FMD.Strategies;

namespace Application.Features.FMD.AbstractionLayer;

public class Finder
{
	private readonly Dictionary<FinderType, FindingStrategy> _finders;
	public Finder()
	{
		_finders = [];
	}
	public void RegisterFinders(Dictionary<FinderType, FindingStrategy> finders)
	{
		foreach (var (type, finder) in finders)
		{
			_finders[type] = finder;
		}
	}
	public Dictionary<FinderType, FindingStrategy> GetFinders()
	{
		return _finders;
	}

	public FinderType GetPrimaryFinder()
	{
		// GPS is returned even when no GPS strategy has been registered.
		return FinderType.GPS;
	}
}
