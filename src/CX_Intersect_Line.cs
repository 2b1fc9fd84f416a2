/*
 * Holds a 3D line segment plus cached derived data: copies flattened to the XZ plane, unit
 * directions, lengths and an axis-aligned box. Its static helpers use that data to test whether
 * two segments lie along each other, extract their shared stretch, find closest points and heights
 * in the XZ plane, and project points. The constructor sets only Start and End, so
 * SetDirectionAndMagnitude must run before any helper reads Direction, Magnitude or the 2D fields.
 * ToXML and FromXML write and read every field through Vector3 and XmlElement helper methods.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml;
using System.Globalization;

[System.Serializable]
public class CX_Intersect_Line
{
	#region Properties
	public float	Magnitude		= 0.0f;
	public float	Magnitude2D		= 0.0f;

	public Vector3	Start			= Vector3.zero;
	public Vector3	End				= Vector3.zero;
	public Vector3	Start2D			= Vector3.zero;
	public Vector3	End2D			= Vector3.zero;
	public Vector3	Direction		= Vector3.zero;
	public Vector3	Direction2D		= Vector3.zero;
	public Vector3	Min				= Vector3.zero;		//min extents
	public Vector3	Max				= Vector3.zero;		//max extents
	public int		PolyIndex		= -1;
	#endregion

	#region Private Methods
	/// <summary>
	/// Used only by FromXML, which fills the fields one at a time.
	/// </summary>
	private CX_Intersect_Line()
	{}
	#endregion

	#region Public Methods
	
	public CX_Intersect_Line(Vector3 start, Vector3 end)
	{
		Start = start;
		End = end;
	}

	public XmlElement ToXML(XmlDocument doc, string elementName)
	{
		XmlElement elem = doc.CreateElement(elementName);
		
		XmlElement startElem		= Start.ToXML(doc, "Start");
		XmlElement endElem			= End.ToXML(doc, "End");
		XmlElement start2DElem		= Start2D.ToXML(doc, "Start2D");
		XmlElement end2DElem		= End2D.ToXML(doc, "End2D");
		XmlElement directionElem	= Direction.ToXML(doc, "Direction");
		XmlElement direction2DElem	= Direction2D.ToXML(doc, "Direction2D");
		XmlElement minElem			= Min.ToXML(doc, "Min");
		XmlElement maxElem			= Max.ToXML(doc, "Max");
		
		elem.AppendChild(startElem);
		elem.AppendChild(endElem);
		elem.AppendChild(start2DElem);
		elem.AppendChild(end2DElem);
		elem.AppendChild(directionElem);
		elem.AppendChild(direction2DElem);
		elem.AppendChild(minElem);
		elem.AppendChild(maxElem);
		
		// ToString and float.Parse both use the invariant culture, so saved values load back
		// correctly under any culture.
		elem.AppendAttribute(doc, "Magnitude",		Magnitude.ToString(CultureInfo.InvariantCulture));
		elem.AppendAttribute(doc, "Magnitude2D",	Magnitude2D.ToString(CultureInfo.InvariantCulture));
		elem.AppendAttribute(doc, "PolyIndex",		PolyIndex.ToString(CultureInfo.InvariantCulture));
		
		return elem;
	}
	
	/// <summary>
	/// Unknown attribute or child names are ignored, and missing ones keep their defaults: zero
	/// vectors and PolyIndex -1.
	/// </summary>
	public static CX_Intersect_Line FromXML(XmlElement xmlElem)
	{
		CX_Intersect_Line returnLine = new CX_Intersect_Line();
		
		foreach (XmlAttribute attribute in xmlElem.Attributes)
		{
			if (attribute.Name == "Magnitude")
			{
				returnLine.Magnitude = float.Parse(attribute.Value, CultureInfo.InvariantCulture);
			}
			else if (attribute.Name == "Magnitude2D")
			{
				returnLine.Magnitude2D = float.Parse(attribute.Value, CultureInfo.InvariantCulture);
			}
			else if (attribute.Name == "PolyIndex")
			{
				returnLine.PolyIndex = int.Parse(attribute.Value, CultureInfo.InvariantCulture);
			}
		}
		
		foreach (XmlElement elem in xmlElem)
		{
			switch (elem.Name)
			{
			case "Start":
				returnLine.Start = XmlExtensions.Vector3FromXml(elem);
				break;
			case "End":
				returnLine.End = XmlExtensions.Vector3FromXml(elem);
				break;
			case "Start2D":
				returnLine.Start2D = XmlExtensions.Vector3FromXml(elem);
				break;
			case "End2D":
				returnLine.End2D = XmlExtensions.Vector3FromXml(elem);
				break;
			case "Direction":
				returnLine.Direction = XmlExtensions.Vector3FromXml(elem);
				break;
			case "Direction2D":
				returnLine.Direction2D = XmlExtensions.Vector3FromXml(elem);
				break;
			case "Min":
				returnLine.Min = XmlExtensions.Vector3FromXml(elem);
				break;
			case "Max":
				returnLine.Max = XmlExtensions.Vector3FromXml(elem);
				break;
			}
		}

		return returnLine;
	}
	
	/// <summary>
	/// Magnitude always comes from the endpoints, while Direction uses overrideDirection when it is
	/// non-zero. Example: Start (0,0,0) and End (3,4,0) give Magnitude 5, Magnitude2D 3, Direction
	/// (0.6,0.8,0) and Direction2D (1,0,0).
	/// </summary>
	public void SetDirectionAndMagnitude(Vector3 overrideDirection)
	{
		Start2D = Start;
		End2D = End;
		Start2D.y = End2D.y = 0.0f;
		
		Vector3 fullDirectionVector = End - Start;
		Magnitude					= fullDirectionVector.magnitude;
		Direction					= overrideDirection.sqrMagnitude > 0 ? overrideDirection.normalized : fullDirectionVector.normalized;

		fullDirectionVector.y		= 0.0f;
		Magnitude2D					= fullDirectionVector.magnitude;
		Direction2D					= Direction;
		Direction2D.y				= 0.0f;
		// For a vertical Direction this vector is zero before normalizing, and Unity's Normalize
		// leaves it zero.
		Direction2D.Normalize();
		
		Min							= new Vector3(Mathf.Min(Start.x, End.x), Mathf.Min(Start.y, End.y), Mathf.Min(Start.z, End.z));
		Max							= new Vector3(Mathf.Max(Start.x, End.x), Mathf.Max(Start.y, End.y), Mathf.Max(Start.z, End.z));
	}

	/// <summary>
	/// Returns true at the first match. An empty list gives false.
	/// </summary>
	public static bool IsOnEdge(CX_Intersect_Line line, List<CX_Intersect_Line> edgeList)
	{
		foreach (CX_Intersect_Line edge in edgeList)
		{
			if (IsOnEdge(line, edge))
			{
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Requires unit directions. The segments must be parallel within |dot| &gt;= 0.99, and
	/// line.Start must lie within 0.01 units of the edge's infinite line. They must also overlap by
	/// more than 0.05 units along line.Direction, so segments that merely touch end to end fail.
	/// </summary>
	public static bool IsOnEdge(CX_Intersect_Line line, CX_Intersect_Line edge)
	{
		float dot = Vector3.Dot(line.Direction, edge.Direction);
		if(Mathf.Abs(dot) < 0.99f)
			return false;
		
		Vector3 projectPoint = edge.Start + Vector3.Dot(edge.Direction, line.Start - edge.Start)*edge.Direction;
		if((projectPoint - line.Start).sqrMagnitude > 0.0001f)
			return false;
		
		Vector3 remainder;
		// Same-direction case. Example: for an edge from x=0 to 10 and a line from x=9.97 to 20,
		// line.Start - edge.End gives -0.03 along the line, which is above -0.05, so this returns
		// false.
		if(dot > 0.0f)
		{
			remainder = line.End - edge.Start;
			dot = Vector3.Dot(line.Direction, remainder);
			if(dot < 0.05f)
				return false;

			remainder = line.Start - edge.End;
			dot = Vector3.Dot(line.Direction, remainder);
			if(dot > -0.05f)
				return false;
		}
		else
		{
			remainder = line.End - edge.End;
			dot = Vector3.Dot(line.Direction, remainder);
			if(dot < 0.05f)
				return false;

			remainder = line.Start - edge.Start;
			dot = Vector3.Dot(line.Direction, remainder);
			if(dot > -0.05f)
				return false;
		}
		return true;
	}
	
	/// <summary>
	/// Assumes collinear segments. startDot and endDot place the edge's endpoints along the line,
	/// measured from line.Start. The result is a new segment whose derived fields are unset.
	/// </summary>
	public static CX_Intersect_Line FindOverlappingArea(CX_Intersect_Line line, CX_Intersect_Line edge)
	{
		float startDot	= Vector3.Dot(line.Direction, edge.Start-line.Start);
		float endDot	= Vector3.Dot(line.Direction, edge.End-line.Start);
		float  halfMag	= line.Magnitude * 0.5f;
		
		//Edges overlaps -- use edge direction
		if(startDot > 0.0f && startDot < line.Magnitude && endDot > 0.0f && endDot < line.Magnitude)
		{
			return startDot < endDot ? new CX_Intersect_Line(edge.Start, edge.End) : new CX_Intersect_Line(edge.End, edge.Start);
		}
		
		// The edge spans the whole line.
		if((startDot < 0.0f && endDot > line.Magnitude) || (endDot < 0.0f && startDot > line.Magnitude))
			return new CX_Intersect_Line(line.Start, line.End);

		if(Mathf.Abs(halfMag-startDot) > Mathf.Abs(halfMag-endDot))
		{
			if(Mathf.Abs(startDot) < Mathf.Abs(line.Magnitude-startDot))
				return new CX_Intersect_Line(line.Start, edge.End);
			return new CX_Intersect_Line(edge.End, line.End);
		}
		if(Mathf.Abs(endDot) < Mathf.Abs(line.Magnitude-endDot))
			return new CX_Intersect_Line(line.Start, edge.Start);
		return new CX_Intersect_Line(edge.Start, line.End);
	}

	/// <summary>
	/// Ignores height, measuring only in the XZ plane.
	/// </summary>
	public static float DistanceToEdge2D(Vector3 point, CX_Intersect_Line edge)
	{
		Vector3 point2D   = point;
		point2D.y		  = 0.0f;
		Vector3 closest2D = FindClosestPointOnEdge2D(point2D, edge);
		return (closest2D - point2D).magnitude;
	}
	
	/// <summary>
	/// Relies on Start2D, Direction2D and Magnitude2D set by SetDirectionAndMagnitude.
	/// </summary>
	public static Vector3 FindClosestPointOnEdge2D(Vector3 point, CX_Intersect_Line edge)
	{
		Vector3 point2D = point;
		point2D.y = 0.0f;
		
		Vector3 remainder = point2D - edge.Start2D;
		if (remainder.sqrMagnitude == 0.0f)
			return edge.Start2D;
		
		float dot = Vector3.Dot(remainder, edge.Direction2D);
		if(dot > 0.0f && dot < edge.Magnitude2D)
			return edge.Start2D + edge.Direction2D*dot;
		
		float sqrStartDist	= (point2D - edge.Start2D).sqrMagnitude;
		float sqrEndDist	= (point2D - edge.End2D).sqrMagnitude;
		
		// Outside the span, the nearer endpoint is returned. A tie returns Start2D.
		return sqrStartDist > sqrEndDist ? edge.End2D : edge.Start2D;
	}
	
	/// <summary>
	/// Converts the XZ distance from Start2D into a fraction of Magnitude2D, then walks that
	/// fraction of the 3D length along Direction. Example: for an edge from (0,0,0) to (4,2,0), a
	/// point at x=2 gives a scaler of 0.5 and returns (2,1,0). The distance is unsigned, so a point
	/// behind Start maps forward along the edge.
	/// </summary>
	internal static Vector3 FindHeightOfPointOnEdge(Vector3 currentPoint, CX_Intersect_Line edge)
	{
		Vector3 fromStart2D = currentPoint - edge.Start2D;
		fromStart2D.y = 0.0f;
		
		float scaler	= fromStart2D.magnitude / edge.Magnitude2D;
		Vector3 pointOnEdge	= edge.Start + (edge.Direction * (scaler * edge.Magnitude));

		return pointOnEdge;
	}
	
	/// <summary>
	/// Projects onto the infinite line through Start, not clamped to the segment.
	/// </summary>
	public static Vector3 GetProjectedPosition(CX_Intersect_Line line, Vector3 point)
	{
		Vector3 remainder	= point - line.Start;
		float dot			= Vector3.Dot(remainder, line.Direction);
		
		return line.Start + line.Direction*dot;
	}
	#endregion
}
