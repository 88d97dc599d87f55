// The program's statics (Config, GlobalState, the main window) are shared by all tests of this
// assembly, and Mono's WinForms driver crashed now and then when tests ran beside its start: run
// the tests one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
