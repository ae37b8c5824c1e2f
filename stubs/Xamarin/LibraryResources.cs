// Stand-in for the Resource classes of the libraries SolneRix_portable and Xamarin.InAppBilling,
// whose ids the app's Resource.UpdateIdValues overwrites.
namespace SolneRix_portable
{
    public partial class Resource
    {
        public partial class String
        {
            public static int library_name;
        }
    }
}

// A namespace, not a class, so `using Xamarin.InAppBilling;` does not make `Resource` ambiguous
// with TKara.Resource (ServiceManager.cs imports both).
namespace Xamarin.InAppBilling.Resource
{
    public static class String
    {
        public static int library_name;
    }
}
