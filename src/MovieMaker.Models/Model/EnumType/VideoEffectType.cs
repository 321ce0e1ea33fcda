/*
 * Unknown has the value 0, so it is what an unset field holds.
 */
namespace MovieMaker.Models.Model.EnumType
{
    public enum VideoEffectType
    {
        Unknown
    }
}
