using Xunit;

// The program's managers are static: tests that touch them run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
