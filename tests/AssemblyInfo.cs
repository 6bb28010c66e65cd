using Xunit;

// The parts share static state (Config, TaskInfo, Trace listeners, the registry), as in the
// programs themselves, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
