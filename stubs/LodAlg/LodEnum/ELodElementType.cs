// Stand-in for LodAlg.LodEnum.ELodElementType of the outside LodAlg library: whether an element
// is one event/level of the lane or neighbours merged together.
namespace LodAlg.LodEnum
{
    public enum ELodElementType
    {
        /// <summary>A single event or level, as added.</summary>
        _point,
        /// <summary>Neighbouring elements merged because more were asked for than allowed.</summary>
        _group
    }
}
