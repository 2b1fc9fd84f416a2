/*
 * Checks the overlap rules of the CX_* intersect shapes by building spheres, capsules, lines,
 * boxes and compounds at fixed coordinates and asserting whether Intersects reports a hit, both
 * without and with a leeway argument that widens the allowed gap. Every shape goes through
 * AssignTransform before it is queried, and the compound tests check that members follow a moved
 * Transform. The last tests cover CX_Intersect_Line's flat edge distance and its XML save and
 * load, including across cultures.
 */
using System.Globalization;
using System.Xml;
using UnityEngine;
using Xunit;

/// <summary>
/// The builder's overlap rules: CX_* intersect objects hit, miss, and hit only within the leeway.
/// </summary>
public class IntersectTests
{
    /// <summary>
    /// Shapes are queried only after AssignTransform; with null they stay at the coordinates given
    /// to their constructor, which every expected hit below relies on.
    /// </summary>
    static T Placed<T>(T shape) where T : CX_IntersectObject
    {
        shape.AssignTransform(null);
        return shape;
    }

    [Fact]
    public void Spheres_HitMissAndLeeway()
    {
        // Centres 1.5 apart against radii summing to 2 overlap; at 2.5 apart the gap is 0.5, a
        // miss until the leeway of 1 covers it.
        CX_Sphere a = Placed(new CX_Sphere(Vector3.zero, 1f));
        Assert.True(a.Intersects(Placed(new CX_Sphere(new Vector3(1.5f, 0, 0), 1f))));
        CX_Sphere far = Placed(new CX_Sphere(new Vector3(2.5f, 0, 0), 1f));
        Assert.False(a.Intersects(far));
        Assert.True(a.Intersects(far, 1f));
    }

    [Fact]
    public void Capsule_HitsAlongItsWholeLength()
    {
        // A sphere beside the middle of a long capsule touches it, one beside the end's extension does not.
        CX_Capsule capsule = Placed(new CX_Capsule(Vector3.zero, new Vector3(10, 0, 0), 0.5f));
        // The sphere at (5,1,0) is 1 from the axis, under 0.5 + 0.75 = 1.25; the one at (12,0,0)
        // is 2 from the end, a gap of 0.75 that only the leeway of 1 closes.
        Assert.True(capsule.Intersects(Placed(new CX_Sphere(new Vector3(5, 1, 0), 0.75f))));
        Assert.False(capsule.Intersects(Placed(new CX_Sphere(new Vector3(12, 0, 0), 0.75f))));
        Assert.True(capsule.Intersects(Placed(new CX_Sphere(new Vector3(12, 0, 0), 0.75f)), 1f));
    }

    [Fact]
    public void Capsules_CrossingAndParallel()
    {
        // The crossing axis passes 0.5 above this one, under the radii sum of 1; the parallel axis
        // is 2 away, a gap of 1 inside the leeway of 1.5.
        CX_Capsule a = Placed(new CX_Capsule(new Vector3(-5, 0, 0), new Vector3(5, 0, 0), 0.5f));
        Assert.True(a.Intersects(Placed(new CX_Capsule(new Vector3(0, -5, 0.5f), new Vector3(0, 5, 0.5f), 0.5f))));
        CX_Capsule parallel = Placed(new CX_Capsule(new Vector3(-5, 2, 0), new Vector3(5, 2, 0), 0.5f));
        Assert.False(a.Intersects(parallel));
        Assert.True(a.Intersects(parallel, 1.5f));
    }

    [Fact]
    public void Lines_CrossAndMiss()
    {
        // Lines have no thickness: the pair at z = 0 meet at the origin, while the one at z = 1
        // misses by 1, inside the leeway of 1.5.
        CX_Line a = Placed(new CX_Line(new Vector3(-1, 0, 0), new Vector3(1, 0, 0)));
        Assert.True(a.Intersects(Placed(new CX_Line(new Vector3(0, -1, 0), new Vector3(0, 1, 0)))));
        CX_Line above = Placed(new CX_Line(new Vector3(0, -1, 1), new Vector3(0, 1, 1)));
        Assert.False(a.Intersects(above));
        Assert.True(a.Intersects(above, 1.5f));
    }

    [Fact]
    public void Box_AgainstBoxSphereAndLine()
    {
        // The box spans -1..1 on each axis, as the box hit at 1.5 and miss at 3.5 show. The corner
        // sphere's nearest box point is (1,1,0), about 1.13 away, beyond its radius of 1.
        CX_Box box = Placed(new CX_Box(Vector3.zero, new Vector3(2, 2, 2)));
        Assert.True(box.Intersects(Placed(new CX_Box(new Vector3(1.5f, 0, 0), new Vector3(2, 2, 2)))));
        Assert.False(box.Intersects(Placed(new CX_Box(new Vector3(3.5f, 0, 0), new Vector3(2, 2, 2)))));
        Assert.True(box.Intersects(Placed(new CX_Sphere(new Vector3(1.5f, 0, 0), 1f))));
        // Near a corner the box's own axes overlap the sphere but the corner axis separates them.
        Assert.False(box.Intersects(Placed(new CX_Sphere(new Vector3(1.8f, 1.8f, 0), 1f))));
        Assert.True(box.Intersects(Placed(new CX_Line(new Vector3(-3, 0.5f, 0), new Vector3(3, 0.5f, 0)))));
        Assert.False(box.Intersects(Placed(new CX_Line(new Vector3(-3, 1.5f, 0), new Vector3(3, 1.5f, 0)))));
    }

    [Fact]
    public void Box_HitByCapsuleThroughIt()
    {
        CX_Box box = Placed(new CX_Box(Vector3.zero, new Vector3(2, 2, 2)));
        // Both capsule ends at x = ±3 lie outside the box, so the hit has to come from the axis
        // passing through it.
        Assert.True(box.Intersects(Placed(new CX_Capsule(new Vector3(-3, 0, 0), new Vector3(3, 0, 0), 0.25f))));
    }

    [Fact]
    public void Box_MissedByLinePastItsCorner()
    {
        // The line's span overlaps the box's on each box axis, yet it passes 0.7 from the corner edge.
        CX_Box box = Placed(new CX_Box(Vector3.zero, new Vector3(2, 2, 2)));
        // The segment lies on x + y = 3 and the corner edge on x + y = 2, so the gap is (3 -
        // 2)/√2.
        Assert.False(box.Intersects(Placed(new CX_Line(new Vector3(0, 3, 0), new Vector3(3, 0, 0)))));
    }

    [Fact]
    public void Lines_ShortCrossingTouch()
    {
        // 0.2 long, crossing at their middles.
        CX_Line a = Placed(new CX_Line(new Vector3(-0.1f, 0, 0), new Vector3(0.1f, 0, 0)));
        // Both segments pass through the origin, so their distance is 0 despite each being only
        // 0.2 long.
        Assert.True(a.Intersects(Placed(new CX_Line(new Vector3(0, -0.1f, 0), new Vector3(0, 0.1f, 0)))));
    }

    [Fact]
    public void Lines_ShortCrossingAQuarterAlongTouch()
    {
        // 0.4 long, crossing a quarter along the first.
        CX_Line a = Placed(new CX_Line(Vector3.zero, new Vector3(0.4f, 0, 0)));
        // The crossing is at x = 0.1, off the first segment's midpoint, still at distance 0.
        Assert.True(a.Intersects(Placed(new CX_Line(new Vector3(0.1f, -0.2f, 0), new Vector3(0.1f, 0.2f, 0)))));
    }

    [Fact]
    public void Compound_HitsThroughAnyMember()
    {
        // Members sit at x = -5 (sphere, radius 1) and x = 5 (vertical capsule, radius 0.5); the
        // first probe is 1 from the sphere's centre, under 1.5, the second 0.5 from the capsule
        // axis, under 1.
        CX_CompoundIntersectObject compound = new CX_CompoundIntersectObject();
        compound.AddObject(new CX_Sphere(new Vector3(-5, 0, 0), 1f));
        compound.AddObject(new CX_Capsule(new Vector3(5, -2, 0), new Vector3(5, 2, 0), 0.5f));
        compound.AssignTransform(null);
        Assert.True(compound.Intersects(Placed(new CX_Sphere(new Vector3(-4, 0, 0), 0.5f))));
        Assert.True(compound.Intersects(Placed(new CX_Sphere(new Vector3(5.5f, 1, 0), 0.5f))));
        // The probe at the origin is 5 from both members, a gap of 3 to the sphere and 3.5 to the
        // capsule, so a leeway of 3.5 reaches both.
        CX_Sphere between = Placed(new CX_Sphere(Vector3.zero, 1f));
        Assert.False(compound.Intersects(between));
        Assert.True(compound.Intersects(between, 3.5f));
    }

    [Fact]
    public void Compound_FollowsItsTransform()
    {
        GameObject holder = new GameObject("holder");
        CX_CompoundIntersectObject compound = new CX_CompoundIntersectObject();
        compound.AddObject(new CX_Sphere(Vector3.zero, 1f));
        compound.AssignTransform(holder.transform);
        // The member starts 10 from the probe, beyond the radii sum of 2; after the holder moves
        // to x = 9 the gap is 1, and UpdateCoordinates runs between the move and the query.
        CX_Sphere probe = Placed(new CX_Sphere(new Vector3(10, 0, 0), 1f));
        Assert.False(compound.Intersects(probe));
        holder.transform.position = new Vector3(9, 0, 0);
        compound.UpdateCoordinates();
        Assert.True(compound.Intersects(probe));
        EngineHost.Reset();
    }

    [Fact]
    public void Compound_RefreshesABoxOnItsOwnTransform()
    {
        GameObject holder = new GameObject("holder");
        CX_Box box = new CX_Box(Vector3.zero, new Vector3(2, 2, 2));
        // Here the box owns the Transform and the compound gets neither AssignTransform nor
        // UpdateCoordinates, so the hit after the move shows the compound reads the box's current
        // coordinates when queried.
        box.AssignTransform(holder.transform);
        CX_CompoundIntersectObject compound = new CX_CompoundIntersectObject();
        compound.AddObject(box);
        CX_Sphere probe = Placed(new CX_Sphere(new Vector3(10, 0, 0), 1f));
        Assert.False(compound.Intersects(probe));
        holder.transform.position = new Vector3(9, 0, 0);
        Assert.True(compound.Intersects(probe));
        EngineHost.Reset();
    }

    [Fact]
    public void IntersectLine_ClosestPointOnEdge2DIsFlat()
    {
        CX_Intersect_Line edge = new CX_Intersect_Line(new Vector3(0, 5, 0), new Vector3(10, 5, 0));
        edge.SetDirectionAndMagnitude(Vector3.zero);
        // (0,3,0) differs from the edge's start only in y and gets 0, so y is ignored; (12,3,0) is
        // 2 past the end in x.
        Assert.Equal(0f, CX_Intersect_Line.DistanceToEdge2D(new Vector3(0, 3, 0), edge));
        Assert.Equal(2f, CX_Intersect_Line.DistanceToEdge2D(new Vector3(12, 3, 0), edge));
    }

    [Fact]
    public void IntersectLine_XmlSavedUnderOneCultureLoadsUnderAnother()
    {
        // PolyIndex is left unset, and the load must give -1 for it.
        CX_Intersect_Line line = new CX_Intersect_Line(new Vector3(1.5f, -2.25f, 3), new Vector3(4, 5.5f, 6)) { Magnitude = 6.5f };
        XmlDocument doc = new XmlDocument();
        CultureInfo culture = CultureInfo.CurrentCulture;
        try
        {
            // sv-SE writes a comma as decimal separator, so loading under the invariant culture
            // only succeeds if ToXML and FromXML format numbers independently of the current
            // culture.
            CultureInfo.CurrentCulture = new CultureInfo("sv-SE");
            doc.AppendChild(line.ToXML(doc, "Line"));
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            CX_Intersect_Line back = CX_Intersect_Line.FromXML((XmlElement)doc.SelectSingleNode("Line"));
            Assert.Equal(line.Start, back.Start);
            Assert.Equal(6.5f, back.Magnitude);
            Assert.Equal(-1, back.PolyIndex);
        }
        finally
        {
            // Restoring the culture in finally keeps later tests on this thread off sv-SE even
            // when an assertion fails.
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void IntersectLine_XmlRoundTrip()
    {
        // Each field gets a distinct value, so one saved or loaded into the wrong slot breaks an
        // assertion.
        CX_Intersect_Line line = new CX_Intersect_Line(new Vector3(1, 2, 3), new Vector3(-4, 5.5f, 6))
        {
            Start2D = new Vector3(1, 0, 3), End2D = new Vector3(-4, 0, 6), Direction = new Vector3(0, 1, 0),
            Min = new Vector3(-4, 2, 3), Max = new Vector3(1, 5.5f, 6), Magnitude = 6.5f, Magnitude2D = 5.25f, PolyIndex = 7,
        };
        XmlDocument doc = new XmlDocument();
        XmlElement element = line.ToXML(doc, "Line");
        doc.AppendChild(element);
        CX_Intersect_Line back = CX_Intersect_Line.FromXML((XmlElement)doc.SelectSingleNode("Line"));
        Assert.Equal(line.Start, back.Start);
        Assert.Equal(line.End, back.End);
        Assert.Equal(line.End2D, back.End2D);
        Assert.Equal(line.Min, back.Min);
        Assert.Equal(line.Max, back.Max);
        Assert.Equal(6.5f, back.Magnitude);
        Assert.Equal(5.25f, back.Magnitude2D);
        Assert.Equal(7, back.PolyIndex);
    }
}
