using Xunit;

// The engine stand-in keeps one scene for the whole process, so the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
