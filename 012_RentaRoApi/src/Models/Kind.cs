/*
 * Defines three kinds, Section, Item and Dradarix, with implicit values zero to two.
 */
namespace RentaRo.Api.Models
{
    public enum Kind
    {
        Section,
        Item,
        Dradarix,
    }
}
