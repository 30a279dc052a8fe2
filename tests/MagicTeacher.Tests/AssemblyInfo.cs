// The tests share the program's process-wide state (server address, user, online flag): run them one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
