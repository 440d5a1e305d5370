using Xunit;

// The tests share static state (AppLog.verbatim), a MariaDB table and an X display: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
