/*
 * Builds a tube-like mesh by sweeping a cross-section curve around the z axis over a grid of z
 * values and angles, cutting rectangular windows (exclusion areas) out of the side and putting
 * triangle fans on both ends. The public Generate overloads pick the angle and z lists and pass a
 * per-vertex position function to the core Generate. The core Generate adds every grid vertex,
 * builds quads only between regular vertices, then builds the caps, and then, for each side area,
 * finds its border ring, orders it into a loop, fills the window in submesh 1 and raises that
 * patch. Grid cells are keyed by MeshVertInfo, whose equality is by (z index, radial index) only.
 * Each ExclusionArea keeps its loop and index ranges, and its indentation methods read them, so
 * those methods are meant to run after Generate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class FO_Generator_SurfaceOfRevolution
{
    /// <summary>
    /// Called once per grid vertex with the angle in degrees, the radius, the z value and the
    /// vertex's fraction of the way along z (0 at the first row, 1 at the last); it returns that
    /// vertex's position.
    /// </summary>
    public delegate Vector3 FO_SOR_FindRadialVert(float angles, float radius, float zValue, float zAlpha);

    

    /// <summary>
    /// Either a side window bounded by an angle range and a z range, or a cap marker (IsOnCap) that
    /// replaces a whole end fan; Generate fills in the loop and index fields below.
    /// </summary>
    public class ExclusionArea : FO_PG_ExclusionArea
    {
        public float Base_Angle;
        public float Angle_Range;
        /// <summary>
        /// Start_Angle is negative when the window straddles angle 0; Contains handles that case by
        /// shifting by 360.
        /// </summary>
        public float Start_Angle;
        public float End_Angle;

        public float Start_Z;
        public float End_Z;

        /// <summary>
        /// Grid index bounds of the border ring, written by GenerateLoop; for a window crossing
        /// angle 0, Start_Index_Radial is larger than End_Index_Radial.
        /// </summary>
        public int Start_Index_Radial;
        public int End_Index_Radial;
        public int Start_Index_Z;
        public int End_Index_Z; 

        public bool IsOnCap; 

        public List<int> MeshVertIndicesLoop = new List<int>();
        /// <summary>
        /// Mesh vertex indices of the border ring in walk order, set by GenerateLoop for side
        /// windows and by GenerateCap for cap areas.
        /// </summary>
        public List<int> VertLoop_Indices = new List<int>();

        /// <summary>
        /// The range is centred on the base angle, e.g. base 90 and range 30 give Start_Angle 75
        /// and End_Angle 105.
        /// </summary>
        public ExclusionArea (float baseAngle, float angleRange, float startZ, float endZ){
            IsOnCap = false;
            Base_Angle = baseAngle;
            Angle_Range = angleRange;
            Start_Angle = baseAngle - angleRange*0.5f;
            End_Angle = baseAngle + angleRange*0.5f;
            Start_Z = startZ;
            End_Z = endZ;
        }
        /// <summary>
        /// A cap area has a single z (Start_Z equals End_Z): isOnFront picks endZ, otherwise
        /// startZ. GenerateCap uses it only if that value equals the end ring's z exactly.
        /// </summary>
        public ExclusionArea(float startZ,float endZ, bool isOnFront){
            IsOnCap = true;
            Base_Angle = 0f;
            Angle_Range = 0f;
            Start_Angle = 0f;
            End_Angle = 0f;
            if(isOnFront)
            {
                Start_Z = endZ;
                End_Z = endZ;
            }else
            {   
                Start_Z = startZ;
                End_Z = startZ;
            }
        }
        /// <summary>
        /// Assigns new lists rather than clearing, so any list already handed out keeps its
        /// contents.
        /// </summary>
        internal void ResetCalculated()
        {
            MeshVertIndicesLoop = new List<int>(); 
            VertLoop_Indices = new List<int>();
        }
        /// <summary>
        /// A point belongs to the window only if it lies strictly inside the bounds shrunk by the
        /// give on each side, so grid points placed exactly on the bounds stay regular and later
        /// form the border ring.
        /// </summary>
        internal bool Contains(float zValue, float angleValue, float zGive, float angleGive)
        {
            // Cap areas never claim side vertices.
            if(IsOnCap)
                return false;
            if(zValue - zGive< Start_Z||zValue + zGive > End_Z)
                return false;
            float angleValueMinusGive = angleValue - angleGive;
            //if you start in negative angles, and go into positive angles
            if(Start_Angle < 0 && angleValueMinusGive > Start_Angle + 360f)
            {
                return angleValue + angleGive< End_Angle + 360f;
            }
            else if(angleValueMinusGive > Start_Angle)
            {
                return angleValue + angleGive < End_Angle;
            }
          
            return false;
        }

        /// <summary>
        /// Draws each loop edge, including the closing edge back to the first vertex, as a green
        /// debug line lasting 30000 seconds.
        /// </summary>
        internal void DrawLoop(List<Vector3> meshpoints)
        {
            Vector3 start,end; 
            for(int i = 0 ;i< VertLoop_Indices.Count;i++)
            {
                start = meshpoints[VertLoop_Indices[i]];
                end = meshpoints[VertLoop_Indices[(i+1)%VertLoop_Indices.Count]];
                Debug.DrawLine(start,end,Color.green,30000f);
            }
        }
        /// <summary>
        /// Relies on the rectangular walk order from GenerateLoop: a radial run, a z run, a radial
        /// run back and a z run back. Each run's length is taken from the z index span and the loop
        /// count.
        /// </summary>
        internal List<Vector3> GetLoopCorners(List<Vector3> meshpoints)
        {
            List<Vector3> loopCorners = new List<Vector3>();
            int numZsteps = End_Index_Z - Start_Index_Z;
            // Example: a ring 4 radial steps wide and 3 z steps tall has 2*4+2*3 = 14 vertices, so
            // the corners sit at loop positions 0, 4, 7 and 11.
            int numRadSteps = (VertLoop_Indices.Count - numZsteps*2)/2;
            
            loopCorners.Add(meshpoints[VertLoop_Indices[0]]);
            loopCorners.Add(meshpoints[VertLoop_Indices[numRadSteps]]);
            loopCorners.Add(meshpoints[VertLoop_Indices[numRadSteps+ numZsteps]]);
            loopCorners.Add(meshpoints[VertLoop_Indices[numRadSteps+ numZsteps + numRadSteps]]);

            return loopCorners;
        }
        /// <summary>
        /// Returns the mesh verts that lie on the loop around the exclusion area
        /// </summary>
        /// <param name="meshVerts"></param>
        /// <returns></returns>
        public override List<Vector3> FindLoopVerts(List<Vector3> meshVerts)
        {
            // Positions are returned in loop order, so meshVerts must be the list the loop indices
            // were taken from.
            List<Vector3> loopVerts = new List<Vector3>();
            foreach(int vertIndex in VertLoop_Indices)
            {
                loopVerts.Add(meshVerts[vertIndex]);
            }
            return loopVerts;
        }

        /// <summary>
        /// The depth is fixed at 0.15; side windows and caps use different corner constructions.
        /// </summary>
        public override List<Vector3> GenerateIndentedLoop(List<Vector3> meshVerts, List<Vector3> loopVerts)
        {
            float indentationDistance = 0.15f;
            if(!IsOnCap)
                return GenerateIndentedLoop_Standard(meshVerts, loopVerts, indentationDistance);
            else
                return GenerateIndentedLoop_Cap(meshVerts,loopVerts,indentationDistance);
        }
        /// <summary>
        /// Takes the four loop corners from meshVerts, then pushes each one toward the axis far
        /// enough to clear the loop vertices.
        /// </summary>
        protected virtual List<Vector3> GenerateIndentedLoop_Standard(List<Vector3> meshVerts, List<Vector3> loopVerts, float indentationDistance)
        {
            List<Vector3> indentedLoop = new List<Vector3>();
            Vector3 temp = Vector3.zero;
            indentedLoop = GetLoopCorners(meshVerts);
            
            float minIndent = FindMinIndentation(indentedLoop,loopVerts);
            for(int i = 0 ; i < indentedLoop.Count;i++)
            {
                temp = indentedLoop[i];
                temp.z = 0;
                // The radial direction is found after z is dropped, so a corner lying on the axis
                // normalizes to zero and does not move.
                temp.Normalize();
                // Each corner moves toward the tube's axis, radially, by the fixed depth plus the
                // extra depth.
                indentedLoop[i] = indentedLoop[i] - temp *(indentationDistance + minIndent);
            }
            return indentedLoop;
        }

        /// <summary>
        /// Builds a rectangle inscribed in the loop's xy bounding ellipse at 45 degrees, shrunk to
        /// 85%, at the loop's z. Each corner is then moved by 0.15, mostly along the axis into the
        /// tube and partly toward the axis.
        /// </summary>
        protected virtual List<Vector3> GenerateIndentedLoop_Cap(List<Vector3> meshVerts, List<Vector3> loopVerts, float indentationDistance)
        {
            List<Vector3> indentedLoop = new List<Vector3>();

            Vector3 min;
            Vector3 max;
            CX_Utility.MinMax(loopVerts,out min,out max);

            float angle = (1f/8f)*(Mathf.PI*2);
            Vector3 halfSize = (max - min)*0.5f;
            Vector3 center = (max+min)*0.5f;
         
            // Example: a half-size of (2, 2) gives corner offsets of about 2*0.707*0.85 = 1.20 on
            // both x and y.
            Vector3 radius = new Vector3(halfSize.x *Mathf.Cos(angle),halfSize.y*Mathf.Sin(angle),0f);
            radius *= 0.85f;
            radius.z = loopVerts[0].z;
            center.z = 0;
            indentedLoop.Add(center + new Vector3( radius.x, radius.y, radius.z ));
            indentedLoop.Add(center + new Vector3( radius.x, -radius.y, radius.z ));
            indentedLoop.Add(center + new Vector3( -radius.x, -radius.y, radius.z));
            indentedLoop.Add(center + new Vector3( -radius.x, radius.y, radius.z));  

            // A cap at negative z gets +z, any other cap gets -z; the factor 2 makes the axial
            // part dominate the radial part.
            Vector3 axisAdjust = End_Z < 0 ? Vector3.forward : Vector3.back;
            axisAdjust *= 2;  

            Vector3 temp = Vector3.zero;

            for(int i = 0;i < indentedLoop.Count;i++)
            {
                // The corner is normalized before its z is zeroed, so the radial part gets shorter
                // as the corner's |z| grows relative to its distance from the axis.
                temp = -indentedLoop[i].normalized;
                temp.z = 0;
                temp += axisAdjust;
                temp.Normalize();
                indentedLoop[i] = indentedLoop[i] + temp * indentationDistance;
            }

            if(End_Z >=0)//Fix the facing of the mesh normal if we're on the front cap
                indentedLoop.Reverse();

            return indentedLoop;
        }

        /// <summary>
        /// Takes the plane through the first three corners and returns how far the loop vertices
        /// reach past the corners along that plane's normal, or 0 when they do not.
        /// </summary>
        private static float FindMinIndentation(List<Vector3> indentedCorners, List<Vector3> verts)
        {
            Vector3 center = CX_Utility.MinMaxCenter(indentedCorners);
            
            //We want to find out how much we would need to indent our face so that it doesn't intersect with any verts
            //First we'll find the normal of one of our gizmo faces
            Vector3 normal = Vector3.Cross((indentedCorners[0] - indentedCorners[1]).normalized,(indentedCorners[2] - indentedCorners[0]).normalized);
                normal = normal.normalized;
            
            //Then we'll shift some points to have their pivot at the center   
            List<Vector3> centeredGizmo = new List<Vector3>();
            foreach(Vector3 corner in indentedCorners)
                centeredGizmo.Add(corner-center);
            
            List<Vector3> centeredVerts = new List<Vector3>();
            foreach(Vector3 vert in verts)
                centeredVerts.Add(vert-center);
            
            //Then we'll check how much is the furthest distance between the points on the gizmo and the mesh using a dot product
            float gizmoMax = CX_Utility.FindHighestDotProduct(centeredGizmo,normal);
            float vertMax = CX_Utility.FindHighestDotProduct(centeredVerts,normal);
            // Example: if the corners score 0.1 along the normal and the vertices 0.4, the face is
            // pushed an extra 0.3; a negative difference is clamped to 0.
            return Mathf.Max(0f,vertMax - gizmoMax);
        }
    }

    /// <summary>
    /// One grid cell of the generated surface; it is stored as both key and value, so a fresh key
    /// built from indices finds the stored info and its MeshIndex.
    /// </summary>
    private class MeshVertInfo
    {
        public Vector3 Location = Vector3.zero;
        public Vector3 Normal = Vector3.zero;
        public float CreationAngle;
        public int MeshIndex;

        int _zIndex;
        int _radialIndex;
        public MeshVertInfo(int zIndex, int radialIndex)
        {
            _zIndex = zIndex;
            _radialIndex = radialIndex;
        }
        /// <summary>
        /// Wraps the radial index into range, e.g. with 40 steps an index of -1 becomes 39 and 40
        /// becomes 0; this is valid down to -numRadSteps.
        /// </summary>
        public MeshVertInfo(int zIndex, int radialIndex, int numRadSteps)
        {
            _zIndex = zIndex;
            _radialIndex = (radialIndex + numRadSteps)%numRadSteps;
        }

        public int GetZIndex()
        {
            return _zIndex;
        }
        public int GetRadIndex()
        {
            return _radialIndex;
        }
        public override int GetHashCode() 
        {
            // Distinct cells get distinct hashes only while the radial index stays in 0 to 99999.
            // Because Equals compares these hashes, that range is also what keeps keys apart.
            return _zIndex*100000 + _radialIndex;
        }
        public override bool Equals(object obj)
        {
            MeshVertInfo asMeshVertInfo = obj as MeshVertInfo;
            if (asMeshVertInfo == null)
            {
                return false;
            }
            if(asMeshVertInfo.GetHashCode() != this.GetHashCode())
            {
                return false;
            }
            return true;
        }
        public override string ToString()
        {
            return base.ToString();
        }
    }

    /// <summary>
    /// Angles come from FindAnglesToUse, so window edges fall on grid lines; each vertex is the
    /// z-axis point plus the cross-section direction scaled by radius.
    /// </summary>
    public static CX_MeshInfo Generate(float length, float radius, float vertScalar, float sectionSize, FO_CurveFunction_SurfaceOfRevolution crossSection, List<ExclusionArea> exclusionAreas, bool calculateUVs = false)
    {
        List<float> angles = FindAnglesToUse(radius, sectionSize, exclusionAreas);
        List<float> zValues = FindZValuesToUse(length, sectionSize, exclusionAreas);
        return Generate(angles, zValues, radius, exclusionAreas, calculateUVs, (currentAngle, currentRadius, currentZValue, zAlpha)=>
        {
            Vector3 zAxisPos = new Vector3(0, 0, currentZValue);
            Vector3 direction = GetDirection(currentAngle, zAlpha, vertScalar, crossSection);
            return zAxisPos + (direction*radius);
        });
    }

    public static CX_MeshInfo Generate(float length, float radius, float vertScalar, float sectionSize, FO_CurveFunction_SurfaceOfRevolution crossSection, List<ExclusionArea> exclusionAreas, int numAngles, bool calculateUVs = false)
    {
        // The list runs from 0 to 360 inclusive, so it normally holds numAngles+1 values. Window
        // angles are not inserted here, though z breakpoints still are.
        List<float> angles = FindEvenlySpacedValues(0f,360, 360f/numAngles);
        List<float> zValues = FindZValuesToUse(length, sectionSize, exclusionAreas);
        return Generate(angles, zValues, radius, exclusionAreas, calculateUVs, (currentAngle, currentRadius, currentZValue, zAlpha)=>
        {
            Vector3 zAxisPos = new Vector3(0, 0, currentZValue);
            Vector3 direction = GetDirection(currentAngle, zAlpha, vertScalar, crossSection);
            return zAxisPos + (direction*radius);
        });
    }

    /// <summary>
    /// Generates a surface of revolution where each segment of the cylinder is created using a different curve, this generates the mesh so that each segment looks like a curved rectangle, with a flat edge (coming from a single curve function alone, we wouldn't get a flat edge but instead a smooth blend of the edges touching)
    /// </summary>
    /// <param name="length"></param>
    /// <param name="radius"></param>
    /// <param name="vertScalar"></param>
    /// <param name="sectionSize"></param>
    /// <param name="exclusionAreas"></param>
    /// <param name="numFaces"></param>
    /// <returns></returns>
    public static CX_MeshInfo GenerateHardEdge(float length, float radius,float vertScalar, float sectionSize, FO_CurveFunction_SurfaceOfRevolution crossSection, List<ExclusionArea> exclusionAreas, int numFaces, bool calculateUVs = false)
    {
        List<float> baseAngles = new List<float>();

        // Example: numFaces 4 gives base angles 45, 135, 225 and 315, the hard edges of the
        // surface.
        float angle = 360f / numFaces;
        float firstBaseAngle = angle *0.5f;
        
        while(firstBaseAngle < 360)//Generate base angles where we want our known edge of our surface
        {
            baseAngles.Add(firstBaseAngle);
            firstBaseAngle += angle;
        }
        //Fill in the rest of the angles between the base angles
        List<float> filledBaseAngles = new List<float>();
        
        float circumference = (Mathf.PI*2) * radius;
        // The angular step matches the one in FindAnglesToUse: the circumference divided by
        // sectionSize, rounded to a whole number of steps.
        float numSlideSteps = Mathf.RoundToInt(circumference/sectionSize);
        float floatAngles = 360/numSlideSteps;
        
        // Fills the wrap-around face from the last base angle minus 360 up to the first base
        // angle, e.g. -45 to 45; values below 360 are kept in order, and any at or above 360 are
        // wrapped and moved to the front.
        List<float> extraAngles = FindEvenlySpacedValues(baseAngles[baseAngles.Count - 1]-360,baseAngles[0],floatAngles,exclusionAreas);

        for(int i = 0; i < extraAngles.Count;i++)
            if(extraAngles[i] < 360)
            {
                filledBaseAngles.Add(extraAngles[i]);
            }

        for(int i = extraAngles.Count -1;i>=0;i--)
            if(extraAngles[i] >= 360)
            {
                filledBaseAngles.Insert(0,extraAngles[i]%360);
                
            }

        // Each face's angles come from its own call, which includes both base angles at its ends.
        for(int i = 0; i < baseAngles.Count-1;i++)
        {
            filledBaseAngles.AddRange(FindEvenlySpacedValues(baseAngles[i],baseAngles[i+1],floatAngles,exclusionAreas));
        }

        List<float> zValues = FindZValuesToUse(length,sectionSize,exclusionAreas);

        return Generate(filledBaseAngles, zValues, radius, exclusionAreas, calculateUVs, (currentAngle, currentRadius, currentZValue, zAlpha)=>
        {
            // The wrap face uses the last index, and its start angle is shifted down by 360 so
            // that start is below end.
            int curveIndex = FindIndexContaining360(currentAngle,baseAngles);
            int nextCurveIndex = (curveIndex + 1)%baseAngles.Count;

            float startAngle = baseAngles[curveIndex];
            float endAngle = baseAngles[nextCurveIndex];
            if(endAngle < startAngle)
                startAngle -= 360;
            float sectionAngleSize = endAngle - startAngle;
            // Example with 4 faces: angle 330 falls in the wrap face (start -45, end 45), adjusted
            // to 330-360+45 = 15, alpha 15/90 = 0.167. Angle 90 falls in face 0 (45 to 135), alpha
            // 0.5.
            float adjustedAngle = currentAngle > endAngle ? currentAngle-360 - startAngle: currentAngle-startAngle;
            float zeroToOneAlpha= adjustedAngle/(sectionAngleSize);

            Vector3 zAxisPos = new Vector3(0, 0, currentZValue);
            Vector3 startAnglePos = zAxisPos + (GetDirection(startAngle, zAlpha, vertScalar, crossSection) *currentRadius);
            Vector3 endAnglePos = zAxisPos + (GetDirection(endAngle, zAlpha, vertScalar, crossSection)*currentRadius);
            float invAlpha = 1-zeroToOneAlpha;
            
            // Linear interpolation between the two hard-edge points at this z gives a flat chord
            // face between base angles instead of following the curve.
            return (endAnglePos*zeroToOneAlpha) + (startAnglePos*invAlpha);
        });
    }

    /// <summary>
    /// Order matters: vertices for all cells, then quads, then caps, then for each side window the
    /// border, loop, patch and raise, each step reading what the previous one stored.
    /// </summary>
    public static CX_MeshInfo Generate(List<float> angles, List<float> zValues, float radius, List<ExclusionArea> exclusionAreas, bool calculateUVs, FO_SOR_FindRadialVert radialVertFunction)
    {
        
        CX_MeshInfo generatedMesh = new CX_MeshInfo();
        Dictionary<MeshVertInfo,MeshVertInfo> MeshPoints = new Dictionary<MeshVertInfo, MeshVertInfo>();
        Dictionary<ExclusionArea,Dictionary<MeshVertInfo,MeshVertInfo>> ExclusionPoints = new Dictionary<ExclusionArea,Dictionary<MeshVertInfo, MeshVertInfo>>();

        Vector3 currentPosition;
        Vector3 zAxisPos = Vector3.zero;

        float zAlpha = 0;
        float minLength = zValues[0];
        float maxLength = zValues[zValues.Count - 1];

        // zValues are expected in ascending order; testLength also serves as the cap distance in
        // GenerateCaps.
        float testLength = maxLength - minLength;

        float zGive = 0.05f;
        float angleGive = 0.05f;

        for(int z = 0; z < zValues.Count; z++)
        {
            zAxisPos.z = zValues[z];
            // Example: z values from -5 to 5 give zAlpha 0.5 at z = 0.
            zAlpha = (zValues[z]-minLength)/ testLength;
            for(int y = 0; y< angles.Count; y++)
            {
                ExclusionArea currentArea = null;
                // The first area in list order that contains the cell claims it.
                foreach(ExclusionArea exclusionArea in exclusionAreas)
                {
                    // Both gives are 0.05, so the cell must sit at least 0.05 inside the area in
                    // angle and in z.
                    if(exclusionArea.Contains(zValues[z],angles[y],angleGive,zGive))
                    {
                        currentArea = exclusionArea;
                        break;
                    }
                }
                currentPosition = radialVertFunction(angles[y],radius,zAxisPos.z, zAlpha);
                MeshVertInfo key = new MeshVertInfo(z,y);
                key.Location = currentPosition;
                key.MeshIndex = generatedMesh.Verts.Count;
                key.CreationAngle = angles[y];
                // Every cell gets a mesh vertex, excluded or not; the dictionaries only decide
                // which ones the regular quads may use.
                generatedMesh.AddVert(currentPosition,calculateUVs);

                if(currentArea == null)
                {
                    // Regular cells go here; excluded cells go into their area's own dictionary.
                    MeshPoints.Add(key,key);
                }
                else
                {
                    Dictionary<MeshVertInfo,MeshVertInfo> exclusionPoints;
                    if(!ExclusionPoints.TryGetValue(currentArea,out exclusionPoints))
                    {
                        exclusionPoints = new Dictionary<MeshVertInfo, MeshVertInfo>();
                        ExclusionPoints.Add(currentArea,exclusionPoints);
                    }
                    exclusionPoints.Add(key,key);
                }
            }
        }

        MeshVertInfo testPoint;
        int topLeft;
        int topRight;
        int bottomLeft;
        int bottomRight;
        for(int z = 0; z < zValues.Count; z++)
        {  
            // y runs one past the last angle, but no key has that index, so that pass is skipped;
            // the seam is closed by the modulo below.
            for(int y = 0; y <= angles.Count; y++)
            {

                if(!MeshPoints.TryGetValue(new MeshVertInfo(z,y), out testPoint))
                    continue;
                topLeft = testPoint.MeshIndex;
                
                // Quads are built only when all four corners are regular, so every cell that
                // touches a window is left open for the window's patch.
                if(!MeshPoints.TryGetValue(new MeshVertInfo(z+1,y), out testPoint))
                    continue;
                bottomLeft = testPoint.MeshIndex;
            
                // The last radial column wraps to column 0, joining the surface around the seam.
                if(!MeshPoints.TryGetValue(new MeshVertInfo(z,(y+1)%angles.Count), out testPoint))
                    continue;
                topRight = testPoint.MeshIndex;
                
                if(!MeshPoints.TryGetValue(new MeshVertInfo(z+1,(y+1)%angles.Count), out testPoint))
                    continue;
                bottomRight = testPoint.MeshIndex;

                //Triangles must be clockwise, with forward facing being out of the screen    
                generatedMesh.AddTriangle(bottomLeft,topLeft,bottomRight);
                generatedMesh.AddTriangle(bottomRight,topLeft,topRight);
            }
        }
        // Caps read rows 0 and last from MeshPoints, so it throws if any vertex in those rows was
        // excluded.
        GenerateCaps(testLength,angles.Count,zValues.Count,exclusionAreas,MeshPoints,generatedMesh,calculateUVs);
        

        foreach(ExclusionArea currentArea in exclusionAreas)
        {
            if(currentArea.IsOnCap)
                continue;

            // Areas that claimed no cells have no entry, get null here and are only logged.
            Dictionary<MeshVertInfo,MeshVertInfo> borderPoints = FindBorderPoints(currentArea,MeshPoints,ExclusionPoints,angles.Count);
            if(borderPoints !=null && borderPoints.Count > 0)
            {              
                // The loop must exist before the patch and the raise, since both read
                // VertLoop_Indices.
                GenerateLoop(currentArea,borderPoints,angles.Count);
                GenerateExclusionAreaSurface(currentArea,borderPoints,ExclusionPoints,angles.Count,generatedMesh);
                // The area's dictionary now also holds the border copies added by the patch step,
                // so those copies are raised along with the interior.
                RaiseConnectionArea(currentArea,ExclusionPoints[currentArea],generatedMesh);
            }
            else
            {
                Debug.Log("Unable to find border points");
            }

        }
        return generatedMesh;
    }
    /// <summary>
    /// Moves the window's interior and border copies by 0.15 along the normal of three loop
    /// vertices roughly a third of the loop apart, leaving the original border vertices in place.
    /// </summary>
    private static void RaiseConnectionArea(ExclusionArea area, Dictionary<MeshVertInfo,MeshVertInfo> exclusionPoints, CX_MeshInfo meshInfo)
    {
        Vector3 edgeOne = meshInfo.Verts[area.VertLoop_Indices[0]];
        Vector3 edgeTwo = meshInfo.Verts[area.VertLoop_Indices[area.VertLoop_Indices.Count/3]];
        // Example: a loop of 12 gives positions 0, 4 and 8.
        Vector3 edgeThree = meshInfo.Verts[area.VertLoop_Indices[Mathf.FloorToInt(area.VertLoop_Indices.Count/3)*2]];
        Vector3 crosser = CX_Math.CalculateNormal(edgeOne,edgeTwo,edgeThree) * 0.15f;
        foreach(MeshVertInfo indi in exclusionPoints.Values)
        {
            meshInfo.Verts[indi.MeshIndex] += crosser;
        }
        
    }

    /// <summary>
    /// Collects the regular cells diagonally adjacent to any excluded cell. For a block at least
    /// two cells wide and tall this gives the full one-cell ring, corners included.
    /// </summary>
    private static Dictionary<MeshVertInfo, MeshVertInfo> FindBorderPoints(ExclusionArea area, Dictionary<MeshVertInfo,MeshVertInfo> meshVertInfo, Dictionary<ExclusionArea, Dictionary<MeshVertInfo, MeshVertInfo>> exclusionPoints, int count)
    {
        Dictionary<MeshVertInfo,MeshVertInfo> exclusionVertPoints;
        if(!exclusionPoints.TryGetValue(area,out exclusionVertPoints))
            return null;
        MeshVertInfo indices = null;

        Dictionary<MeshVertInfo,MeshVertInfo> borderVertPoints = new Dictionary<MeshVertInfo, MeshVertInfo>();

        foreach(KeyValuePair<MeshVertInfo,MeshVertInfo> vertInfo in exclusionVertPoints)
        {
            indices = new MeshVertInfo(vertInfo.Key.GetZIndex() - 1, ( vertInfo.Key.GetRadIndex() - 1 + count )%count);
            if(!exclusionVertPoints.ContainsKey(indices) && !borderVertPoints.ContainsKey(indices))
            {
                // The indexer throws when a diagonal neighbour is not a regular cell, such as one
                // outside the grid or inside another area.
                borderVertPoints.Add(indices,meshVertInfo[indices]);
            }
            indices = new MeshVertInfo(vertInfo.Key.GetZIndex() - 1,( vertInfo.Key.GetRadIndex() + 1 )%count);
            if(!exclusionVertPoints.ContainsKey(indices) && !borderVertPoints.ContainsKey(indices))
            {
                borderVertPoints.Add(indices,meshVertInfo[indices]);
            }

            indices = new MeshVertInfo(vertInfo.Key.GetZIndex() + 1, ( vertInfo.Key.GetRadIndex() - 1 + count )%count);
            if(!exclusionVertPoints.ContainsKey(indices) && !borderVertPoints.ContainsKey(indices))
            {
                borderVertPoints.Add(indices,meshVertInfo[indices]);
            }
            indices = new MeshVertInfo(vertInfo.Key.GetZIndex() + 1, ( vertInfo.Key.GetRadIndex() + 1 )%count);
            if(!exclusionVertPoints.ContainsKey(indices) && !borderVertPoints.ContainsKey(indices))
            {
                borderVertPoints.Add(indices,meshVertInfo[indices]);
            }
        }
        return borderVertPoints;
    }

    /// <summary>
    /// Take the perimeter of the exclusion points, add verts between the points on the perimeter and the points on the perimeter of the track outside of the excluded area, that way the two can be connected
    /// Adds to the Pre-existing mesh:
    /// -each vert in the current area
    /// -triangles connecting them (if they are one away from the current vert, and not null)
    /// Cycles through the border points and connects them with the exclusion points
    /// </summary>
    /// <param name="area"></param>
    /// <param name="borderPoints"></param>
    /// <param name="exclusionPoints"></param>
    /// <param name="count"></param>
    /// <param name="meshInfo"></param>
    private static void GenerateExclusionAreaSurface(ExclusionArea area, Dictionary<MeshVertInfo,MeshVertInfo> borderPoints, Dictionary<ExclusionArea,Dictionary<MeshVertInfo,MeshVertInfo>> exclusionPoints, int count, CX_MeshInfo meshInfo)
    {
        Dictionary<MeshVertInfo,MeshVertInfo> exclusionVertPoints;
        if(!exclusionPoints.TryGetValue(area,out exclusionVertPoints))
            return;

        // Patch and stitch triangles go into submesh 1, which is created if the mesh has only one.
        if(meshInfo.GetMeshCount() <= 1)
            meshInfo.AddSubmesh(0,0,false,false,false);
        // Each border vertex gets a duplicate at the same position, keyed by the border cell, so
        // the patch can be raised without moving the main surface's edge.
        foreach(KeyValuePair<MeshVertInfo,MeshVertInfo> borderpoint in borderPoints)
        {//copy verts, keep track of it
            MeshVertInfo temp = new MeshVertInfo(borderpoint.Value.GetZIndex(),borderpoint.Value.GetRadIndex());
            temp.MeshIndex = meshInfo.Verts.Count;
            temp.Location = borderpoint.Value.Location;
            temp.Normal = borderpoint.Value.Normal;
            meshInfo.Verts.Add(temp.Location);
            // Adds into the area's dictionary itself, so later steps in Generate see the copies.
            exclusionVertPoints.Add(borderpoint.Value,temp);
            //exclusion points are up to date
        }        
        
        MeshVertInfo exclusionPoint;
        int topR;
        int topL;
        int bottomR;
        int bottomL;
        int zInd;
        int radInd;
        // The same quad pattern as the main surface, but over the excluded cells plus the border
        // copies, which closes the ring of open cells.
        foreach(KeyValuePair<MeshVertInfo,MeshVertInfo> vertInfo in exclusionVertPoints)
        {            
          
            zInd = vertInfo.Key.GetZIndex();
            radInd = vertInfo.Key.GetRadIndex();

            topL = vertInfo.Value.MeshIndex;
            if(!exclusionVertPoints.TryGetValue(new MeshVertInfo(zInd + 1, radInd),out exclusionPoint))
                continue;
            bottomL = exclusionPoint.MeshIndex;
            if(!exclusionVertPoints.TryGetValue(new MeshVertInfo(zInd , (radInd + 1)%count),out exclusionPoint))
                continue;
            topR = exclusionPoint.MeshIndex;
            if(!exclusionVertPoints.TryGetValue(new MeshVertInfo(zInd + 1, (radInd + 1)%count),out exclusionPoint))
                continue;
            bottomR = exclusionPoint.MeshIndex;
        
            meshInfo.AddTriangle(bottomL,topL,bottomR,1);
            meshInfo.AddTriangle(bottomR,topL,topR,1);
        }

        List<int> borderIdx_Loop = new List<int>();
        int borderIndex = 0;
        // Maps each loop vertex to its copy by searching the border points for a matching mesh
        // index.
        for(int i = 0; i < area.VertLoop_Indices.Count;i++)
        {
            borderIndex = area.VertLoop_Indices[i];
            foreach(KeyValuePair<MeshVertInfo,MeshVertInfo> BorderPoint in borderPoints)
                if(BorderPoint.Value.MeshIndex == borderIndex)
                {
                    borderIdx_Loop.Add( exclusionVertPoints[BorderPoint.Value].MeshIndex);
                    break;
                }
        }
        // If any loop vertex has no copy, the stitching strip is skipped and only the patch
        // remains.
        if(borderIdx_Loop.Count == area.VertLoop_Indices.Count)
             for(int i = 0 ; i < area.VertLoop_Indices.Count;i++)
            {
                int idx1 = (i+1)%area.VertLoop_Indices.Count;
                int LoopIndexa = area.VertLoop_Indices[i];
                int LoopIndexNexta = area.VertLoop_Indices[idx1];
                int borIndexa = borderIdx_Loop[i];
                int borIndexNexta = borderIdx_Loop[idx1];

                // A strip of two triangles per loop edge joins each original border vertex to its
                // copy, forming the wall once the copies are raised.
                meshInfo.AddTriangle(borIndexa , LoopIndexa , borIndexNexta,1);
                meshInfo.AddTriangle(borIndexNexta , LoopIndexa , LoopIndexNexta,1);
            }

    }


    /// <summary>
    /// Finds the ring's index bounds, picks the corner with the lowest z index and the start radial
    /// index, then walks neighbour to neighbour, removing each visited cell, until the ring is used
    /// up.
    /// </summary>
    private static void GenerateLoop(ExclusionArea area, Dictionary<MeshVertInfo,MeshVertInfo> borderPoints, int numRadSteps)
    {//We'll make the loop go clockwise around the tube
        //Find starting point
        int _minZ = int.MaxValue;
        int _minY = int.MaxValue;
        int _maxZ = int.MinValue;
        int _maxY = int.MinValue;

        List<int> MeshIndicesLoop = new List<int>();
        //find max and min z etc
        Dictionary<MeshVertInfo,MeshVertInfo> tempBorderPoints = new Dictionary<MeshVertInfo, MeshVertInfo>(borderPoints);
        int currentIndex;
        foreach (MeshVertInfo indiceInfo in tempBorderPoints.Values)
        {
            _minZ = Mathf.Min(_minZ, indiceInfo.GetZIndex());
            _maxZ = Mathf.Max(_maxZ, indiceInfo.GetZIndex());
            _minY = Mathf.Min(_minY, indiceInfo.GetRadIndex());
            _maxY = Mathf.Max(_maxY, indiceInfo.GetRadIndex());
        }

        area.Start_Index_Z =_minZ;
        area.End_Index_Z = _maxZ;
        area.Start_Index_Radial = _minY;
        area.End_Index_Radial = _maxY;
        
        // A span wider than its complement means the ring crosses radial index 0. Example with 40
        // steps and ring columns 38, 39, 0, 1, 2: span 39 > 1, so indices above 20 give the start
        // (38) and the rest give the end (2).
        if(_maxY - _minY > _minY + numRadSteps - _maxY)//Check if we might have looped around and start at the right index
        {
            _maxY = int.MinValue;
            _minY = int.MaxValue;
            int halfway = numRadSteps/2;
            foreach (MeshVertInfo indiceInfo in tempBorderPoints.Values)
            {
                currentIndex = indiceInfo.GetRadIndex();
                if(currentIndex > halfway)
                    _minY = Mathf.Min(_minY,currentIndex);
                else
                    _maxY = Mathf.Max(_maxY,currentIndex);
            }
            area.Start_Index_Radial = _minY;
            area.End_Index_Radial = _maxY;
        }
        
        // Throws if that corner cell is not in the ring.
        MeshVertInfo currentV = tempBorderPoints[new MeshVertInfo(area.Start_Index_Z,area.Start_Index_Radial)];
        MeshIndicesLoop.Add(currentV.MeshIndex);
        tempBorderPoints.Remove(currentV);

        MeshVertInfo nextV = null;
        // From the start corner the walk runs along the lowest z row, down the far column, back
        // along the highest row and up, which is the order GetLoopCorners assumes. A dead end logs
        // a warning and keeps the partial loop.
        while(tempBorderPoints.Count > 0)//find edges
        {
            nextV = FindNeighbour(currentV,tempBorderPoints,numRadSteps);
            if(nextV == null)
            {
                Debug.LogWarning("Unable To Find Loop");
                break;
            }
            currentV = nextV;
            MeshIndicesLoop.Add(currentV.MeshIndex);
            tempBorderPoints.Remove(currentV);
        }
        area.VertLoop_Indices = MeshIndicesLoop;
    }
    /// <summary>
    /// Searches the next and previous radial neighbours, then the next and previous z neighbours of the current point, and returns the first one it can find
    /// </summary>
    /// <param name="current"></param>
    /// <param name="data"></param>
    /// <param name="numRadSteps"></param>
    /// <returns></returns>
    private static MeshVertInfo FindNeighbour(MeshVertInfo current, Dictionary<MeshVertInfo,MeshVertInfo> data, int numRadSteps)
    {
        
        MeshVertInfo temp;
        // Radial neighbours are tried before z neighbours, so along a row the walk keeps going
        // sideways until the row ends.
        if(data.TryGetValue(new MeshVertInfo(current.GetZIndex(),(current.GetRadIndex() + 1),numRadSteps),out temp))
        {
            return temp;}
        if(data.TryGetValue(new MeshVertInfo(current.GetZIndex(),(current.GetRadIndex() - 1),numRadSteps),out temp))
        {
            return temp;}
        if(data.TryGetValue(new MeshVertInfo(current.GetZIndex()+1, current.GetRadIndex()),out temp))
        {
            return temp;}
        if(data.TryGetValue(new MeshVertInfo(current.GetZIndex()-1, current.GetRadIndex()),out temp))
        {
            return temp;}
        
        return null;
    }
    /// <summary>
    /// The front cap uses row 0 with its centre at -length/2; the back cap uses the last row with
    /// its centre at +length/2.
    /// </summary>
    private static void GenerateCaps(float length, int numRadialPoints, int numZSteps, List<ExclusionArea> exclusionAreas,Dictionary<MeshVertInfo,MeshVertInfo> meshVertInfo, CX_MeshInfo meshInfo, bool calculateUVs)
    {        
        List<MeshVertInfo> frontRing = new List<MeshVertInfo>();
        for(int i = 0; i < numRadialPoints; i++)
        {
            frontRing.Add(meshVertInfo[new MeshVertInfo(0,i)]);
        }
        Vector3 frontCap = Vector3.back * length* 0.5f;
        GenerateCap(frontRing,frontCap,exclusionAreas,meshInfo,calculateUVs);  
        
        List<MeshVertInfo> backRing = new List<MeshVertInfo>();
        for(int i = 0;i < numRadialPoints; i++)
        {
            backRing.Add(meshVertInfo[new MeshVertInfo(numZSteps-1,i)]);
        }  
        // Reversing the back ring flips the fan's winding so that both caps face outward.
        backRing.Reverse();
        Vector3 backCap = Vector3.forward * length* 0.5f;
        GenerateCap(backRing,backCap,exclusionAreas,meshInfo,calculateUVs);      
    }

    /// <summary>
    /// We'll generate the cap by cycling around the ring list, and taking the points between their centers, creating three in a row, then we'll pull all the ring points inwards, THen generate the meshes
    /// </summary>
    /// <param name="ring"></param>
    /// <param name="center"></param>
    private static void GenerateCap(List<MeshVertInfo> ring, Vector3 center, List<ExclusionArea> exclusionAreas,CX_MeshInfo meshInfo, bool calculateUvs)
    {
        ExclusionArea capArea = null;
        for(int i = 0; i < exclusionAreas.Count;i++)
        {
            if(!exclusionAreas[i].IsOnCap)
                continue;
            // A cap area is matched by exact float equality between its Start_Z and the z of the
            // ring's first vertex.
            if(exclusionAreas[i].Start_Z == ring[0].Location.z)
            {
                capArea = exclusionAreas[i];
                break;
            }
        }

        if(capArea == null)
        {
            // Without a cap area the fan goes into submesh 0 and uses the UV flag.
            GenerateCapMesh(ring,center,meshInfo,calculateUvs,0);
        }else
        {
            List<int> meshIndexLoop = new List<int>();
            for(int i = 0; i < ring.Count;i++)
            {
                meshIndexLoop.Add(ring[i].MeshIndex);
            }
            // The cap area's loop is the ring in reverse, and the fan goes into submesh 1 without
            // UVs.
            meshIndexLoop.Reverse();
            capArea.VertLoop_Indices = meshIndexLoop;

            if(meshInfo.GetMeshCount() <=1)
                meshInfo.AddSubmesh(0,0,false,false,false);

            GenerateCapMesh(ring,center,meshInfo,false,1);
        }
    }

    /// <summary>
    /// Adds one centre vertex and a fan of one triangle per ring edge, including the edge from the
    /// last ring vertex back to the first.
    /// </summary>
    private static void GenerateCapMesh(List<MeshVertInfo> ring, Vector3 center,CX_MeshInfo meshInfo, bool calculateUvs, int meshIndex)
    {
        MeshVertInfo left;
        MeshVertInfo right;
        
        int centerIndex = meshInfo.Verts.Count;
        meshInfo.AddVert(center,calculateUvs);

        for(int i = 0; i < ring.Count;i++)
        {
            left = ring[i];
            right = ring[(i+1)%ring.Count];
            
            meshInfo.AddTriangle(right.MeshIndex,left.MeshIndex,centerIndex,meshIndex);
        }
    }

    /// <summary>
    /// Like the three-argument overload, but window edges strictly inside the range become extra
    /// breakpoints, so they land exactly on grid angles.
    /// </summary>
    private static List<float> FindEvenlySpacedValues(float angleStart, float angleEnd, float sectionSize, List<ExclusionArea> exclusionAreas)
    {
        List<float> filledAngles = new List<float>();
        List<float> breakPoints = new List<float>();
        breakPoints.Add(angleStart);
        breakPoints.Add(angleEnd);

        //We know that angles in the exclusion areas can't overlap, so if the start is bigger than the segment of interests', then it's outside the range
        foreach(ExclusionArea area in exclusionAreas)
        {
            if(area.Start_Angle>angleStart&&area.End_Angle<angleEnd)
            {
                breakPoints.Add(area.Start_Angle);
                breakPoints.Add(area.End_Angle);
            }
        }

        breakPoints.Sort();

        for(int i = 0 ; i < breakPoints.Count -1;i++)
        {
            List<float> evenlySpaced = FindEvenlySpacedValues(breakPoints[i],breakPoints[i+1],sectionSize);
            
            // The ends of each piece are dropped so that breakpoints shared by neighbouring pieces
            // are not duplicated. The breakpoints, range ends included, are added back once each
            // and the list is sorted.
            evenlySpaced.RemoveAt(0);
            evenlySpaced.RemoveAt(evenlySpaced.Count-1);
            filledAngles.AddRange(evenlySpaced);
            
        }

        filledAngles.AddRange(breakPoints);
        filledAngles.Sort();
        return filledAngles;
    }

    /// <summary>
    /// Returns the index i with values[i] &lt;= v &lt; values[i+1]; values at or beyond either end
    /// give the last index, which means the wrap face from the last value back to the first.
    /// </summary>
    private static int FindIndexContaining360(float valueOfInterest, List<float> values)
    {
        if(valueOfInterest<= values[0] || valueOfInterest >= values[values.Count-1])
            return values.Count - 1;

        for(int i = 0; i < values.Count - 1;i++)
        {
            if(valueOfInterest<values[i+1])
                return i;
        }
        //This will never happen
        return 0;
    }


    /// <summary>
    /// Example: length 10, section 2.5 and a side area from z 1 to 2 give breakpoints -5, 1, 2, 5
    /// and values -5, -3, -1, 1, 2, 3.5, 5.
    /// </summary>
    private static List<float> FindZValuesToUse(float length,float sectionSize, List<ExclusionArea> exclusionAreas)
    {
        List<float> filledZValues = new List<float>();
        float start = length * -0.5f;
        float end = start * -1;

        List<float> breakPoints = new List<float>();
        breakPoints.Add(start);
        breakPoints.Add(end);
        foreach(ExclusionArea area in exclusionAreas)
        {
            if(area.IsOnCap)
                continue;
            if(!breakPoints.Contains(area.Start_Z))
                breakPoints.Add(area.Start_Z);
            if(!breakPoints.Contains(area.End_Z))
                breakPoints.Add(area.End_Z);
        }
        
        breakPoints.Sort();

        float currentStart;
        float currentEnd;

        for(int i = 0; i < breakPoints.Count-1;i++)
        {
            currentStart = breakPoints[i];
            currentEnd = breakPoints[i+1];
            List<float> segment = FindEvenlySpacedValues(currentStart,currentEnd,sectionSize);
            // Each piece drops its last value, which is the next piece's first, so no breakpoint
            // appears twice.
            for(int j = 0 ; j < segment.Count-1;j++)
            {
                filledZValues.Add(segment[j]);
            }
        }
        // The last piece's end was dropped, so +length/2 is appended here.
        if(filledZValues[filledZValues.Count-1] != end)//Need to make sure the end point gets added as well
            filledZValues.Add(end);
        return filledZValues;
    }


    /// <summary>
    /// Splits the cross sections in two different ways, if there exists a place we need to excluded, we need to  respect angle breakpoints from the injection points, if there exists not a place we need to exclude, just record the angles on a consistent loop, there could be a loop where the exclusion chunks are acount for
    /// </summary>
    /// <param name="radius"></param>
    /// <param name="sectionSize"></param>
    /// <param name="exclusionAreas"></param>
    /// <returns></returns>
    private static List<float> FindAnglesToUse(float radius, float sectionSize, List<ExclusionArea> exclusionAreas)
    {
        List<float> filledAngles = new List<float>();

        float circumference = (Mathf.PI*2) * radius;
        // Example: radius 1 and section 0.5 give 6.283/0.5 = 12.57, rounded to 13 steps of about
        // 27.69 degrees.
        float numSlideSteps = Mathf.RoundToInt(circumference/sectionSize);
        float floatAngles = 360/numSlideSteps;
        
        List<float> breakPoints = new List<float>();
        breakPoints.Add(0);
        breakPoints.Add(360);
        foreach(ExclusionArea area in exclusionAreas)
        {
            if(area.IsOnCap)
                continue;
            if(!breakPoints.Contains(area.Start_Angle))
                breakPoints.Add(area.Start_Angle);
            if(!breakPoints.Contains(area.End_Angle))
                breakPoints.Add(area.End_Angle);
        }
        
        breakPoints.Sort();

        float currentStart;
        float currentEnd;

        for(int i = 0; i < breakPoints.Count-1;i++)
        {
            currentStart = breakPoints[i];
            currentEnd = breakPoints[i+1];
            // Pieces starting below 0 are skipped; the 0 breakpoint still starts the first kept
            // piece.
            if(currentStart < 0)
                continue;
            // Only the lower half is spaced directly; the upper half is a mirror image built
            // below.
            if(currentStart>180)
                break;

            List<float> segment = FindEvenlySpacedValues(currentStart, currentEnd, floatAngles);
            for(int j = 0 ; j < segment.Count-1;j++)
            {
                if(segment[j]<= 180)
                    filledAngles.Add(segment[j]);
            }
        }


        // Each angle strictly between 0 and 180 is mirrored to 360 minus itself and appended in
        // ascending order. With no areas and 13 steps this yields 0 to 166.15 and 193.85 to
        // 332.31, 13 angles in all.
        List<float> newAngles = new List<float>();
        for(int i = 0; i < filledAngles.Count;i++)
        {
            if(filledAngles[i]>0 && filledAngles[i]<180)
            {
                newAngles.Add(360-filledAngles[i]);
            }
        }
        newAngles.Reverse();
        filledAngles.AddRange(newAngles);
        return filledAngles;
    }





    /// <summary>
    /// Splits the range into the fewest equal pieces no longer than sectionSize and returns both
    /// ends exactly. It assumes to is at least from, because the step is always added to from.
    /// </summary>
    private static List<float> FindEvenlySpacedValues(float from, float to, float sectionSize)
    {
        float range = Mathf.Abs(from - to);
        // Example: 0 to 10 with size 3 gives 4 pieces of 2.5, so 0, 2.5, 5, 7.5, 10. An empty
        // range gives a NaN step that is never used, and the result is [from, to].
        float numSections = Mathf.Ceil(range/sectionSize);
        float size = range/numSections;
        List<float> values = new List<float>();
        values.Add(from);
        for( int i = 1; i < numSections; i++)
        {
            values.Add(from+(i*size));
        }
        values.Add(to);
        return values;
    }
    

    /// <summary>
    /// The direction lies in the xy-plane and points along +y at angle 0. Its length comes from the
    /// cross-section curve at the z fraction, and then its y is scaled by vertScalar; e.g. scalar
    /// 0.5 and a curve value of 1 give (0, 0.5, 0) at angle 0.
    /// </summary>
    private static Vector3 GetDirection(float angle, float crossSectionAlpha, float vertScalar,  FO_CurveFunction_SurfaceOfRevolution crossSection)
    {
        Vector3 direction = (Quaternion.Euler(0, 0, angle)*Vector3.up).normalized;
        direction *= crossSection.Evaluate(crossSectionAlpha);
        direction = new Vector3(direction.x,direction.y*vertScalar,direction.z);
        return direction;
    }





    
}
