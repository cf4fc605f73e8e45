/*
 * Declares an empty public class with no fields, properties or methods.
 */
namespace SymeRex.Business.TimingsAnalyse
{
    public class CCustomConfigModel
    {
    }
}
