using Xunit;

// The game and the stand-in engine keep static state (the live objects, prefs, singletons): tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	[CollectionDefinition("Engine")]
	public class EngineCollection
	{
	}
}
