/*
 * Has no explicit values, so NS is 0 and PerFc is 6.
 */
namespace SymeRex.Utils
{
    public enum TimeUnit
    {
        NS,
        US,
        MS,
        S,
        ETU,
        CLK
        ,
        PerFc
    }
}
