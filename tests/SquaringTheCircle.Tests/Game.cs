using Xunit;

// The stand-in of Silverlight's runtime has one UI thread: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
