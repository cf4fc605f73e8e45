/*
 * A linear mapping between a value range and a height, in both directions.
 */
namespace SymeRex.Model
{
   public class ValueComputationHelper
    {
      /// <summary>
      /// minValue maps to 0 and maxValue to height, so value 5 in the range 0..10 over a height of
      /// 200 gives 100, and ToValue maps 100 back to 5.
      /// </summary>
      public static double ToHeight(double value, double maxValue, double minValue, double height)
      {
        return (value - minValue) * height / (maxValue - minValue);
      }

      //! Applique le processus inverse de ToHeight
      public static double ToValue(double value, double maxValue, double minValue, double height)
      {
        return value * (maxValue - minValue) / height + minValue;
      }
    }
}
