// The tests share static state (settings, the NLog configuration, the variable counter), so they
// run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
