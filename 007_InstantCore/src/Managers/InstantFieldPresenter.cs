/*
 * Contract for turning an InstantFieldValue into a text form field or a dropdown form field.
 */
using InstantCore.Support;

namespace InstantCore.Managers
{
    public interface InstantFieldPresenter
    {
        IFormField CreateTextView(InstantFieldValue fieldValue);
        IFormField CreateDropdown(InstantFieldValue fieldValue);
    }
}
