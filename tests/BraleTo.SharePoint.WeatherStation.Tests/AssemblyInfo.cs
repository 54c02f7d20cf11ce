// The tests share the process-wide stand-in farm and context, so they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
