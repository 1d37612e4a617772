/*
 * Declares the single Start method that WinServiceController.State requires of its service type.
 */
namespace ElteTor.Aliexpress.Common.Utility
{
    public interface IServiceController
    {
        void Start();
    }
}
