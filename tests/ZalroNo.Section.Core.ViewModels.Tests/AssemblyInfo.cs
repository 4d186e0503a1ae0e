// The tests set ReactiveUI's schedulers, which are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
