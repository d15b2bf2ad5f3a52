/*
 * Enumerates six application codes without explicit values, so WS is 0.
 */
namespace AlsaNex.Shared.Enums
{
    public enum AppCode
    {
        WS,
        EBI,
        FT,
        JD,
        ELK,
        SHARED,
    }
}
