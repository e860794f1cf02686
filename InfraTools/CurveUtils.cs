/*
 * Geometry helpers for curves stroked into line strings. StrokeToCurve turns an element into a
 * stroked CurveVector, GetTangentAtPoint finds the segment of that line string nearest a point and
 * returns its direction, and GetAngleAtPoint reduces that direction to a plan angle. The two
 * GetSideOfLine overloads classify a point by the sign of a 2D cross product.
 */
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using Welrelix.MSCommon64;
using System;
using System.Collections.Generic;
using System.Linq;

namespace InfraTools
{
    class CurveUtils
    {
        public static Angle GetAngleAtPoint(DPoint3d point, CurveVector curve)
        {
            return GetTangentAtPoint(point, curve).AngleXY;
        }

        public static DVector3d GetTangentAtPoint(DPoint3d point, CurveVector curve)
        {
            DSegment3d dSegment3d = new DSegment3d();
            try
            {
                IList<DPoint3d> pointsArr = new List<DPoint3d>();
                // Only the first primitive is read, and only as a line string. If it is anything
                // else, the list stays empty, the indexing below throws, and the catch leads to
                // returning the unit tangent of a default segment.
                curve.GetPrimitive(0).TryGetLineString(pointsArr);
                CurveLocationDetail curveLocationDetail = curve.ClosestPointBounded(point);
                // ComponentIndex is used as the index of the nearest segment's start point, so
                // points i and i+1 bound that segment.
                dSegment3d = new DSegment3d(pointsArr[(int)curveLocationDetail.ComponentIndex], pointsArr[(int)curveLocationDetail.ComponentIndex + 1]);
            }
            catch (Exception ex)
            {
                DgnHelper.ShowMessage(Bentley.DgnPlatformNET.OutputMessagePriority.Error, "GetTangetAtPoint: " + ex.Message, "", Bentley.DgnPlatformNET.OutputMessageAlert.None);
            }
            return dSegment3d.UnitTangent;
        }

        public static CurveVector StrokeToCurve(global::Bentley.DgnPlatformNET.Elements.Element element)
        {
            CurveVector vector = null;
            try
            {
                vector = CurvePathQuery.ElementToCurveVector(element);
                FacetOptions opt = new FacetOptions() { ChordTolerance = 1 };
                // If Stroke throws, the unstroked vector is returned; if the element cannot be
                // converted at all, null is returned.
                vector = vector.Stroke(opt);

            }
            catch (Exception ex)
            {
                DgnHelper.ShowMessage(Bentley.DgnPlatformNET.OutputMessagePriority.Error, "StrokeToCurve: " + ex.Message, "", Bentley.DgnPlatformNET.OutputMessageAlert.None);
            }
            return vector;
        }

        // https://stackoverflow.com/a/3461533/5095901
        // Determines on which side of a 2D line a point P resides. The
        // direction of the line is randomly chosen and defined as the line from B to A.
        // Returns 1 for one side, -1 for the other side and 0 for line
        // hit
        public static int GetSideOfLine(DPoint3d A, DPoint3d B, DPoint3d P)
        {
            DVector3d dv = DVector3d.Add(new DVector3d(B), new DVector3d(A));
            // Example: A=(0,0), B=(1,0), P=(0,1) gives dv=(1,0) and value = 1·1 − 0·0 = 1, so the
            // result is 1; Z is ignored.
            double value = (dv.X - A.X) * (P.Y - A.Y) - (dv.Y - A.Y) * (P.X - A.X);
            if (value > 0) return 1;
            if (value < 0) return -1;
            return 0;
        }

        public static int GetSideOfLine(DVector3d Bv, DPoint3d P)
        {
            DPoint3d A = DPoint3d.Zero;
            // Bv is taken as a direction from the origin: Bv=(1,0), P=(0,-1) gives value = 1·(−1)
            // − 0·0 = −1.
            double value = (Bv.X - A.X) * (P.Y - A.Y) - (Bv.Y - A.Y) * (P.X - A.X);
            if (value > 0) return 1;
            if (value < 0) return -1;
            return 0;
        }

    }

}
