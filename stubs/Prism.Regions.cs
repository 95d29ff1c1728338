// Stand-in for Prism (Prism.Wpf), which the NuGet registry here does not serve: the region
// navigation types that BaseViewModel implements and takes. Prism's region navigation itself is
// a host and is not rebuilt; it creates the NavigationContext and calls these members.
namespace Prism.Regions
{
    public interface IRegionMemberLifetime
    {
        bool KeepAlive { get; }
    }

    public interface INavigationAware
    {
        bool IsNavigationTarget(NavigationContext navigationContext);

        void OnNavigatedTo(NavigationContext navigationContext);

        void OnNavigatedFrom(NavigationContext navigationContext);
    }

    public class NavigationContext
    {
    }
}
