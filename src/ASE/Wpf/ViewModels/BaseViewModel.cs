/*
 * Base view model for Prism region navigation. It keeps its view alive between navigations,
 * accepts every navigation request, and starts with content marked as loaded. Derived classes
 * override the navigation hooks they need.
 */
using ASE.ApiCore.Objects;
using ASE.Wpf.Models;
using Prism.Regions;

namespace ASE.Wpf.ViewModels
{
    public class BaseViewModel : BaseModel, IBaseViewModel, IRegionMemberLifetime, INavigationAware
    {
        #region Constructor
        public BaseViewModel() { }
        #endregion Constructor

        #region Private Section
        private bool _isContentLoaded = true;
        private string _loadingHeader = "Loading...";
        #endregion Private Section

        #region Property Section

        /// <summary>
        /// Read by Prism when the view is deactivated; true keeps this instance in the region.
        /// </summary>
        public bool KeepAlive { get; set; } = true;

        public bool IsContentLoaded
        {
            get
            {
                return _isContentLoaded;
            }
            set
            {
                // SetProperty raises PropertyChanged only when the value changes, and once
                // tracking is on that also marks the property dirty.
                SetProperty(ref _isContentLoaded, value);
            }
        }

        public string LoadingHeader
        {
            get
            {
                return _loadingHeader;
            }
            set
            {
                SetProperty(ref _loadingHeader, value);
            }
        }
        #endregion Property Section

        #region virtual methods
#pragma warning disable CS1573
        /// <summary>
        /// 타겟 뷰로 네비게이션 시에 이동할 뷰모델인지 결정.
        /// 
        /// true로 리턴될 경우 타겟의 OnNavigatedTo가 호출됨.
        /// </summary>
        /// <param name="navigationContext"></param>
        /// <returns>true명 이동대상</returns>
        public virtual bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true makes Prism reuse this existing instance instead of creating a new
            // one.
            return true;
        }

        /// <summary>
        /// 타겟 뷰로 네비게이션시에 호출.
        /// </summary>
        /// <param name="navigationContext"></param>
        public virtual void OnNavigatedTo(NavigationContext navigationContext)
        {
        }

        /// <summary>
        /// 뷰모델을 벗어나면 호출.
        /// </summary>
        /// <param name="navigationContext"></param>
        public virtual void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
#pragma warning restore CS1573
        #endregion virtual methods

    }
}
