/*
 * Declares mapping a view bar item position to its screen X coordinate.
 */
namespace DeltaMasterApp.Mvx.Core.Services
{
    public interface IScreenService
    {
        int GetViewBarItemXPosition(int itemPosition);
    }
}
