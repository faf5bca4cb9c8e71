using Xunit;

// The tests share the stand-in servers and the registry: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
