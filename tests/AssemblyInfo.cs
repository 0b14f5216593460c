// The engine stand-in keeps one world per process: tests run one at a time, as one collection, in the same order each run.
[assembly: Xunit.CollectionBehavior(Xunit.CollectionBehavior.CollectionPerAssembly, DisableTestParallelization = true)]
