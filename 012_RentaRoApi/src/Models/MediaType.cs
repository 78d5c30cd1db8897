/*
 * Lists ten media types, numbered implicitly from zero, so reordering the members changes their
 * values.
 */
namespace RentaRo.Api.Models
{
    public enum MediaType
    {
        Image,
        Video,
        Audio,
        YouTube,
        WebPage,
        PDF,

        Download,

        Slide,

        SlideSound,

        Zip,
    }
}
