// Stand-in for LodAlg.LodEnum.ELodTraceType of the outside LodAlg library: how the points of a
// lane make up its elements (see CLodAlgorithm).
namespace LodAlg.LodEnum
{
    public enum ELodTraceType
    {
        /// <summary>High-level events of the "misc." protocol (start/end point pairs).</summary>
        HighLevelMisc,
        /// <summary>High-level events (start/end point pairs).</summary>
        G_HighLevel,
        /// <summary>A level held from one point to the next.</summary>
        G_Crenel,
        /// <summary>Marks at the points' dates.</summary>
        G_Icon,
        /// <summary>Values at the points' dates.</summary>
        G_Graph,
        /// <summary>A digital level held from one point to the next.</summary>
        G_Digital,
        /// <summary>A rectangle from one point to the next.</summary>
        G_Rectangle,
        /// <summary>A multi-level value held from one point to the next.</summary>
        trace_multi_level_digital
    }
}
