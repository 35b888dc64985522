using Xunit;

// The engine stand-in keeps one scene and one player loop, and the GUI engine a static list of its elements:
// tests that run frames or build GUI elements share them, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// What a test builds by hand beside the program goes after it (see GiveBackAttribute).
[assembly: Cyrotor.Tests.GiveBack]
