/*
 * Represents a 2D shape as a list of line segments and finds the area two such shapes have in
 * common. VertexShapeAandB splits each segment of either shape where it crosses the other shape
 * and drops pieces that lie outside the other shape. It then joins the remaining pieces end to end
 * into closed chains and returns each chain as a new shape. The work writes CutPoints and
 * IsCommonSegment on the input segments, and the method resets both at its start.
 */
using System.Collections.Generic;

namespace ProdLib_Common
{
    public class clsVertexShape2D
    {
        public clsVertexShape2D()
        {
        }
        
        public clsVertexShape2D(List<clsVertexLineSegment> lstSegments)
        {
            this.Segments = lstSegments;
        }

        #region "Public properties"
        public List<clsVertexLineSegment> Segments { get; set; }

        public Shape2D.FaceNormalDirections FaceNormalDirection { get; set; }

		public bool IgnoreConcaveCheck { get; set; }
		#endregion

		/// <summary>
		/// Takes each segment's start point in list order. The result is the shape's outline only
		/// when each segment starts where the previous one ends.
		/// </summary>
		public clsPolygon2D AsPolygon2D()
		{
			clsPolygon2D poly = new clsPolygon2D();
			foreach (var item in this.Segments)
			{
				poly.Points.Add(item.StartVertex.Point);
			}
			return poly;
		}

		public static List<clsVertexShape2D> VertexShapeAminusB()
        {
            return null;
        }
        // Kijelöli két vertex shape közös részei alapján a közös és különálló területeket
        public static List<clsVertexShape2D> VertexShapeAandB(clsVertexShape2D oPolygonA, clsVertexShape2D oPolygonB)
        {

            // Cut points and the shared flag live on the input segment objects and would carry
            // over from an earlier call, so they are cleared first; this changes the caller's
            // shapes.
            foreach (var segment in oPolygonA.Segments) segment.CutPoints.Clear();
            foreach (var segment in oPolygonB.Segments) segment.CutPoints.Clear();
            foreach (var segment in oPolygonA.Segments) segment.IsCommonSegment = false;
            foreach (var segment in oPolygonB.Segments) segment.IsCommonSegment = false;

            bool bIntersection = false;
            foreach (var segmentA in oPolygonB.Segments)
            {
                foreach (var segmentB in oPolygonA.Segments)
                {
					// Every segment of B is tested against every segment of A, so the work grows
					// with the product of the two segment counts.
					var result = segmentB.getIntersectionWith(segmentA);	// Példánys metódus
					if (result != null)
                    {
                        bIntersection = true;
                        // An intersection at a segment's own endpoint does not split it. Other
                        // points are keyed by their distance from the segment start, so a point
                        // reported by two neighbouring segments of the other shape is stored once.
                        if (!(result == segmentB.StartVertex.Point) && !(result == segmentB.EndVertex.Point))
                        {
                            double dRelPosOnSegment = segmentB.StartVertex.Point.distanceTo(result);
                            if (!(segmentB.CutPoints.ContainsKey(dRelPosOnSegment))) segmentB.CutPoints.Add(dRelPosOnSegment, new clsVertex2D(result, segmentB.GetNormalAtPosition(dRelPosOnSegment)));
                        }
                        if (!(result == segmentA.StartVertex.Point) && !(result == segmentA.EndVertex.Point))
                        {
                            double dRelPosOnSegment = segmentA.StartVertex.Point.distanceTo(result);
                            if (!(segmentA.CutPoints.ContainsKey(dRelPosOnSegment))) segmentA.CutPoints.Add(dRelPosOnSegment, new clsVertex2D(result, segmentA.GetNormalAtPosition(dRelPosOnSegment)));
                        }                        
                    }
                }
            }
            // With no crossing at all, a shape whose first vertex lies inside the other is the
            // result. If neither does, the shapes are disjoint and the list is empty.
            if (!bIntersection)
            {
                if (oPolygonA.Segments[0].StartVertex.Point.IsInside(oPolygonB)) 
                    return new List<clsVertexShape2D>() { oPolygonA }; // OK
                else if (oPolygonB.Segments[0].StartVertex.Point.IsInside(oPolygonA))
                    return new List<clsVertexShape2D>() { oPolygonB }; // OK
                else
                    return new List<clsVertexShape2D>(); // Nincs közös pont
            }

            // Each cut segment is replaced by pieces between consecutive cut points, in the order
            // the CutPoints collection yields them; an uncut segment is kept as the same object.
            // For example, (0,0)-(4,0) with cuts at distances 1 and 3 gives (0,0)-(1,0),
            // (1,0)-(3,0) and (3,0)-(4,0).
            List<clsVertexLineSegment> CutSegmentsA = new List<clsVertexLineSegment>();
            foreach (var segment in oPolygonA.Segments)
            {
                if (segment.CutPoints.Count == 0)
                {
                    CutSegmentsA.Add(segment);
                }
                else
                {
                    clsVertex2D StartVertex = segment.StartVertex;
                    foreach (var cutpoint in segment.CutPoints.Values)
                    {
                        CutSegmentsA.Add(new clsVertexLineSegment(StartVertex, cutpoint));
                        StartVertex = cutpoint;
                    }
                    CutSegmentsA.Add(new clsVertexLineSegment(StartVertex, segment.EndVertex));
                }
            }

            List<clsVertexLineSegment> CutSegmentsB = new List<clsVertexLineSegment>();
            foreach (var segment in oPolygonB.Segments)
            {
                if (segment.CutPoints.Count == 0)
                {
                    CutSegmentsB.Add(segment);
                }
                else
                {
                    clsVertex2D StartVertex = segment.StartVertex;
                    foreach (var cutpoint in segment.CutPoints.Values)
                    {
                        CutSegmentsB.Add(new clsVertexLineSegment(StartVertex, cutpoint));
                        StartVertex = cutpoint;
                    }
                    CutSegmentsB.Add(new clsVertexLineSegment(StartVertex, segment.EndVertex));
                }
            }

            // Csak a nem közös szakaszok termelődnek tovább
            List<clsVertexLineSegment> SelectedCutSegmentsA = new List<clsVertexLineSegment>();
            List<clsVertexLineSegment> SelectedCutSegmentsB = new List<clsVertexLineSegment>();
            List<clsVertexLineSegment> CommonSegments = new List<clsVertexLineSegment>();
            foreach (var segmentA in CutSegmentsA)
            {
                foreach (var segmentB in CutSegmentsB)
                {
                    // Pieces with the same two end points, in either direction, are edges both
                    // shapes share. They are kept aside to close chains later.
                    if
                    (
                        (
                            segmentA.StartVertex.Point == segmentB.StartVertex.Point && segmentA.EndVertex.Point == segmentB.EndVertex.Point
                        )
                        ||
                        (
                        segmentA.StartVertex.Point == segmentB.EndVertex.Point && segmentA.EndVertex.Point == segmentB.StartVertex.Point
                        )
                    )
                    {
                        // Azonosak
                        CommonSegments.Add(segmentA);
                        // The flag is set on the segment objects and is cleared at the start of
                        // each call.
                        segmentA.IsCommonSegment = true;
                        segmentB.IsCommonSegment = true;
                    }
                }
                if (!segmentA.IsCommonSegment) 
                    SelectedCutSegmentsA.Add(segmentA);
            }
            foreach (var segmentB in CutSegmentsB)
                if (!segmentB.IsCommonSegment) SelectedCutSegmentsB.Add(segmentB);

            // Every piece is shared, so the shapes have the same outline and A is returned.
            if (SelectedCutSegmentsA.Count == 0 && SelectedCutSegmentsB.Count == 0) 
                return new List<clsVertexShape2D>() { oPolygonA }; // ezek azonosak

            List<clsVertexLineSegment> CombinedCutAB = new List<clsVertexLineSegment>();

            // A piece is on the outline of the common area when its midpoint lies inside the other
            // shape. Take squares A (0,0)-(2,2) and B (1,1)-(3,3): A's right edge is cut at (2,1),
            // and piece (2,0)-(2,1) has midpoint (2,0.5) outside B, so it is dropped. With A's
            // pieces (2,1)-(2,2) and (1,2)-(2,2) and B's pieces (1,1)-(2,1) and (1,1)-(1,2), four
            // pieces remain and bound the square (1,1)-(2,2).
            foreach (var segment in SelectedCutSegmentsA)
            {
                Point2D midpoint = new Point2D((segment.EndVertex.Point.m_x + segment.StartVertex.Point.m_x) / 2, (segment.EndVertex.Point.m_y + segment.StartVertex.Point.m_y) / 2);
                if  (midpoint.IsInside(oPolygonB)) CombinedCutAB.Add(segment);
            }
            foreach (var segment in SelectedCutSegmentsB)
            {
                Point2D midpoint = new Point2D((segment.EndVertex.Point.m_x + segment.StartVertex.Point.m_x) / 2, (segment.EndVertex.Point.m_y + segment.StartVertex.Point.m_y) / 2);
                if  (midpoint.IsInside(oPolygonA)) CombinedCutAB.Add(segment);
            }

            if (CombinedCutAB.Count == 0) return new List<clsVertexShape2D>(); // nincs közösrész

            List<List<clsVertexLineSegment>> outputLists = new List<List<clsVertexLineSegment>>();
            List<clsVertexLineSegment> oFirstList = new List<clsVertexLineSegment>();
            outputLists.Add(oFirstList);
            // The walk starts from the first kept piece and keeps looking for a piece that touches
            // the current end point. A piece met end-first is added as it is, not reversed, and
            // the walk continues from its start.
            clsVertexLineSegment FirstSegment = CombinedCutAB[0];
            oFirstList.Add(FirstSegment);
            clsVertex2D NextStartPoint = CombinedCutAB[0].EndVertex;
            CombinedCutAB.RemoveAt(0);
            while (true)
            {
                bool bFound = false;
                for (int ix = 0; ix <= CombinedCutAB.Count - 1; ix++)
                {
                    var segment = CombinedCutAB[ix];
                    if (segment.StartVertex.Point == NextStartPoint.Point)
                    {
                        oFirstList.Add(segment);
                        NextStartPoint = segment.EndVertex;
                        CombinedCutAB.RemoveAt(ix);
                        bFound = true;
                        break;
                    }
                    else if (segment.EndVertex.Point == NextStartPoint.Point)
                    {
                        oFirstList.Add(segment);
                        NextStartPoint = segment.StartVertex;
                        CombinedCutAB.RemoveAt(ix);
                        bFound = true;
                        break;
                    }
                }
                if (!bFound)
                {
                    // Shared edges are used only when no kept piece continues the chain. Each is
                    // removed once used, so it joins at most one chain.
                    for (int ix = 0; ix <= CommonSegments.Count - 1; ix++)
                    {
                        var segment = CommonSegments[ix];
                        if (segment.StartVertex.Point == NextStartPoint.Point)
                        {
                            oFirstList.Add(segment);
                            NextStartPoint = segment.EndVertex;
                            CommonSegments.RemoveAt(ix);
                            bFound = true;
                            break;
                        }
                        else if (segment.EndVertex.Point == NextStartPoint.Point)
                        {
                            oFirstList.Add(segment);
                            NextStartPoint = segment.StartVertex;
                            CommonSegments.RemoveAt(ix);
                            bFound = true;
                            break;
                        }
                    }
                }
                // The loop ends when the walk returns to the start of the first piece. If no
                // continuation is found, the walk stops with the chains collected so far.
                if (!bFound) break;
                // Coming back to the first piece's start closes a chain. Any remaining pieces
                // start a new chain, and the loop ends once none are left.
                if (NextStartPoint.Point == FirstSegment.StartVertex.Point)
                {
                    // a lánc vége
                    if (CombinedCutAB.Count > 0)
                    {
                        // újabb lánc a maradékból
                        oFirstList = new List<clsVertexLineSegment>();
                        outputLists.Add(oFirstList);
                        FirstSegment = CombinedCutAB[0];
                        oFirstList.Add(FirstSegment);
                        NextStartPoint = CombinedCutAB[0].EndVertex;
                        CombinedCutAB.RemoveAt(0);                        
                    }
                    if (CombinedCutAB.Count == 0) break;
                }
            }
            // kimenet a konvertálása
            List<clsVertexShape2D> oRetval = new List<clsVertexShape2D>();
            // Each chain becomes a new shape whose FaceNormalDirection and IgnoreConcaveCheck keep
            // their default values.
            foreach (var segmentlist in outputLists)
            {
                clsVertexShape2D outputpolygon = new clsVertexShape2D(segmentlist);                
                oRetval.Add(outputpolygon);
            }
            return oRetval;
        }        
    }
}
