/*
 * Declares IBaseModel, an interface with no members, in ASE.Wpf.Models.
 */
namespace ASE.Wpf.Models
{
    public interface IBaseModel
    {
    }
}
