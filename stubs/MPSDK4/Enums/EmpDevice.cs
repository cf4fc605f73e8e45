// Stand-in for MPSDK4.Enums.EmpDevice of the outside MPSDK4 library: who sends a block of spy data.
namespace MPSDK4.Enums
{
    public enum EmpDevice
    {
        MPManager
    }
}
