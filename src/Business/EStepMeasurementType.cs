/*
 * Lists the measurement units a step value may carry, 0 meaning none.
 */
namespace SymeRex.Business
{
    public enum EStepMeasurementType
    {
        NoUnit = 0,

        Current = 1,

        Voltage = 2,

        Power = 3
    }
}
