/*
 * Lists the four callout directions: Up, Left, Down and Right.
 */
namespace DeltaMasterApp.Mvx.Core.Utils
{
    public enum CalloutType
    {
        Up,
        Left,
        Down,
        Right
    }
}
