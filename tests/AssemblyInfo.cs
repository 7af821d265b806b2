using Xunit;

// One Game a process (../shared/MACHINE.md): the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
