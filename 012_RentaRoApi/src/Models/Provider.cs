/*
 * Distinguishes LOCAL from CLOUD, and LOCAL, being zero, is the default value.
 */
namespace RentaRo.Api.Models
{
    public enum Provider
    {
        LOCAL,
        CLOUD,
    }
}
