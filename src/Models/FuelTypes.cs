/*
 * Fuel choices; on the wire, ValueConvert gives Petrol 0x00 and Gas 0x01.
 */
namespace D07.Models.Enums
{
    public enum FuelTypes
    {
        Petrol,
        Gas
    }
}
