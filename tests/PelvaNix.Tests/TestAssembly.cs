using Xunit;

// The Unity stand-in keeps one engine state (objects, time, frame loop) per process, as Unity does:
// tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
