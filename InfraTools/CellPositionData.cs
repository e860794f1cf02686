/*
 * Pairs a 3D point with a direction vector so both can be passed around as one value.
 */
using Bentley.GeometryNET;

namespace InfraTools
{
    class CellPositionData
    {
        public DPoint3d Origin;
        public DVector3d Tangent;

        public CellPositionData(DPoint3d origin, DVector3d tangent)
        {
            Origin = origin;
            Tangent = tangent;
        }

    }
}
