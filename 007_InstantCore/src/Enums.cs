/*
 * Shared enumerations for the core model, with no logic of their own.
 */
namespace InstantCore
{
    public enum Gender
    {
        Male, Female
    }

    public enum IconVisibility
    {
        Visible, Invisible
    }

    public enum MediaType
    {
        Image, Video, Audio, YouTube, WebPage, PDF, Download, Slide, SlideSound, Description, Map
    }

    public enum PresentationMode
    {
        Collapsed, Full
    }

    public enum SharedType
    {
        Shared, NoShared, SharedOnlyOwner, AdminLocked
    }

    public enum State
    {
        Active, Inactive
    }

    public enum Typology
    {
        Default, Master, Event
    }

    public enum VisibilityType
    {
        Public, Private
    }

    public enum ZoneType
    {
        Polyline, Rectangle, Polygon, Circle
    }

    public enum ePaymentMode
    {
        Free, Payment
    }

    /// <summary>
    /// Values rise in steps of 50 from Guest to Admin, so comparing the numbers ranks the roles.
    /// </summary>
    public enum eRole
    {
        Guest = 50,
        User = 100,
        Manager = 150,
        Admin = 200
    }

    /// <summary>
    /// Same names as InstantCore.Models.eVisitorType but a separate type, so a value of one needs a
    /// cast to become the other.
    /// </summary>
    public enum eVisitorType
    {
        User, Person, Guest
    }
}
