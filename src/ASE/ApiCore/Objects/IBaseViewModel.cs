/*
 * Declares IBaseViewModel, a memberless interface extending the empty IBaseModel.
 */
using ASE.Wpf.Models;

namespace ASE.ApiCore.Objects
{
    public interface IBaseViewModel : IBaseModel
    {
    }
}
