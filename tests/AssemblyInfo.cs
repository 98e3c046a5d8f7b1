// The engine stand-in keeps static state (scenes, time, input), so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
