namespace DeltaMasterApp.Mvx.Core.Utils
{
    public interface IFocusListener
    {
        /// <summary>
        /// Called when focus has changed for this view.
        /// </summary>
        /// <param name="hasFocus">Whether this view now has focus.</param>
        void OnFocusChange(bool hasFocus);
    }
}
