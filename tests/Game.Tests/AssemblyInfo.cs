using Xunit;

// The match's objects are singletons, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
