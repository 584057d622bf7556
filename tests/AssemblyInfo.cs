using Xunit;

// The jobs' tests start processes and share the plugin's static state: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
