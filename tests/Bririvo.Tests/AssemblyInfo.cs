using Xunit;

// Xamarin.Forms and the app keep static state (Application.Current, DependencyService, App.Db):
// the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
