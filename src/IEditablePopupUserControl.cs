namespace Melratra
{
    /// <summary>
    /// A popup content with a main text box that takes the keyboard focus when the popup opens.
    /// </summary>
    public interface IEditablePopupUserControl
    {
        void FocusMainTextBox();
    }
}
