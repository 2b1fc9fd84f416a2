/*
 * Stores the state of one cell of a minable voxel grid and turns that state into mesh triangles.
 * Each cell links to its six face neighbours and has 48 vertex slots, eight per face, each keyed
 * by a primary, secondary and tertiary axis. Setting a neighbour writes it into the matching slot
 * keys, and RecalculateSubNeighbours works out the diagonal and opposite cells from those links.
 * InitializeNeighbours must run over the grid before InitializeVerts, which shares vertex objects
 * across each touching face; Update, GetTriangles and ResetMeshIndices need the slots
 * InitializeVerts fills, because every slot starts null. GetTriangles caches face, edge and corner
 * triangles per cell and appends them to a CX_MeshInfo, and the world voxel's destroy and damage
 * events unlink neighbours and raise the update and mass events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// The voxel data, from grid system, will set between them their neighbours.
/// In geometry, both localy and in global space,
/// it will store always the current neighbours it has.
/// </summary>
public class FO_MinableVoxelData
{
    /// <summary>
    /// All the possible positions for the verts.
    /// The outer corners, inner edges, and center corner.
    /// </summary>
    private Dictionary<FO_MinableVoxelIndex, FO_MinableVoxelVert> _verts;

    /// <summary>
    /// A vector contained within the voxel going towards the corner from the edge. It will be used to detect the neighbour shift.
    /// </summary>
    private Dictionary<FO_MinableVoxelIndex, FO_MinableVoxelIndex> _indices;
    
    /// <summary>
    /// Maps each face normal to the eight slot keys on that face, in order around the face. Every
    /// key has the normal as its primary axis. Entries 1-2, 3-4, 5-6 and 7-0 are pairs at the same
    /// face corner, with secondary and tertiary swapped. GetTrianglesForFace relies on this order:
    /// it builds a corner triangle from each pair and a central quad from the even entries. Looking
    /// these freshly built keys up in _verts depends on FO_MinableVoxelIndex comparing by value.
    /// </summary>
    private static readonly Dictionary<Vector3, List<FO_MinableVoxelIndex>> _orderedFaceVerts = new Dictionary<Vector3, List<FO_MinableVoxelIndex>>
    {
        { 
            Vector3.up, 
            new List<FO_MinableVoxelIndex>
            {
                new FO_MinableVoxelIndex(Vector3.up, Vector3.left, Vector3.back, FO_VoxelNeighbourDirection.Up, FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Back),
                new FO_MinableVoxelIndex(Vector3.up, Vector3.left, Vector3.forward, FO_VoxelNeighbourDirection.Up, FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Forward),
                new FO_MinableVoxelIndex(Vector3.up, Vector3.forward, Vector3.left, FO_VoxelNeighbourDirection.Up, FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Left),
                new FO_MinableVoxelIndex(Vector3.up, Vector3.forward, Vector3.right, FO_VoxelNeighbourDirection.Up, FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Right),
                new FO_MinableVoxelIndex(Vector3.up, Vector3.right, Vector3.forward, FO_VoxelNeighbourDirection.Up, FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Forward),
                new FO_MinableVoxelIndex(Vector3.up, Vector3.right, Vector3.back, FO_VoxelNeighbourDirection.Up, FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Back),
                new FO_MinableVoxelIndex(Vector3.up, Vector3.back, Vector3.right, FO_VoxelNeighbourDirection.Up, FO_VoxelNeighbourDirection.Back, FO_VoxelNeighbourDirection.Right),
                new FO_MinableVoxelIndex(Vector3.up, Vector3.back, Vector3.left, FO_VoxelNeighbourDirection.Up, FO_VoxelNeighbourDirection.Back, FO_VoxelNeighbourDirection.Left),
            }
        },
        { 
            Vector3.down,
            new List<FO_MinableVoxelIndex>
            {
                new FO_MinableVoxelIndex(Vector3.down, Vector3.back, Vector3.left, FO_VoxelNeighbourDirection.Down, FO_VoxelNeighbourDirection.Back, FO_VoxelNeighbourDirection.Left),
                new FO_MinableVoxelIndex(Vector3.down, Vector3.back, Vector3.right, FO_VoxelNeighbourDirection.Down, FO_VoxelNeighbourDirection.Back, FO_VoxelNeighbourDirection.Right),
                new FO_MinableVoxelIndex(Vector3.down, Vector3.right, Vector3.back, FO_VoxelNeighbourDirection.Down, FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Back),
                new FO_MinableVoxelIndex(Vector3.down, Vector3.right, Vector3.forward, FO_VoxelNeighbourDirection.Down, FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Forward),
                new FO_MinableVoxelIndex(Vector3.down, Vector3.forward, Vector3.right, FO_VoxelNeighbourDirection.Down, FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Right),
                new FO_MinableVoxelIndex(Vector3.down, Vector3.forward, Vector3.left, FO_VoxelNeighbourDirection.Down, FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Left),
                new FO_MinableVoxelIndex(Vector3.down, Vector3.left, Vector3.forward, FO_VoxelNeighbourDirection.Down, FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Forward),
                new FO_MinableVoxelIndex(Vector3.down, Vector3.left, Vector3.back, FO_VoxelNeighbourDirection.Down, FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Back),
            }
        },
        { 
            Vector3.left,
            new List<FO_MinableVoxelIndex>
            {
                new FO_MinableVoxelIndex(Vector3.left, Vector3.down, Vector3.back, FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Down, FO_VoxelNeighbourDirection.Back),
                new FO_MinableVoxelIndex(Vector3.left, Vector3.down, Vector3.forward, FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Down, FO_VoxelNeighbourDirection.Forward),
                new FO_MinableVoxelIndex(Vector3.left, Vector3.forward, Vector3.down, FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Down),
                new FO_MinableVoxelIndex(Vector3.left, Vector3.forward, Vector3.up, FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Up),
                new FO_MinableVoxelIndex(Vector3.left, Vector3.up, Vector3.forward, FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Up, FO_VoxelNeighbourDirection.Forward),
                new FO_MinableVoxelIndex(Vector3.left, Vector3.up, Vector3.back, FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Up, FO_VoxelNeighbourDirection.Back),
                new FO_MinableVoxelIndex(Vector3.left, Vector3.back, Vector3.up, FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Back, FO_VoxelNeighbourDirection.Up),
                new FO_MinableVoxelIndex(Vector3.left, Vector3.back, Vector3.down, FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Back, FO_VoxelNeighbourDirection.Down),
            }
        },
        { 
            Vector3.right,
            new List<FO_MinableVoxelIndex>
            {
                new FO_MinableVoxelIndex(Vector3.right, Vector3.back, Vector3.down, FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Back, FO_VoxelNeighbourDirection.Down),
                new FO_MinableVoxelIndex(Vector3.right, Vector3.back, Vector3.up, FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Back, FO_VoxelNeighbourDirection.Up),
                new FO_MinableVoxelIndex(Vector3.right, Vector3.up, Vector3.back, FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Up, FO_VoxelNeighbourDirection.Back),
                new FO_MinableVoxelIndex(Vector3.right, Vector3.up, Vector3.forward, FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Up, FO_VoxelNeighbourDirection.Forward),
                new FO_MinableVoxelIndex(Vector3.right, Vector3.forward, Vector3.up, FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Up),
                new FO_MinableVoxelIndex(Vector3.right, Vector3.forward, Vector3.down, FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Down),
                new FO_MinableVoxelIndex(Vector3.right, Vector3.down, Vector3.forward, FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Down, FO_VoxelNeighbourDirection.Forward),
                new FO_MinableVoxelIndex(Vector3.right, Vector3.down, Vector3.back, FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Down, FO_VoxelNeighbourDirection.Back),
            }
        },
        { 
            Vector3.forward,
            new List<FO_MinableVoxelIndex>
            {
                new FO_MinableVoxelIndex(Vector3.forward, Vector3.down, Vector3.left, FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Down, FO_VoxelNeighbourDirection.Left),
                new FO_MinableVoxelIndex(Vector3.forward, Vector3.down, Vector3.right, FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Down, FO_VoxelNeighbourDirection.Right),
                new FO_MinableVoxelIndex(Vector3.forward, Vector3.right, Vector3.down, FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Down),
                new FO_MinableVoxelIndex(Vector3.forward, Vector3.right, Vector3.up, FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Up),
                new FO_MinableVoxelIndex(Vector3.forward, Vector3.up, Vector3.right, FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Up, FO_VoxelNeighbourDirection.Right),
                new FO_MinableVoxelIndex(Vector3.forward, Vector3.up, Vector3.left, FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Up, FO_VoxelNeighbourDirection.Left),
                new FO_MinableVoxelIndex(Vector3.forward, Vector3.left, Vector3.up, FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Up),
                new FO_MinableVoxelIndex(Vector3.forward, Vector3.left, Vector3.down, FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Down),
            }
        },
        { 
            Vector3.back,
            new List<FO_MinableVoxelIndex>
            {
                new FO_MinableVoxelIndex(Vector3.back, Vector3.left, Vector3.down, FO_VoxelNeighbourDirection.Back, FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Down),
                new FO_MinableVoxelIndex(Vector3.back, Vector3.left, Vector3.up, FO_VoxelNeighbourDirection.Back, FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Up),
                new FO_MinableVoxelIndex(Vector3.back, Vector3.up, Vector3.left, FO_VoxelNeighbourDirection.Back, FO_VoxelNeighbourDirection.Up, FO_VoxelNeighbourDirection.Left),
                new FO_MinableVoxelIndex(Vector3.back, Vector3.up, Vector3.right, FO_VoxelNeighbourDirection.Back, FO_VoxelNeighbourDirection.Up, FO_VoxelNeighbourDirection.Right),
                new FO_MinableVoxelIndex(Vector3.back, Vector3.right, Vector3.up, FO_VoxelNeighbourDirection.Back, FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Up),
                new FO_MinableVoxelIndex(Vector3.back, Vector3.right, Vector3.down, FO_VoxelNeighbourDirection.Back, FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Down),
                new FO_MinableVoxelIndex(Vector3.back, Vector3.down, Vector3.right, FO_VoxelNeighbourDirection.Back, FO_VoxelNeighbourDirection.Down, FO_VoxelNeighbourDirection.Right),
                new FO_MinableVoxelIndex(Vector3.back, Vector3.down, Vector3.left, FO_VoxelNeighbourDirection.Back, FO_VoxelNeighbourDirection.Down, FO_VoxelNeighbourDirection.Left),
            }
        },
    };

    /// <summary>
    /// Twelve lists, one per cube edge, each with four slot keys. The first two lie on one face,
    /// with the other face's normal as secondary axis. The last two lie on the other face, with
    /// primary and secondary swapped, so the four verts form a quad that wraps around the edge.
    /// GetTrianglesForEdge splits each list into the triangles (0, 1, 2) and (2, 3, 0).
    /// </summary>
    private static readonly List<List<FO_MinableVoxelIndex>> _orderedEdgeVerts = new List<List<FO_MinableVoxelIndex>>
    {
        new List<FO_MinableVoxelIndex>
        {
            // This first list is the edge where the down and left faces meet. The tertiary axis
            // runs back to forward on the down face and forward to back on the left face, which
            // closes the quad.
            new FO_MinableVoxelIndex(Vector3.down, Vector3.left, Vector3.back, FO_VoxelNeighbourDirection.Down, FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Back),
            new FO_MinableVoxelIndex(Vector3.down, Vector3.left, Vector3.forward, FO_VoxelNeighbourDirection.Down, FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Forward),
            new FO_MinableVoxelIndex(Vector3.left, Vector3.down, Vector3.forward, FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Down, FO_VoxelNeighbourDirection.Forward),
            new FO_MinableVoxelIndex(Vector3.left, Vector3.down, Vector3.back, FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Down, FO_VoxelNeighbourDirection.Back),
        },
        new List<FO_MinableVoxelIndex>
        {
            new FO_MinableVoxelIndex(Vector3.down, Vector3.right, Vector3.forward, FO_VoxelNeighbourDirection.Down, FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Forward),
            new FO_MinableVoxelIndex(Vector3.down, Vector3.right, Vector3.back, FO_VoxelNeighbourDirection.Down, FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Back),
            new FO_MinableVoxelIndex(Vector3.right, Vector3.down, Vector3.back, FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Down, FO_VoxelNeighbourDirection.Back),
            new FO_MinableVoxelIndex(Vector3.right, Vector3.down, Vector3.forward, FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Down, FO_VoxelNeighbourDirection.Forward),
        },
        new List<FO_MinableVoxelIndex>
        {
            new FO_MinableVoxelIndex(Vector3.down, Vector3.forward, Vector3.left, FO_VoxelNeighbourDirection.Down, FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Left),
            new FO_MinableVoxelIndex(Vector3.down, Vector3.forward, Vector3.right, FO_VoxelNeighbourDirection.Down, FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Right),
            new FO_MinableVoxelIndex(Vector3.forward, Vector3.down, Vector3.right, FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Down, FO_VoxelNeighbourDirection.Right),
            new FO_MinableVoxelIndex(Vector3.forward, Vector3.down, Vector3.left, FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Down, FO_VoxelNeighbourDirection.Left),
        },
        new List<FO_MinableVoxelIndex>
        {
            new FO_MinableVoxelIndex(Vector3.down, Vector3.back, Vector3.right, FO_VoxelNeighbourDirection.Down, FO_VoxelNeighbourDirection.Back, FO_VoxelNeighbourDirection.Right),
            new FO_MinableVoxelIndex(Vector3.down, Vector3.back, Vector3.left, FO_VoxelNeighbourDirection.Down, FO_VoxelNeighbourDirection.Back, FO_VoxelNeighbourDirection.Left),
            new FO_MinableVoxelIndex(Vector3.back, Vector3.down, Vector3.left, FO_VoxelNeighbourDirection.Back, FO_VoxelNeighbourDirection.Down, FO_VoxelNeighbourDirection.Left),
            new FO_MinableVoxelIndex(Vector3.back, Vector3.down, Vector3.right, FO_VoxelNeighbourDirection.Back, FO_VoxelNeighbourDirection.Down, FO_VoxelNeighbourDirection.Right),
        },
        new List<FO_MinableVoxelIndex>
        {
            new FO_MinableVoxelIndex(Vector3.up, Vector3.left, Vector3.forward, FO_VoxelNeighbourDirection.Up, FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Forward),
            new FO_MinableVoxelIndex(Vector3.up, Vector3.left, Vector3.back, FO_VoxelNeighbourDirection.Up, FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Back),
            new FO_MinableVoxelIndex(Vector3.left, Vector3.up, Vector3.back, FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Up, FO_VoxelNeighbourDirection.Back),
            new FO_MinableVoxelIndex(Vector3.left, Vector3.up, Vector3.forward, FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Up, FO_VoxelNeighbourDirection.Forward),
        },
        new List<FO_MinableVoxelIndex>
        {
            new FO_MinableVoxelIndex(Vector3.up, Vector3.right, Vector3.back, FO_VoxelNeighbourDirection.Up, FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Back),
            new FO_MinableVoxelIndex(Vector3.up, Vector3.right, Vector3.forward, FO_VoxelNeighbourDirection.Up, FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Forward),
            new FO_MinableVoxelIndex(Vector3.right, Vector3.up, Vector3.forward, FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Up, FO_VoxelNeighbourDirection.Forward),
            new FO_MinableVoxelIndex(Vector3.right, Vector3.up, Vector3.back, FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Up, FO_VoxelNeighbourDirection.Back),
        },
        new List<FO_MinableVoxelIndex>
        {
            new FO_MinableVoxelIndex(Vector3.up, Vector3.forward, Vector3.right, FO_VoxelNeighbourDirection.Up, FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Right),
            new FO_MinableVoxelIndex(Vector3.up, Vector3.forward, Vector3.left, FO_VoxelNeighbourDirection.Up, FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Left),
            new FO_MinableVoxelIndex(Vector3.forward, Vector3.up, Vector3.left, FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Up, FO_VoxelNeighbourDirection.Left),
            new FO_MinableVoxelIndex(Vector3.forward, Vector3.up, Vector3.right, FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Up, FO_VoxelNeighbourDirection.Right),
        },
        new List<FO_MinableVoxelIndex>
        {
            new FO_MinableVoxelIndex(Vector3.up, Vector3.back, Vector3.left, FO_VoxelNeighbourDirection.Up, FO_VoxelNeighbourDirection.Back, FO_VoxelNeighbourDirection.Left),
            new FO_MinableVoxelIndex(Vector3.up, Vector3.back, Vector3.right, FO_VoxelNeighbourDirection.Up, FO_VoxelNeighbourDirection.Back, FO_VoxelNeighbourDirection.Right),
            new FO_MinableVoxelIndex(Vector3.back, Vector3.up, Vector3.right, FO_VoxelNeighbourDirection.Back, FO_VoxelNeighbourDirection.Up, FO_VoxelNeighbourDirection.Right),
            new FO_MinableVoxelIndex(Vector3.back, Vector3.up, Vector3.left, FO_VoxelNeighbourDirection.Back, FO_VoxelNeighbourDirection.Up, FO_VoxelNeighbourDirection.Left),
        },
        new List<FO_MinableVoxelIndex>
        {
            new FO_MinableVoxelIndex(Vector3.forward, Vector3.left, Vector3.down, FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Down),
            new FO_MinableVoxelIndex(Vector3.forward, Vector3.left, Vector3.up, FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Up),
            new FO_MinableVoxelIndex(Vector3.left, Vector3.forward, Vector3.up, FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Up),
            new FO_MinableVoxelIndex(Vector3.left, Vector3.forward, Vector3.down, FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Down),
        },
        new List<FO_MinableVoxelIndex>
        {
            new FO_MinableVoxelIndex(Vector3.forward, Vector3.right, Vector3.up, FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Up),
            new FO_MinableVoxelIndex(Vector3.forward, Vector3.right, Vector3.down, FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Down),
            new FO_MinableVoxelIndex(Vector3.right, Vector3.forward, Vector3.down, FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Down),
            new FO_MinableVoxelIndex(Vector3.right, Vector3.forward, Vector3.up, FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Up),
        },
        new List<FO_MinableVoxelIndex>
        {
            new FO_MinableVoxelIndex(Vector3.back, Vector3.left, Vector3.up, FO_VoxelNeighbourDirection.Back, FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Up),
            new FO_MinableVoxelIndex(Vector3.back, Vector3.left, Vector3.down, FO_VoxelNeighbourDirection.Back, FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Down),
            new FO_MinableVoxelIndex(Vector3.left, Vector3.back, Vector3.down, FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Back, FO_VoxelNeighbourDirection.Down),
            new FO_MinableVoxelIndex(Vector3.left, Vector3.back, Vector3.up, FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Back, FO_VoxelNeighbourDirection.Up),
        },
        new List<FO_MinableVoxelIndex>
        {
            new FO_MinableVoxelIndex(Vector3.back, Vector3.right, Vector3.down, FO_VoxelNeighbourDirection.Back, FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Down),
            new FO_MinableVoxelIndex(Vector3.back, Vector3.right, Vector3.up, FO_VoxelNeighbourDirection.Back, FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Up),
            new FO_MinableVoxelIndex(Vector3.right, Vector3.back, Vector3.up, FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Back, FO_VoxelNeighbourDirection.Up),
            new FO_MinableVoxelIndex(Vector3.right, Vector3.back, Vector3.down, FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Back, FO_VoxelNeighbourDirection.Down),
        },
    };

    /// <summary>
    /// Eight lists, one per cube corner, each holding all six orderings of the three axes that meet
    /// there. Consecutive entries differ by one swap, and the last entry is one swap from the
    /// first, so they form a closed ring. GetTrianglesForCorner takes the six verts, merges
    /// near-duplicates and fans what is left into at most four triangles.
    /// </summary>
    private static readonly List<List<FO_MinableVoxelIndex>> _orderedCornerVerts = new List<List<FO_MinableVoxelIndex>> ()
    {
        new List<FO_MinableVoxelIndex>
        {
            // This first list is the left-back-down corner. Every vert in it lies at that corner
            // whenever all the surrounding cells exist and every distance is 0.5.
            new FO_MinableVoxelIndex(Vector3.left, Vector3.back, Vector3.down, FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Back, FO_VoxelNeighbourDirection.Down),
            new FO_MinableVoxelIndex(Vector3.left, Vector3.down, Vector3.back, FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Down, FO_VoxelNeighbourDirection.Back),
            new FO_MinableVoxelIndex(Vector3.down, Vector3.left, Vector3.back, FO_VoxelNeighbourDirection.Down, FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Back),
            new FO_MinableVoxelIndex(Vector3.down, Vector3.back, Vector3.left, FO_VoxelNeighbourDirection.Down, FO_VoxelNeighbourDirection.Back, FO_VoxelNeighbourDirection.Left),
            new FO_MinableVoxelIndex(Vector3.back, Vector3.down, Vector3.left, FO_VoxelNeighbourDirection.Back, FO_VoxelNeighbourDirection.Down, FO_VoxelNeighbourDirection.Left),
            new FO_MinableVoxelIndex(Vector3.back, Vector3.left, Vector3.down, FO_VoxelNeighbourDirection.Back, FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Down),
        },
        new List<FO_MinableVoxelIndex>
        {
            new FO_MinableVoxelIndex(Vector3.down, Vector3.back, Vector3.right, FO_VoxelNeighbourDirection.Down, FO_VoxelNeighbourDirection.Back, FO_VoxelNeighbourDirection.Right),
            new FO_MinableVoxelIndex(Vector3.down, Vector3.right, Vector3.back, FO_VoxelNeighbourDirection.Down, FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Back),
            new FO_MinableVoxelIndex(Vector3.right, Vector3.down, Vector3.back, FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Down, FO_VoxelNeighbourDirection.Back),
            new FO_MinableVoxelIndex(Vector3.right, Vector3.back, Vector3.down, FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Back, FO_VoxelNeighbourDirection.Down),
            new FO_MinableVoxelIndex(Vector3.back, Vector3.right, Vector3.down, FO_VoxelNeighbourDirection.Back, FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Down),
            new FO_MinableVoxelIndex(Vector3.back, Vector3.down, Vector3.right, FO_VoxelNeighbourDirection.Back, FO_VoxelNeighbourDirection.Down, FO_VoxelNeighbourDirection.Right),
        },
        new List<FO_MinableVoxelIndex>
        {
            new FO_MinableVoxelIndex(Vector3.forward, Vector3.down, Vector3.right, FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Down, FO_VoxelNeighbourDirection.Right),
            new FO_MinableVoxelIndex(Vector3.forward, Vector3.right, Vector3.down, FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Down),
            new FO_MinableVoxelIndex(Vector3.right, Vector3.forward, Vector3.down, FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Down),
            new FO_MinableVoxelIndex(Vector3.right, Vector3.down, Vector3.forward, FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Down, FO_VoxelNeighbourDirection.Forward),
            new FO_MinableVoxelIndex(Vector3.down, Vector3.right, Vector3.forward, FO_VoxelNeighbourDirection.Down, FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Forward),
            new FO_MinableVoxelIndex(Vector3.down, Vector3.forward, Vector3.right, FO_VoxelNeighbourDirection.Down, FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Right),
        },
        new List<FO_MinableVoxelIndex>
        {
            new FO_MinableVoxelIndex(Vector3.forward, Vector3.left, Vector3.down, FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Down),
            new FO_MinableVoxelIndex(Vector3.forward, Vector3.down, Vector3.left, FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Down, FO_VoxelNeighbourDirection.Left),
            new FO_MinableVoxelIndex(Vector3.down, Vector3.forward, Vector3.left, FO_VoxelNeighbourDirection.Down, FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Left),
            new FO_MinableVoxelIndex(Vector3.down, Vector3.left, Vector3.forward, FO_VoxelNeighbourDirection.Down, FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Forward),
            new FO_MinableVoxelIndex(Vector3.left, Vector3.down, Vector3.forward, FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Down, FO_VoxelNeighbourDirection.Forward),
            new FO_MinableVoxelIndex(Vector3.left, Vector3.forward, Vector3.down, FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Down),
        },
        new List<FO_MinableVoxelIndex>
        {
            new FO_MinableVoxelIndex(Vector3.up, Vector3.back, Vector3.left, FO_VoxelNeighbourDirection.Up, FO_VoxelNeighbourDirection.Back, FO_VoxelNeighbourDirection.Left),
            new FO_MinableVoxelIndex(Vector3.up, Vector3.left, Vector3.back, FO_VoxelNeighbourDirection.Up, FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Back),
            new FO_MinableVoxelIndex(Vector3.left, Vector3.up, Vector3.back, FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Up, FO_VoxelNeighbourDirection.Back),
            new FO_MinableVoxelIndex(Vector3.left, Vector3.back, Vector3.up, FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Back, FO_VoxelNeighbourDirection.Up),
            new FO_MinableVoxelIndex(Vector3.back, Vector3.left, Vector3.up, FO_VoxelNeighbourDirection.Back, FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Up),
            new FO_MinableVoxelIndex(Vector3.back, Vector3.up, Vector3.left, FO_VoxelNeighbourDirection.Back, FO_VoxelNeighbourDirection.Up, FO_VoxelNeighbourDirection.Left),
        },
        new List<FO_MinableVoxelIndex>
        {
            new FO_MinableVoxelIndex(Vector3.back, Vector3.up, Vector3.right, FO_VoxelNeighbourDirection.Back, FO_VoxelNeighbourDirection.Up, FO_VoxelNeighbourDirection.Right),
            new FO_MinableVoxelIndex(Vector3.back, Vector3.right, Vector3.up, FO_VoxelNeighbourDirection.Back, FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Up),
            new FO_MinableVoxelIndex(Vector3.right, Vector3.back, Vector3.up, FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Back, FO_VoxelNeighbourDirection.Up),
            new FO_MinableVoxelIndex(Vector3.right, Vector3.up, Vector3.back, FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Up, FO_VoxelNeighbourDirection.Back),
            new FO_MinableVoxelIndex(Vector3.up, Vector3.right, Vector3.back, FO_VoxelNeighbourDirection.Up, FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Back),
            new FO_MinableVoxelIndex(Vector3.up, Vector3.back, Vector3.right, FO_VoxelNeighbourDirection.Up, FO_VoxelNeighbourDirection.Back, FO_VoxelNeighbourDirection.Right),
        },
        new List<FO_MinableVoxelIndex>
        {
            new FO_MinableVoxelIndex(Vector3.up, Vector3.forward, Vector3.right, FO_VoxelNeighbourDirection.Up, FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Right),
            new FO_MinableVoxelIndex(Vector3.up, Vector3.right, Vector3.forward, FO_VoxelNeighbourDirection.Up, FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Forward),
            new FO_MinableVoxelIndex(Vector3.right, Vector3.up, Vector3.forward, FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Up, FO_VoxelNeighbourDirection.Forward),
            new FO_MinableVoxelIndex(Vector3.right, Vector3.forward, Vector3.up, FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Up),
            new FO_MinableVoxelIndex(Vector3.forward, Vector3.right, Vector3.up, FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Up),
            new FO_MinableVoxelIndex(Vector3.forward, Vector3.up, Vector3.right, FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Up, FO_VoxelNeighbourDirection.Right),
        },
        new List<FO_MinableVoxelIndex>
        {
            new FO_MinableVoxelIndex(Vector3.forward, Vector3.up, Vector3.left, FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Up, FO_VoxelNeighbourDirection.Left),
            new FO_MinableVoxelIndex(Vector3.forward, Vector3.left, Vector3.up, FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Up),
            new FO_MinableVoxelIndex(Vector3.left, Vector3.forward, Vector3.up, FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Up),
            new FO_MinableVoxelIndex(Vector3.left, Vector3.up, Vector3.forward, FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Up, FO_VoxelNeighbourDirection.Forward),
            new FO_MinableVoxelIndex(Vector3.up, Vector3.left, Vector3.forward, FO_VoxelNeighbourDirection.Up, FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Forward),
            new FO_MinableVoxelIndex(Vector3.up, Vector3.forward, Vector3.left, FO_VoxelNeighbourDirection.Up, FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Left),
        },
    };

    /// <summary>
    /// The current world voxel that was spawned for this grid cell
    /// </summary>
    public FO_MinableVoxel WorldVoxel;
    
    /// <summary>
    /// The voxel type of this cell in the grid
    /// </summary>
    public FO_MinableVoxelType VoxelType;
    
    /// <summary>
    /// The current index for this voxel data within the grid
    /// </summary>
    public CX_GridIndex GridIndex;

    /// <summary>
    /// Fires when the voxel is to be destroyed 
    /// </summary>
    public Action<FO_MinableVoxelData> OnDestroyVoxel;
    
    /// <summary>
    /// Fires when the voxel wants an update
    /// </summary>
    public Action<FO_MinableVoxelData> OnRequestUpdate;
    
    /// <summary>
    /// Fires when the voxel has been destroyed or damaged
    /// </summary>
    public Action<float> OnMassLost;
    
    /// <summary>
    /// Local position of the world voxel plus WeightedOffset. The constructor sets it to the plain
    /// local position. UpdateWeightedPosition rewrites it only when it also accepts a new offset,
    /// so the two always change together.
    /// </summary>
    public Vector3 WeightedPosition = Vector3.zero;
    
    /// <summary>
    /// A weighted position, based on how many neighbours it has
    /// </summary>
    public Vector3 WeightedOffset = Vector3.zero;
    
    /// <summary>
    /// Cached triangles for the main submesh, stored as a flat list with three verts per triangle.
    /// The entries are shared vertex objects, so one vert can appear in many triangles and in the
    /// lists of neighbouring voxels. GetTriangles refills the list only when it is empty, and
    /// Update empties it so the next GetTriangles rebuilds from the moved verts.
    /// </summary>
    private List<FO_MinableVoxelVert> _localTriangles = new List<FO_MinableVoxelVert>();
    /// <summary>
    /// Cached triangles for submesh 1, three verts each. They come from edges of non-Earth voxels
    /// and from corners that touch another voxel type.
    /// </summary>
    private List<FO_MinableVoxelVert> _localSecondaryTriangles = new List<FO_MinableVoxelVert>();
    /// <summary>
    /// One UV per entry of _localSecondaryTriangles, matched by position, so both lists must grow
    /// together. Only x is set, by CalcSecondaryUV. Update does not clear this list; GetTriangles
    /// clears it when it rebuilds.
    /// </summary>
    private List<Vector2> _localSecondaryTriangleUVs = new List<Vector2>();

    /// <summary>
    /// Face neighbour links. Null means no cell on that side, either because the grid has none at
    /// that index or because OnDestroy of that neighbour cleared the link. The properties below
    /// wrap these fields.
    /// </summary>
    private FO_MinableVoxelData _up;
    private FO_MinableVoxelData _down;
    private FO_MinableVoxelData _left;
    private FO_MinableVoxelData _right;
    private FO_MinableVoxelData _forward;

    /// <summary>
    /// Up is the cell at y + 1 in AssignNeighbours. The setter also writes the new value into each
    /// slot key that has Up as one of its three directions. It does not set the reverse link on the
    /// other cell, and it does not refresh diagonal or opposite neighbours; AssignNeighbours,
    /// OnDestroy and RecalculateSubNeighbours handle those.
    /// </summary>
    public FO_MinableVoxelData Up
    {
        get => _up;
        set
        {
            _up = value;
            SetNeighboursInDirection(this, FO_VoxelNeighbourDirection.Up, _up);
        }
    }

    /// <summary>
    /// Down is the cell at y - 1. Like every link setter, assigning it updates only this voxel's
    /// slot keys.
    /// </summary>
    public FO_MinableVoxelData Down
    {
        get => _down;
        set
        {
            _down = value;
            SetNeighboursInDirection(this, FO_VoxelNeighbourDirection.Down, _down);
        }
    }

    /// <summary>
    /// Left is the cell at x - 1 in AssignNeighbours. GetOppositeDirection pairs it with Right.
    /// </summary>
    public FO_MinableVoxelData Left
    {
        get => _left;
        set
        {
            _left = value;
            SetNeighboursInDirection(this, FO_VoxelNeighbourDirection.Left, _left);
        }
    }

    /// <summary>
    /// Right is the cell at x + 1 in AssignNeighbours. A present Right link adds +0.25 on x in
    /// UpdateWeightedPosition.
    /// </summary>
    public FO_MinableVoxelData Right
    {
        get => _right;
        set
        {
            _right = value;
            SetNeighboursInDirection(this, FO_VoxelNeighbourDirection.Right, _right);
        }
    }

    /// <summary>
    /// Forward is the cell at z + 1 in AssignNeighbours. A present Forward link adds +0.25 on z in
    /// UpdateWeightedPosition.
    /// </summary>
    public FO_MinableVoxelData Forward
    {
        get => _forward;
        set
        {
            _forward = value;
            SetNeighboursInDirection(this, FO_VoxelNeighbourDirection.Forward, _forward);
        }
    }

    private FO_MinableVoxelData _back;

    /// <summary>
    /// Back is the cell at z - 1 in AssignNeighbours. Setting it to null, as OnDestroy does on the
    /// forward neighbour, also nulls every Back slot reference on this voxel.
    /// </summary>
    public FO_MinableVoxelData Back
    {
        get => _back;
        set
        {
            _back = value;
            SetNeighboursInDirection(this, FO_VoxelNeighbourDirection.Back, _back);
        }
    }

    /// <summary>
    /// Creates the 48 vertex slots, all holding null until InitializeVerts shares or creates the
    /// vert objects. It subscribes this instance to the world voxel's destroy and damage events, so
    /// worldVoxel must not be null. WeightedOffset starts at zero, which lets the first
    /// UpdateWeightedPosition call always accept its offset.
    /// </summary>
    public FO_MinableVoxelData(CX_GridIndex index, FO_MinableVoxel worldVoxel, FO_MinableVoxelType voxelType)
    {
        // Each face gets eight keys: two per face corner, one with (secondary, tertiary) and one
        // with them swapped. For the left face that gives up-back, up-forward, down-back,
        // down-forward, forward-down, forward-up, back-down and back-up. The keys cover the same
        // eight entries per face as _orderedFaceVerts, only in a different order.
        _verts = new Dictionary<FO_MinableVoxelIndex, FO_MinableVoxelVert>
        {
            {
                new FO_MinableVoxelIndex(Vector3.left, Vector3.up, Vector3.back,
                    FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Up, FO_VoxelNeighbourDirection.Back),
                null
            },
            {
                new FO_MinableVoxelIndex(Vector3.left, Vector3.up, Vector3.forward,
                    FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Up, FO_VoxelNeighbourDirection.Forward),
                null
            },
            {
                new FO_MinableVoxelIndex(Vector3.left, Vector3.down, Vector3.back,
                    FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Down, FO_VoxelNeighbourDirection.Back),
                null
            },
            {
                new FO_MinableVoxelIndex(Vector3.left, Vector3.down, Vector3.forward,
                    FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Down, FO_VoxelNeighbourDirection.Forward),
                null
            },
            {
                new FO_MinableVoxelIndex(Vector3.left, Vector3.forward, Vector3.down,
                    FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Down),
                null
            },
            {
                new FO_MinableVoxelIndex(Vector3.left, Vector3.forward, Vector3.up,
                    FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Up),
                null
            },
            {
                new FO_MinableVoxelIndex(Vector3.left, Vector3.back, Vector3.down,
                    FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Back, FO_VoxelNeighbourDirection.Down),
                null
            },
            {
                new FO_MinableVoxelIndex(Vector3.left, Vector3.back, Vector3.up, FO_VoxelNeighbourDirection.Left,
                    FO_VoxelNeighbourDirection.Back, FO_VoxelNeighbourDirection.Up), null
            },

            {
                new FO_MinableVoxelIndex(Vector3.right, Vector3.up, Vector3.back,
                    FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Up, FO_VoxelNeighbourDirection.Back),
                null
            },
            {
                new FO_MinableVoxelIndex(Vector3.right, Vector3.up, Vector3.forward,
                    FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Up, FO_VoxelNeighbourDirection.Forward),
                null
            },
            {
                new FO_MinableVoxelIndex(Vector3.right, Vector3.down, Vector3.back,
                    FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Down, FO_VoxelNeighbourDirection.Back),
                null
            },
            {
                new FO_MinableVoxelIndex(Vector3.right, Vector3.down, Vector3.forward,
                    FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Down, FO_VoxelNeighbourDirection.Forward),
                null
            },
            {
                new FO_MinableVoxelIndex(Vector3.right, Vector3.forward, Vector3.down,
                    FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Down),
                null
            },
            {
                new FO_MinableVoxelIndex(Vector3.right, Vector3.forward, Vector3.up,
                    FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Up),
                null
            },
            {
                new FO_MinableVoxelIndex(Vector3.right, Vector3.back, Vector3.down,
                    FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Back, FO_VoxelNeighbourDirection.Down),
                null
            },
            {
                new FO_MinableVoxelIndex(Vector3.right, Vector3.back, Vector3.up,
                    FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Back, FO_VoxelNeighbourDirection.Up),
                null
            },

            {
                new FO_MinableVoxelIndex(Vector3.up, Vector3.left, Vector3.back, FO_VoxelNeighbourDirection.Up,
                    FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Back), null
            },
            {
                new FO_MinableVoxelIndex(Vector3.up, Vector3.left, Vector3.forward,
                    FO_VoxelNeighbourDirection.Up, FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Forward),
                null
            },
            {
                new FO_MinableVoxelIndex(Vector3.up, Vector3.right, Vector3.back,
                    FO_VoxelNeighbourDirection.Up, FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Back),
                null
            },
            {
                new FO_MinableVoxelIndex(Vector3.up, Vector3.right, Vector3.forward,
                    FO_VoxelNeighbourDirection.Up, FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Forward),
                null
            },
            {
                new FO_MinableVoxelIndex(Vector3.up, Vector3.back, Vector3.left, FO_VoxelNeighbourDirection.Up,
                    FO_VoxelNeighbourDirection.Back, FO_VoxelNeighbourDirection.Left), null
            },
            {
                new FO_MinableVoxelIndex(Vector3.up, Vector3.back, Vector3.right, FO_VoxelNeighbourDirection.Up,
                    FO_VoxelNeighbourDirection.Back, FO_VoxelNeighbourDirection.Right), null
            },
            {
                new FO_MinableVoxelIndex(Vector3.up, Vector3.forward, Vector3.left, FO_VoxelNeighbourDirection.Up,
                    FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Left), null
            },
            {
                new FO_MinableVoxelIndex(Vector3.up, Vector3.forward, Vector3.right, FO_VoxelNeighbourDirection.Up,
                    FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Right), null
            },

            {
                new FO_MinableVoxelIndex(Vector3.down, Vector3.left, Vector3.back, FO_VoxelNeighbourDirection.Down,
                    FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Back), null
            },
            {
                new FO_MinableVoxelIndex(Vector3.down, Vector3.left, Vector3.forward,
                    FO_VoxelNeighbourDirection.Down, FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Forward),
                null
            },
            {
                new FO_MinableVoxelIndex(Vector3.down, Vector3.right, Vector3.back,
                    FO_VoxelNeighbourDirection.Down, FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Back),
                null
            },
            {
                new FO_MinableVoxelIndex(Vector3.down, Vector3.right, Vector3.forward,
                    FO_VoxelNeighbourDirection.Down, FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Forward),
                null
            },
            {
                new FO_MinableVoxelIndex(Vector3.down, Vector3.back, Vector3.left, FO_VoxelNeighbourDirection.Down,
                    FO_VoxelNeighbourDirection.Back, FO_VoxelNeighbourDirection.Left), null
            },
            {
                new FO_MinableVoxelIndex(Vector3.down, Vector3.back, Vector3.right, FO_VoxelNeighbourDirection.Down,
                    FO_VoxelNeighbourDirection.Back, FO_VoxelNeighbourDirection.Right), null
            },
            {
                new FO_MinableVoxelIndex(Vector3.down, Vector3.forward, Vector3.left,
                    FO_VoxelNeighbourDirection.Down, FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Left),
                null
            },
            {
                new FO_MinableVoxelIndex(Vector3.down, Vector3.forward, Vector3.right,
                    FO_VoxelNeighbourDirection.Down, FO_VoxelNeighbourDirection.Forward,
                    FO_VoxelNeighbourDirection.Right), null
            },

            {
                new FO_MinableVoxelIndex(Vector3.back, Vector3.left, Vector3.up, FO_VoxelNeighbourDirection.Back,
                    FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Up), null
            },
            {
                new FO_MinableVoxelIndex(Vector3.back, Vector3.left, Vector3.down,
                    FO_VoxelNeighbourDirection.Back, FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Down),
                null
            },
            {
                new FO_MinableVoxelIndex(Vector3.back, Vector3.right, Vector3.up, FO_VoxelNeighbourDirection.Back,
                    FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Up), null
            },
            {
                new FO_MinableVoxelIndex(Vector3.back, Vector3.right, Vector3.down,
                    FO_VoxelNeighbourDirection.Back, FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Down),
                null
            },
            {
                new FO_MinableVoxelIndex(Vector3.back, Vector3.up, Vector3.left, FO_VoxelNeighbourDirection.Back,
                    FO_VoxelNeighbourDirection.Up, FO_VoxelNeighbourDirection.Left), null
            },
            {
                new FO_MinableVoxelIndex(Vector3.back, Vector3.up, Vector3.right, FO_VoxelNeighbourDirection.Back,
                    FO_VoxelNeighbourDirection.Up, FO_VoxelNeighbourDirection.Right), null
            },
            {
                new FO_MinableVoxelIndex(Vector3.back, Vector3.down, Vector3.left,
                    FO_VoxelNeighbourDirection.Back, FO_VoxelNeighbourDirection.Down, FO_VoxelNeighbourDirection.Left),
                null
            },
            {
                new FO_MinableVoxelIndex(Vector3.back, Vector3.down, Vector3.right,
                    FO_VoxelNeighbourDirection.Back, FO_VoxelNeighbourDirection.Down,
                    FO_VoxelNeighbourDirection.Right), null
            },

            {
                new FO_MinableVoxelIndex(Vector3.forward, Vector3.left, Vector3.up,
                    FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Left, FO_VoxelNeighbourDirection.Up),
                null
            },
            {
                new FO_MinableVoxelIndex(Vector3.forward, Vector3.left, Vector3.down,
                    FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Left,
                    FO_VoxelNeighbourDirection.Down), null
            },
            {
                new FO_MinableVoxelIndex(Vector3.forward, Vector3.right, Vector3.up,
                    FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Up),
                null
            },
            {
                new FO_MinableVoxelIndex(Vector3.forward, Vector3.right, Vector3.down,
                    FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Right,
                    FO_VoxelNeighbourDirection.Down), null
            },
            {
                new FO_MinableVoxelIndex(Vector3.forward, Vector3.up, Vector3.left, FO_VoxelNeighbourDirection.Forward,
                    FO_VoxelNeighbourDirection.Up, FO_VoxelNeighbourDirection.Left), null
            },
            {
                new FO_MinableVoxelIndex(Vector3.forward, Vector3.up, Vector3.right, FO_VoxelNeighbourDirection.Forward,
                    FO_VoxelNeighbourDirection.Up, FO_VoxelNeighbourDirection.Right), null
            },
            {
                new FO_MinableVoxelIndex(Vector3.forward, Vector3.down, Vector3.left,
                    FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Down,
                    FO_VoxelNeighbourDirection.Left), null
            },
            {
                new FO_MinableVoxelIndex(Vector3.forward, Vector3.down, Vector3.right,
                    FO_VoxelNeighbourDirection.Forward, FO_VoxelNeighbourDirection.Down,
                    FO_VoxelNeighbourDirection.Right), null
            },
        };
        
        // build index tables
        _indices = new Dictionary<FO_MinableVoxelIndex, FO_MinableVoxelIndex>();
        
        // These fields must be set before the subscription and position read below, because both
        // go through WorldVoxel.
        WorldVoxel = worldVoxel;
        VoxelType = voxelType;
        GridIndex = index;

        // From here on, the world voxel's destroy and damage events call OnDestroy and OnDamaged
        // on this instance.
        WorldVoxel.OnDestroy += OnDestroy;
        WorldVoxel.OnDamaged += OnDamaged;
        
        WeightedPosition = WorldVoxel.transform.localPosition;

        // _indices maps each key to itself. A lookup with a key freshly built in a static table
        // therefore returns this voxel's own key instance. That instance carries the neighbour
        // fields filled in by the setters and by RecalculateSubNeighbours, and the corner and edge
        // code reads neighbours through it.
        foreach (var kvp in _verts)
        {
            _indices.Add(kvp.Key, kvp.Key);
        }
    }

    /// <summary>
    /// Draws rays for just two of the 48 slots: those with primary axis left and tertiary axis
    /// forward, which are (Left, Up, Forward) and (Left, Down, Forward). For each slot, one ray is
    /// drawn per diagonal or opposite neighbour that is set, pointing along that diagonal.
    /// </summary>
    internal static void DrawDebug(FO_MinableVoxelData voxel)
    {
        foreach (var kvp in voxel._verts)
        {
            if (kvp.Key.Primary.x >= 0f)
            {
                continue;
            }

            if (kvp.Key.Tertiary.z <= 0f)
            {
                continue;
            }

            var pos = voxel.WorldVoxel.transform.position;

            // The three unit axes add up to the direction of the cube corner. For (Left, Up,
            // Forward) that is (-1, 1, 1), so the ray starts at the centre plus (-0.4, 0.4, 0.4).
            pos += 0.4f * (kvp.Key.Primary + kvp.Key.Secondary + kvp.Key.Tertiary);

            if (kvp.Key.SecondaryPrimaryNeighbour != null)
            {
                Debug.DrawRay(pos, kvp.Key.Secondary + kvp.Key.Primary);
            }

            if (kvp.Key.TertiaryPrimaryNeighbour != null)
            {
                Debug.DrawRay(pos, kvp.Key.Tertiary + kvp.Key.Primary);
            }

            if (kvp.Key.TertiarySecondaryNeighbour != null)
            {
                Debug.DrawRay(pos, kvp.Key.Tertiary + kvp.Key.Secondary);
            }

            if (kvp.Key.OppositeNeighbour != null)
            {
                Debug.DrawRay(pos, kvp.Key.Primary + kvp.Key.Secondary + kvp.Key.Tertiary);
            }
        }
    }

    /// <summary>
    /// Must run before InitializeVerts. FindPairedVert reads the primary neighbour from each slot
    /// key, and the slot keys only get their neighbours when the link setters run during this call.
    /// </summary>
    public static void InitializeNeighbours(FO_MinableVoxelData voxel, CX_GridIndex index,
        Dictionary<CX_GridIndex, FO_MinableVoxelData> grid)
    {
        AssignNeighbours(voxel, index, grid);
    }

    /// <summary>
    /// For each empty slot, reuses the vert that the primary neighbour holds in the mirrored slot
    /// of the shared face, or creates a new one if there is none. As a result, two touching voxels
    /// end up holding the same vertex object for each point of their common face. Each slot's
    /// direct, diagonal and opposite neighbours are also refreshed from the current links.
    /// </summary>
    public static void InitializeVerts(FO_MinableVoxelData voxel,
        Dictionary<CX_GridIndex, FO_MinableVoxelData> grid)
    {
        FO_MinableVoxelVert other = null;
        
        // Replacements are collected here and written after the loop. Assigning into _verts while
        // enumerating it would make the enumerator throw InvalidOperationException.
        Dictionary<FO_MinableVoxelIndex, FO_MinableVoxelVert> changedVerts = new Dictionary<FO_MinableVoxelIndex, FO_MinableVoxelVert>();
        
        foreach (var item in voxel._verts)
        {
            // if there is no local Vert...
            if (item.Value == null)
            {
                // If the neighbour has not initialized yet, its mirrored slot is still null and a
                // new vert is made here. When the neighbour initializes later, it finds this vert
                // and reuses it.
                other = FindPairedVert(voxel, item.Key);

                // if we found a different vert, assign it
                if (other != null)
                {
                    changedVerts.Add(item.Key, other);
                }
                else
                {
                    // no vert has been assigned, gen a new one
                    changedVerts.Add(item.Key, new FO_MinableVoxelVert());
                }
            }

            // also make sure to update the neighbours in direction for the verts
            AssignVertNeighbours(voxel, item.Key);
        }

        foreach (var vert in changedVerts)
        {
            voxel._verts[vert.Key] = vert.Value;
        }
    }
    
    /// <summary>
    /// Fills only the directions that are still null. It looks up the adjacent index and, when a
    /// cell is found, sets that cell's reverse link too, so voxels added in any order end up linked
    /// both ways. It then counts all six links to choose a health value and the outer flag.
    /// </summary>
    private static void AssignNeighbours(FO_MinableVoxelData voxel, 
        CX_GridIndex index, 
        Dictionary<CX_GridIndex, FO_MinableVoxelData> grid)
    {
        if (voxel.Up == null)
        {
            // Assigning the property runs its setter and updates this voxel's slot keys. The
            // reverse assignment on the found cell updates that cell's slot keys.
            voxel.Up = GetVoxel(new CX_GridIndex(index.x, index.y + 1, index.z), grid);

            if (voxel.Up != null)
            {
                voxel.Up.Down = voxel;
            }
        }

        if (voxel.Down == null)
        {
            voxel.Down = GetVoxel(new CX_GridIndex(index.x, index.y - 1, index.z), grid);

            if (voxel.Down != null)
            {
                voxel.Down.Up = voxel;
            }
        }

        if (voxel.Left == null)
        {
            voxel.Left = GetVoxel(new CX_GridIndex(index.x - 1, index.y, index.z), grid);

            if (voxel.Left != null)
            {
                voxel.Left.Right = voxel;
            }
        }

        if (voxel.Right == null)
        {
            voxel.Right = GetVoxel(new CX_GridIndex(index.x + 1, index.y, index.z), grid);

            if (voxel.Right != null)
            {
                voxel.Right.Left = voxel;
            }
        }

        if (voxel.Forward == null)
        {
            voxel.Forward = GetVoxel(new CX_GridIndex(index.x, index.y, index.z + 1), grid);

            if (voxel.Forward != null)
            {
                voxel.Forward.Back = voxel;
            }
        }

        if (voxel.Back == null)
        {
            voxel.Back = GetVoxel(new CX_GridIndex(index.x, index.y, index.z - 1), grid);

            if (voxel.Back != null)
            {
                voxel.Back.Forward = voxel;
            }
        }

        // The count is taken after linking, so it includes cells found just now as well as links
        // set earlier by other voxels' calls.
        int count = 0;

        if (voxel.Up != null)
        {
            count++;
        }

        if (voxel.Down != null)
        {
            count++;
        }

        if (voxel.Left != null)
        {
            count++;
        }

        if (voxel.Right != null)
        {
            count++;
        }

        if (voxel.Forward != null)
        {
            count++;
        }

        if (voxel.Back != null)
        {
            count++;
        }

        // Exactly one neighbour sets health to zero. Any other count below six, including zero,
        // gets random health and is marked outer. A non-Earth cell with all six neighbours gets
        // the same treatment. Only a fully enclosed Earth cell keeps the health and flag it
        // already had.
        if (count == 1)
        {
            voxel.WorldVoxel.NormalizedHealth = 0f;
        }
        else if (count < 6 || voxel.VoxelType != FO_MinableVoxelType.Earth)
        {
            voxel.WorldVoxel.SetRandomHealth();
            voxel.WorldVoxel.IsOuterVoxel = true;
        }
    }

    /// <summary>
    /// Reads the slot's three direct neighbours from the voxel's current links, then rebuilds its
    /// diagonal and opposite neighbours. The key object is changed in place, and _verts and
    /// _indices both refer to that same key.
    /// </summary>
    private static void AssignVertNeighbours(FO_MinableVoxelData voxel, FO_MinableVoxelIndex index)
    {
        index.PrimaryNeighbour = GetNeighbourFromDirection(voxel, index.PrimaryDirection);
        index.SecondaryNeighbour = GetNeighbourFromDirection(voxel, index.SecondaryDirection);
        index.TertiaryNeighbour = GetNeighbourFromDirection(voxel, index.TertiaryDirection);

        RecalculateSubNeighbours(index);
    }

    /// <summary>
    /// When we get a new neighbour, make sure we communicate this to all local verts
    /// </summary>
    private static void SetNeighboursInDirection(FO_MinableVoxelData voxel, FO_VoxelNeighbourDirection direction,
        FO_MinableVoxelData neighbour)
    {
        // Checks primary, then secondary, then tertiary. Every key built by the constructor has
        // three different directions, so at most one field changes per key. Diagonal and opposite
        // neighbours keep their old values until RecalculateSubNeighbours runs.
        foreach (var kvp in voxel._verts)
        {
            if (kvp.Key.PrimaryDirection == direction)
            {
                kvp.Key.PrimaryNeighbour = neighbour;
            }
            else if (kvp.Key.SecondaryDirection == direction)
            {
                kvp.Key.SecondaryNeighbour = neighbour;
            }
            else if (kvp.Key.TertiaryDirection == direction)
            {
                kvp.Key.TertiaryNeighbour = neighbour;
            }
        }
    }

    /// <summary>
    /// Diagonal and opposite neighbours are reached through whichever side neighbour exists. Later
    /// lookups fill only slots still null, so a single missing side neighbour does not hide the
    /// diagonal. The slots are cleared first, so a neighbour destroyed since the last run is
    /// dropped.
    /// </summary>
    private static void RecalculateSubNeighbours(FO_MinableVoxelIndex index)
    {
        index.SecondaryPrimaryNeighbour = null;
        index.TertiaryPrimaryNeighbour = null;
        index.TertiarySecondaryNeighbour = null;
        index.OppositeNeighbour = null;

        // Example for slot (Up, Left, Back): SecondaryPrimary is the up-left cell, reached by
        // going Up then Left; TertiaryPrimary is up-back; TertiarySecondary is left-back. Each is
        // first tried through the primary neighbour and, if still null, through the secondary or
        // tertiary neighbour.
        if (index.PrimaryNeighbour != null)
        {
            index.SecondaryPrimaryNeighbour =
                GetNeighbourFromDirection(index.PrimaryNeighbour, index.SecondaryDirection);
            index.TertiaryPrimaryNeighbour =
                GetNeighbourFromDirection(index.PrimaryNeighbour, index.TertiaryDirection);
        }

        if (index.SecondaryNeighbour != null)
        {
            index.TertiarySecondaryNeighbour =
                GetNeighbourFromDirection(index.SecondaryNeighbour, index.TertiaryDirection);

            if (index.SecondaryPrimaryNeighbour == null)
            {
                index.SecondaryPrimaryNeighbour =
                    GetNeighbourFromDirection(index.SecondaryNeighbour, index.PrimaryDirection);
            }
        }

        if (index.TertiaryNeighbour != null)
        {
            if (index.TertiaryPrimaryNeighbour == null)
            {
                index.TertiaryPrimaryNeighbour =
                    GetNeighbourFromDirection(index.TertiaryNeighbour, index.PrimaryDirection);
            }

            if (index.TertiarySecondaryNeighbour == null)
            {
                index.TertiarySecondaryNeighbour =
                    GetNeighbourFromDirection(index.TertiaryNeighbour, index.SecondaryDirection);
            }
        }

        // The opposite cell is diagonal across all three axes, for example up-left-back for (Up,
        // Left, Back). It is tried from up-back going left, then from up-left going back, then
        // from left-back going up. The first path that reaches a cell wins.
        if (index.TertiaryPrimaryNeighbour != null)
        {
            index.OppositeNeighbour =
                GetNeighbourFromDirection(index.TertiaryPrimaryNeighbour, index.SecondaryDirection);
        }

        if (index.OppositeNeighbour == null && index.SecondaryPrimaryNeighbour != null)
        {
            index.OppositeNeighbour =
                GetNeighbourFromDirection(index.SecondaryPrimaryNeighbour, index.TertiaryDirection);
        }

        if (index.OppositeNeighbour == null && index.TertiarySecondaryNeighbour != null)
        {
            index.OppositeNeighbour =
                GetNeighbourFromDirection(index.TertiarySecondaryNeighbour, index.PrimaryDirection);
        }
    }

    /// <summary>
    /// Let's have a neighbour look for a paired up vert on itself
    /// </summary>
    private static FO_MinableVoxelVert FindPairedVert(FO_MinableVoxelData voxel, FO_MinableVoxelIndex index)
    {
        var neighbour = index.PrimaryNeighbour;

        if (neighbour == null)
        {
            return null;
        }

        // The mirrored slot flips the primary vector and direction and keeps secondary and
        // tertiary. For example, for (Right, Up, Back) here, the right neighbour is asked for
        // (Left, Up, Back), which is the same point on the shared face.
        var oppositeDirection = GetOppositeDirection(index.PrimaryDirection);

        FO_MinableVoxelVert vert;

        if (neighbour._verts.TryGetValue(
                new FO_MinableVoxelIndex(-index.Primary, index.Secondary, index.Tertiary,
                    oppositeDirection, index.SecondaryDirection, index.TertiaryDirection), out vert))
        {
            // TryGetValue also succeeds when the neighbour's slot still holds null. That null is
            // returned, and InitializeVerts then creates a fresh vert.
            return vert;
        }
        
        return null;
    }

    /// <summary>
    /// Forward has no case; it keeps the initial Back, which is its opposite. Any value outside the
    /// listed cases also returns Back.
    /// </summary>
    public static FO_VoxelNeighbourDirection GetOppositeDirection(FO_VoxelNeighbourDirection direction)
    {
        var oppositeDirection = FO_VoxelNeighbourDirection.Back;

        switch (direction)
        {
            case FO_VoxelNeighbourDirection.Back:
                oppositeDirection = FO_VoxelNeighbourDirection.Forward;
                break;
            case FO_VoxelNeighbourDirection.Right:
                oppositeDirection = FO_VoxelNeighbourDirection.Left;
                break;
            case FO_VoxelNeighbourDirection.Left:
                oppositeDirection = FO_VoxelNeighbourDirection.Right;
                break;
            case FO_VoxelNeighbourDirection.Down:
                oppositeDirection = FO_VoxelNeighbourDirection.Up;
                break;
            case FO_VoxelNeighbourDirection.Up:
                oppositeDirection = FO_VoxelNeighbourDirection.Down;
                break;
        }

        return oppositeDirection;
    }

    /// <summary>
    /// Returns null both for a missing link and for a direction value that none of the six cases
    /// match.
    /// </summary>
    public static FO_MinableVoxelData GetNeighbourFromDirection(FO_MinableVoxelData voxel,
        FO_VoxelNeighbourDirection direction)
    {
        switch (direction)
        {
            case FO_VoxelNeighbourDirection.Down:
                return voxel.Down;
            case FO_VoxelNeighbourDirection.Up:
                return voxel.Up;
            case FO_VoxelNeighbourDirection.Right:
                return voxel.Right;
            case FO_VoxelNeighbourDirection.Left:
                return voxel.Left;
            case FO_VoxelNeighbourDirection.Forward:
                return voxel.Forward;
            case FO_VoxelNeighbourDirection.Back:
                return voxel.Back;
        }

        return null;
    }

    /// <summary>
    /// TryGetValue leaves cell null when the index is not in the grid, so lookups past the grid's
    /// edge return null instead of throwing. The grid dictionary itself must not be null.
    /// </summary>
    private static FO_MinableVoxelData GetVoxel(CX_GridIndex gridCell,
        Dictionary<CX_GridIndex, FO_MinableVoxelData> grid)
    {
        grid.TryGetValue(gridCell, out var cell);

        return cell;
    }

    /// <summary>
    /// Runs when the world voxel reports damage. It asks listeners to rebuild this voxel's
    /// geometry, then reports the lost mass. Either event is skipped when nothing is subscribed to
    /// it.
    /// </summary>
    public void OnDamaged(float lostMass)
    {
        // make sure our local geometry is updated
        OnRequestUpdate?.Invoke(this);
        OnMassLost?.Invoke(lostMass);
    }

    /// <summary>
    /// Runs when the world voxel is destroyed. It clears the link that points back at this voxel on
    /// each neighbour, and each of those setters also clears the matching slot references on that
    /// neighbour. This voxel's own links stay set while OnDestroyVoxel runs.
    /// </summary>
    public void OnDestroy(float lostMass)
    {
        // make sure our local geometry is updated
        if (Left != null)
        {
            Left.Right = null;
        }

        if (Right != null)
        {
            Right.Left = null;
        }

        if (Up != null)
        {
            Up.Down = null;
        }

        if (Down != null)
        {
            Down.Up = null;
        }

        if (Forward != null)
        {
            Forward.Back = null;
        }

        if (Back != null)
        {
            Back.Forward = null;
        }


        // The destroy event is raised only after every neighbour is unlinked, so a neighbour
        // refreshed by a listener already sees the gap.
        OnDestroyVoxel?.Invoke(this);
        OnMassLost?.Invoke(lostMass);
    }

    /// <summary>
    /// Update the weighted position for self, then recalculate any local verts that need knowledge of the weighted post change, in particular the primarys.
    /// </summary>
    public static void UpdateWeightedPosition(FO_MinableVoxelData voxel)
    {
        int neighbourCount = 0;
        // Each present neighbour pulls the offset 0.25 toward itself, so opposite neighbours
        // cancel out. With only Right and Up present, the offset is (0.25, 0.25, 0); with all six
        // present, it is zero.
        float neighbourPull = 0.25f;

        Vector3 weightedOffset = Vector3.zero;

        if (voxel.Right != null)
        {
            weightedOffset += new Vector3(neighbourPull, 0f, 0f);
            neighbourCount++;
        }

        if (voxel.Left != null)
        {
            weightedOffset += new Vector3(-neighbourPull, 0f, 0f);
            neighbourCount++;
        }

        if (voxel.Up != null)
        {
            weightedOffset += new Vector3(0f, neighbourPull, 0f);
            neighbourCount++;
        }

        if (voxel.Down != null)
        {
            weightedOffset += new Vector3(0f, -neighbourPull, 0f);
            neighbourCount++;
        }

        if (voxel.Forward != null)
        {
            weightedOffset += new Vector3(0f, 0f, neighbourPull);
            neighbourCount++;
        }

        if (voxel.Back != null)
        {
            weightedOffset += new Vector3(0f, 0f, -neighbourPull);
            neighbourCount++;
        }

        // Unlike AssignNeighbours, which only ever sets the flag, this recomputes it from the live
        // links and can clear it.
        voxel.WorldVoxel.IsOuterVoxel = neighbourCount < 6;

        // we only allow recalculations where we destroy something rather than also on construct:
        // the new offset must keep the whole of the old one along its direction
        if (voxel.WeightedOffset.sqrMagnitude == 0f || Vector3.Dot(voxel.WeightedOffset, weightedOffset) >=
            voxel.WeightedOffset.sqrMagnitude)
        {
            // Trace: with only Left, Right and Up present, the old offset is (0, 0.25, 0), with
            // squared length 0.0625. If Left goes, the new offset (0.25, 0.25, 0) has dot product
            // 0.0625 and is taken. If Up goes instead, the new offset is zero, the dot product is
            // 0, and the old offset is kept.
            voxel.WeightedOffset = weightedOffset;
            voxel.WeightedPosition = voxel.WorldVoxel.transform.localPosition + voxel.WeightedOffset;
        }

        // now make sure we recalculate any neighbours inside this voxel
        // for example: if we destroy the left neighbour, we also need to update the internal left verts
        foreach (var kvp in voxel._verts)
        {
            // Runs whether or not the offset was accepted, because the links may have changed in
            // either case.
            RecalculateSubNeighbours(kvp.Key);
        }
    }

    /// <summary>
    /// Moves every vert according to the current links, health and offset, then passes the slot map
    /// and offset to the world voxel's collider. It then empties the cached triangle lists so the
    /// next GetTriangles rebuilds them. Verts are shared with neighbours, so a shared vert ends at
    /// the position written by whichever voxel ran Update last. Every slot must already hold a
    /// vert.
    /// </summary>
    public static void Update(FO_MinableVoxelData voxel)
    {
        foreach (var kvp in voxel._verts)
        {
            UpdateVert(voxel, kvp.Key, kvp.Value);
        }

        // Called after all verts have moved, so the collider sees this update's positions.
        voxel.WorldVoxel.SetColliderShape(voxel._verts, voxel.WeightedOffset);

        // Only the two triangle lists are cleared here. The UV list is cleared by GetTriangles
        // when it finds the main list empty.
        voxel._localTriangles.Clear();
        voxel._localSecondaryTriangles.Clear();
    }

    /// <summary>
    /// Puts a slot's vert at centre + P*p + S*s + T*t. Each distance stays 0.5, the flat cube
    /// surface, while the cells it depends on exist; otherwise FindDistanceFromEdge pulls it in. A
    /// slot with all seven surrounding cells present lands exactly on the cube corner, centre +
    /// 0.5*(P + S + T).
    /// </summary>
    private static void UpdateVert(FO_MinableVoxelData voxel, FO_MinableVoxelIndex index,
        FO_MinableVoxelVert vert)
    {
        // reset the local position
        vert.Vert = voxel.WorldVoxel.transform.localPosition;

        // calc the distance to the face from the local centre.  
        // This only needs to be recalculated if a neighbour in the primary axis has been destroyed
        var primaryDistance = 0.5f;

        if (index.PrimaryNeighbour == null)
        {
            // An exposed primary side uses the larger primary-corner factor, 0.8 for Earth and
            // 0.95 for other types.
            primaryDistance = FindDistanceFromEdge(voxel, index.Primary, true);
        }

        // calc the distance to the edge from the local centre.  
        // This only needs to be recalculated if a neighbour on an edge axis has been destroyed, and makes or breaks an edge
        // by only recalculating on a change, we're valuing space over speed, for now.
        var secondaryDistance = 0.5f;

        if (index.PrimaryNeighbour == null ||
            index.SecondaryNeighbour == null || index.SecondaryPrimaryNeighbour == null)
        {
            // With no primary neighbour, the face is open and the secondary distance uses the
            // smaller secondary-corner factor. With a primary neighbour, the larger of this
            // voxel's and that neighbour's primary-corner distances along the secondary axis is
            // used.
            if (index.PrimaryNeighbour == null)
            {
                secondaryDistance = FindDistanceFromEdge(voxel, index.Secondary, false);
            }
            else
            {
                secondaryDistance = FindDistanceFromEdge(voxel, index.Secondary, true);
                secondaryDistance =
                    Mathf.Max(secondaryDistance,
                        FindDistanceFromEdge(index.PrimaryNeighbour, index.Secondary, true));
            }
        }

        var tertiaryDistance = 0.5f;

        // The tertiary distance stays 0.5 only if all seven cells around this corner exist: the
        // three direct cells, the three diagonal cells and the opposite cell.
        if (index.PrimaryNeighbour == null
            || index.SecondaryNeighbour == null || index.SecondaryPrimaryNeighbour == null
            || index.TertiaryNeighbour == null || index.TertiaryPrimaryNeighbour == null
            || index.TertiarySecondaryNeighbour == null || index.OppositeNeighbour == null)
        {
            tertiaryDistance = FindDistanceFromEdge(voxel, index.Tertiary, false);

            if (index.PrimaryNeighbour != null)
            {
                tertiaryDistance =
                    Mathf.Max(tertiaryDistance, FindDistanceFromEdge(index.PrimaryNeighbour, index.Tertiary, false));
            }
        }

        // Example, Earth at full health with only the primary neighbour missing: p = 0.5 * 0.8 =
        // 0.4, s = 0.5 * 0.3 = 0.15 and t = 0.15. The vert lands at centre + 0.4P + 0.15S + 0.15T,
        // whatever the offset, because full health makes the lerp return 0.5.
        vert.Vert += index.Primary * primaryDistance;
        vert.Vert += index.Secondary * secondaryDistance;
        vert.Vert += index.Tertiary * tertiaryDistance;
    }

    /// <summary>
    /// Scale for distances along exposed faces: 0.8 for Earth, 0.95 for every other type.
    /// </summary>
    private static float GetCornerValuePrimary(FO_MinableVoxelData voxel)
    {
        return voxel.VoxelType == FO_MinableVoxelType.Earth ? 0.8f : 0.95f;
    }

    /// <summary>
    /// Scale for edge and corner distances: 0.3 for Earth, 0.7 for other types. Earth edges
    /// therefore sit nearer the centre and its corners are cut more.
    /// </summary>
    private static float GetCornerValueSecondary(FO_MinableVoxelData voxel)
    {
        return voxel.VoxelType == FO_MinableVoxelType.Earth ? 0.3f : 0.7f;
    }

    private static float FindDistanceFromEdge(FO_MinableVoxelData voxel, Vector3 direction, bool primaryCorner)
    {
        // Health is read from the world voxel on every call, so damage changes the shape on the
        // next Update.
        var size = voxel.WorldVoxel.NormalizedHealth;
        var corner = primaryCorner ? GetCornerValuePrimary(voxel) : GetCornerValueSecondary(voxel);

        // The projection is signed. With offset (0.25, 0, 0), a Right axis gives 0.25 and a Left
        // axis gives -0.25. At zero health, an Earth primary corner then gives lerp(-0.25, 0.5,
        // 0.05) * 0.8 = -0.17, which places the vert past the centre.
        var projection = Vector3.Dot(direction, voxel.WeightedOffset);

        // The health factor blends between the weighted-offset projection and 0.5, then scales by
        // the corner factor. For example, with health 1, offset 0.95 and primary corner 0.95 on
        // rock, the result is lerp(projection, 0.5, 1) * 0.95 = 0.475.
        return Mathf.Lerp(projection, 0.5f, CalculateOffset(size)) * corner;
    }

    /// <summary>
    /// Maps health 0..1 onto 0.05..1; for example, 0.5 gives 0.525. Even at zero health, the lerp
    /// in FindDistanceFromEdge keeps 5 percent of the pull toward 0.5. The same value, halved, is
    /// the UV half-size for secondaries.
    /// </summary>
    private static float CalculateOffset(float alpha)
    {
        return 0.05f + 0.95f * alpha;
    }

    /// <summary>
    /// Returns true when this cell, any face neighbour, or any cell one step sideways from a face
    /// neighbour has IsOuterVoxel set. That covers up to 6 face cells and 12 edge-diagonal cells.
    /// Cells two steps along one axis and the eight corner-diagonal cells are not checked, and a
    /// missing neighbour is skipped, not treated as open.
    /// </summary>
    private static bool CheckIfDestructable(FO_MinableVoxelData voxel)
    {
        if (voxel.WorldVoxel.IsOuterVoxel)
        {
            return true;
        }

        if (voxel.Right != null)
        {
            if (voxel.Right.WorldVoxel.IsOuterVoxel)
            {
                return true;
            }

            if (voxel.Right.Up != null && voxel.Right.Up.WorldVoxel.IsOuterVoxel)
            {
                return true;
            }

            if (voxel.Right.Down != null && voxel.Right.Down.WorldVoxel.IsOuterVoxel)
            {
                return true;
            }

            if (voxel.Right.Forward != null && voxel.Right.Forward.WorldVoxel.IsOuterVoxel)
            {
                return true;
            }

            if (voxel.Right.Back != null && voxel.Right.Back.WorldVoxel.IsOuterVoxel)
            {
                return true;
            }
        }

        if (voxel.Left != null)
        {
            if (voxel.Left.WorldVoxel.IsOuterVoxel)
            {
                return true;
            }

            if (voxel.Left.Up != null && voxel.Left.Up.WorldVoxel.IsOuterVoxel)
            {
                return true;
            }

            if (voxel.Left.Down != null && voxel.Left.Down.WorldVoxel.IsOuterVoxel)
            {
                return true;
            }

            if (voxel.Left.Forward != null && voxel.Left.Forward.WorldVoxel.IsOuterVoxel)
            {
                return true;
            }

            if (voxel.Left.Back != null && voxel.Left.Back.WorldVoxel.IsOuterVoxel)
            {
                return true;
            }
        }

        if (voxel.Up != null)
        {
            if (voxel.Up.WorldVoxel.IsOuterVoxel)
            {
                return true;
            }

            if (voxel.Up.Left != null && voxel.Up.Left.WorldVoxel.IsOuterVoxel)
            {
                return true;
            }

            if (voxel.Up.Right != null && voxel.Up.Right.WorldVoxel.IsOuterVoxel)
            {
                return true;
            }

            if (voxel.Up.Forward != null && voxel.Up.Forward.WorldVoxel.IsOuterVoxel)
            {
                return true;
            }

            if (voxel.Up.Back != null && voxel.Up.Back.WorldVoxel.IsOuterVoxel)
            {
                return true;
            }
        }

        if (voxel.Down != null)
        {
            if (voxel.Down.WorldVoxel.IsOuterVoxel)
            {
                return true;
            }

            if (voxel.Down.Left != null && voxel.Down.Left.WorldVoxel.IsOuterVoxel)
            {
                return true;
            }

            if (voxel.Down.Right != null && voxel.Down.Right.WorldVoxel.IsOuterVoxel)
            {
                return true;
            }

            if (voxel.Down.Forward != null && voxel.Down.Forward.WorldVoxel.IsOuterVoxel)
            {
                return true;
            }

            if (voxel.Down.Back != null && voxel.Down.Back.WorldVoxel.IsOuterVoxel)
            {
                return true;
            }
        }

        if (voxel.Forward != null)
        {
            if (voxel.Forward.WorldVoxel.IsOuterVoxel)
            {
                return true;
            }

            if (voxel.Forward.Left != null && voxel.Forward.Left.WorldVoxel.IsOuterVoxel)
            {
                return true;
            }

            if (voxel.Forward.Right != null && voxel.Forward.Right.WorldVoxel.IsOuterVoxel)
            {
                return true;
            }

            if (voxel.Forward.Up != null && voxel.Forward.Up.WorldVoxel.IsOuterVoxel)
            {
                return true;
            }

            if (voxel.Forward.Down != null && voxel.Forward.Down.WorldVoxel.IsOuterVoxel)
            {
                return true;
            }
        }

        if (voxel.Back != null)
        {
            if (voxel.Back.WorldVoxel.IsOuterVoxel)
            {
                return true;
            }

            if (voxel.Back.Left != null && voxel.Back.Left.WorldVoxel.IsOuterVoxel)
            {
                return true;
            }

            if (voxel.Back.Right != null && voxel.Back.Right.WorldVoxel.IsOuterVoxel)
            {
                return true;
            }

            if (voxel.Back.Up != null && voxel.Back.Up.WorldVoxel.IsOuterVoxel)
            {
                return true;
            }

            if (voxel.Back.Down != null && voxel.Back.Down.WorldVoxel.IsOuterVoxel)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Cells that are not destructable add nothing to the mesh. For the rest, the cached triangle
    /// lists are built if they are empty, then appended to meshInfo: the main list to the default
    /// triangles and the secondary list to submesh 1. Each vert gets a mesh index the first time it
    /// is emitted.
    /// </summary>
    internal static void GetTriangles(FO_MinableVoxelData voxel, CX_MeshInfo meshInfo, bool recordData = false)
    {
        // Stores the result on the world voxel, so each call also refreshes that flag.
        voxel.WorldVoxel.IsDestructable = CheckIfDestructable(voxel);

        if (!voxel.WorldVoxel.IsDestructable)
        {
            return;
        }

        // Faces are built only on sides with no neighbour. All 12 edges and all 8 corners are
        // processed every time, and their own checks drop degenerate pieces. The secondary lists
        // are cleared first, so a rebuild never adds their triangles twice.
        if (voxel._localTriangles.Count == 0)
        {
            voxel._localSecondaryTriangles.Clear();
            voxel._localSecondaryTriangleUVs.Clear();

            // begin face triangle list
            if (voxel.Up == null)
            {
                GetTrianglesForFace(voxel, _orderedFaceVerts[Vector3.up], ref voxel._localTriangles);
            }

            if (voxel.Down == null)
            {
                GetTrianglesForFace(voxel, _orderedFaceVerts[Vector3.down], ref voxel._localTriangles);
            }

            if (voxel.Left == null)
            {
                GetTrianglesForFace(voxel, _orderedFaceVerts[Vector3.left], ref voxel._localTriangles);
            }

            if (voxel.Right == null)
            {
                GetTrianglesForFace(voxel, _orderedFaceVerts[Vector3.right], ref voxel._localTriangles);
            }

            if (voxel.Forward == null)
            {
                GetTrianglesForFace(voxel, _orderedFaceVerts[Vector3.forward],
                    ref voxel._localTriangles);
            }

            if (voxel.Back == null)
            {
                GetTrianglesForFace(voxel, _orderedFaceVerts[Vector3.back], ref voxel._localTriangles);
            }

            // begin edge triangle list
            foreach (var item in _orderedEdgeVerts)
            {
                GetTrianglesForEdge(voxel, item);
            }

            // begin corner triangle list
            foreach (var item in _orderedCornerVerts)
            {
                GetTrianglesForCorner(voxel, item);
            }
        }

        // The meshInfo lists are shared by every voxel of the build. A vert's mesh index is its
        // position in meshVerts. A vert shared by several triangles or voxels is therefore added
        // only once, until ResetMeshIndices sets its index back to -1.
        var meshVerts = meshInfo.Verts;
        var meshUvs = meshInfo.UVs;
        var triangles = meshInfo.Triangles;

        // add triangles from local collections
        for (var i = 0; i < voxel._localTriangles.Count; i++)
        {
            if (voxel._localTriangles[i].MeshIndex < 0)
            {
                voxel._localTriangles[i].MeshIndex = meshVerts.Count;
                meshVerts.Add(voxel._localTriangles[i].Vert);
                // Main-list verts get a zero UV. A vert first emitted here keeps that zero UV even
                // when a later secondary triangle reuses its index.
                meshUvs.Add(Vector2.zero);
            }

            triangles.Add(voxel._localTriangles[i].MeshIndex);
        }

        // add secondaries from local collections
        if (voxel._localSecondaryTriangles.Count > 0)
        {
            // Switches to meshInfo's second triangle list. UVs are read by the same index i, so
            // the local triangle and UV lists must have the same length.
            triangles = meshInfo.GetTriangles(1);
            for (var i = 0; i < voxel._localSecondaryTriangles.Count; i++)
            {
                if (voxel._localSecondaryTriangles[i].MeshIndex < 0)
                {
                    voxel._localSecondaryTriangles[i].MeshIndex = meshVerts.Count;
                    meshVerts.Add(voxel._localSecondaryTriangles[i].Vert);
                    // Only the UV of the first emission is stored. Later triangles that reuse this
                    // vert share that UV.
                    meshUvs.Add(voxel._localSecondaryTriangleUVs[i]);
                }

                triangles.Add(voxel._localSecondaryTriangles[i].MeshIndex);
            }
        }
    }

    /// <summary>
    /// Builds the patch that closes one cube corner from its six slot verts. Each vert's
    /// currentIndex is set to this voxel's own slot key, for CalcSecondaryUV. Near-duplicate verts
    /// are merged, and the remaining ring is fanned into triangles. They go into the main list, or
    /// into the secondary list with UVs when the corner touches another voxel type.
    /// </summary>
    private static void GetTrianglesForCorner(FO_MinableVoxelData voxel, List<FO_MinableVoxelIndex> indices)
    {
        List<FO_MinableVoxelVert> verts = new List<FO_MinableVoxelVert>(6);

        foreach (var item in indices)
        {
            verts.Add(voxel._verts[item]);
            verts[verts.Count - 1].currentIndex = voxel._indices[item];
        }

        var useSecondaries = false;
        var secondaryHalfSize = 0f;

        // Earth corners never use secondaries. For other types, the corner switches to secondaries
        // when any slot's primary neighbour is of another type. It also switches when exactly one
        // of a slot's secondary neighbour and secondary-primary neighbour matches this type.
        // Missing neighbours trigger neither check.
        if (voxel.VoxelType != FO_MinableVoxelType.Earth)
        {
            foreach (var item in indices)
            {
                // simple case, if the primary neighbour does not exist, or is a different type, make sure we exclude all
                // see corner minerals for reference
                var neighbour = voxel._indices[item].PrimaryNeighbour;
                if (neighbour != null && neighbour.VoxelType != voxel.VoxelType)
                {
                    useSecondaries = true;
                    // UV half-size: 0.5 at full health and 0.025 at zero health.
                    secondaryHalfSize = CalculateOffset(voxel.WorldVoxel.NormalizedHealth) * 0.5f;
                    break;
                }

                // horse shoe case, we need to make sure that we are determining when the secondary nieghbour is the same
                // but the secondary primary neighbour is different, because this is a horse shoe shaped case.
                // see corner minerals for reference
                var secondaryNeighbour = voxel._indices[item].SecondaryNeighbour;
                var secondaryPrimaryNeighbour = voxel._indices[item].SecondaryPrimaryNeighbour;

                if (secondaryNeighbour != null && secondaryPrimaryNeighbour != null)
                {
                    if ((secondaryNeighbour.VoxelType != voxel.VoxelType &&
                         secondaryPrimaryNeighbour.VoxelType == voxel.VoxelType)
                        || (secondaryNeighbour.VoxelType == voxel.VoxelType &&
                            secondaryPrimaryNeighbour.VoxelType != voxel.VoxelType))
                    {
                        useSecondaries = true;
                        secondaryHalfSize = CalculateOffset(voxel.WorldVoxel.NormalizedHealth) * 0.5f;
                    }
                }
            }
        }

        var newTri = 0;
        var firstDupe = 0;
        // CleanVerts removes neighbouring ring entries closer than 0.1 and reports where the first
        // merge happened.
        CleanVerts(verts, out firstDupe);

        // Fewer than three points cannot form a triangle. This happens, for example, when all six
        // verts sit on the sharp cube corner and merge into one.
        if (verts.Count <= 2)
        {
            return;
        }

        // The fan starts at the first collapsed pair when one was found. Otherwise it starts at
        // zero, because firstDupe is -1 and Max lifts it to 0. A collapse of the closing pair
        // leaves firstDupe one past the end, which wraps to the start of the ring.
        newTri = Mathf.Max(firstDupe, newTri) % verts.Count;

        // Each pass emits start, start+2, start+1, which is the reverse of ring order, then
        // removes the middle vert. A ring of n verts therefore gives n - 2 triangles that all
        // share the start vert.
        while (verts.Count > 2)
        {
            var mod = (newTri + 1) % verts.Count;

            FO_MinableVoxelVert ve00 = verts[newTri];
            FO_MinableVoxelVert ve01 = verts[mod];
            FO_MinableVoxelVert ve02 = verts[(newTri + 2) % verts.Count];

            if (!useSecondaries)
            {
                voxel._localTriangles.Add(ve00);
                voxel._localTriangles.Add(ve02);
                voxel._localTriangles.Add(ve01);
            }
            else
            {
                voxel._localSecondaryTriangles.Add(ve00);
                voxel._localSecondaryTriangles.Add(ve02);
                voxel._localSecondaryTriangles.Add(ve01);
                voxel._localSecondaryTriangleUVs.Add(CalcSecondaryUV(ve00, voxel, secondaryHalfSize));
                voxel._localSecondaryTriangleUVs.Add(CalcSecondaryUV(ve02, voxel, secondaryHalfSize));
                voxel._localSecondaryTriangleUVs.Add(CalcSecondaryUV(ve01, voxel, secondaryHalfSize));
            }

            verts.RemoveAt(mod);

            // Example: with 6 verts and start 5, mod is 0. After index 0 is removed, the start
            // vert has moved to index 4, which is Count - 1.
            if (newTri > mod)
            {
                newTri = verts.Count - 1;
            }
        }
    }

    /// <summary>
    /// Returns a U value from 0 to 1 for how far the vert sits out toward a side that is open or of
    /// another type. dist is the largest projection of the vert's offset from the voxel centre onto
    /// the slot axes whose neighbour chain is missing or of another type. U rises from 0 at
    /// voxelSize to 1 at 0.5; V is always 0.
    /// </summary>
    private static Vector2 CalcSecondaryUV(FO_MinableVoxelVert vert, FO_MinableVoxelData voxel, float voxelSize)
    {
        float dist = 0f;

        var localPos = vert.Vert - voxel.WorldVoxel.transform.localPosition;

        // Without a slot key, dist stays 0, so U is 0 for any positive voxelSize.
        if (vert.currentIndex != null)
        {
            if (vert.currentIndex.PrimaryNeighbour == null ||
                vert.currentIndex.PrimaryNeighbour.VoxelType != voxel.VoxelType)
            {
                dist = Mathf.Max(dist, Vector3.Dot(localPos, vert.currentIndex.Primary));
            }

            if (vert.currentIndex.SecondaryNeighbour == null
                || vert.currentIndex.SecondaryNeighbour.VoxelType != voxel.VoxelType
                || vert.currentIndex.SecondaryPrimaryNeighbour == null
                || vert.currentIndex.SecondaryPrimaryNeighbour.VoxelType != voxel.VoxelType)
            {
                dist = Mathf.Max(dist, Vector3.Dot(localPos, vert.currentIndex.Secondary));
            }

            if (vert.currentIndex.TertiaryNeighbour == null
                || vert.currentIndex.TertiaryNeighbour.VoxelType != voxel.VoxelType
                || vert.currentIndex.TertiaryPrimaryNeighbour == null
                || vert.currentIndex.TertiaryPrimaryNeighbour.VoxelType != voxel.VoxelType)
            {
                dist = Mathf.Max(dist, Vector3.Dot(localPos, vert.currentIndex.Tertiary));
            }
        }

        // The 0.49 cap keeps the denominator at 0.01 or more. Example: voxelSize 0.025 and dist
        // 0.2625 give 0.2375 / 0.475 = 0.5. At full health the size is capped to 0.49, so dist 0.5
        // gives 1 and dist 0.49 gives 0.
        voxelSize = Mathf.Min(voxelSize, 0.49f);

        return new Vector2(Mathf.Clamp01((dist - voxelSize) / (0.5f - voxelSize)), 0f);
    }

    /// <summary>
    /// Walks the closed ring backwards, comparing each vert with the one before it, and at index 0
    /// with the last vert. One vert of any pair closer than 0.1 is removed (squared distance under
    /// 0.01). firstDuplicate is -1 if nothing merged; otherwise it starts at the earlier index of
    /// the first pair and drops by one for each later merge.
    /// </summary>
    private static void CleanVerts(List<FO_MinableVoxelVert> verts, out int firstDuplicate)
    {
        firstDuplicate = -1;
        FO_MinableVoxelVert vertA = null;
        FO_MinableVoxelVert vertB = null;

        for (var i = verts.Count - 1; i > -1; i--)
        {
            int positionA;

            if (i >= 0)
            {
                positionA = i;
            }
            else
            {
                positionA = verts.Count - 1;
            }

            int positionB;
            if (i >= 1)
            {
                positionB = i - 1;
            }
            else if (i == 0)
            {
                positionB = verts.Count - 1;
            }
            else
            {
                positionB = verts.Count - 2;
            }

            vertA = verts[positionA];
            vertB = verts[positionB];

            // If vertA already has a mesh index, vertB is removed; otherwise vertA goes. So a
            // vertA that is already numbered is never dropped.
            if ((vertA.Vert - vertB.Vert).sqrMagnitude < 0.01f)
            {
                // existing mesh verts have priority
                if (vertA.MeshIndex >= 0)
                {
                    verts.RemoveAt(positionB);
                }
                else
                {
                    verts.RemoveAt(positionA);
                }

                if (firstDuplicate < 0)
                {
                    firstDuplicate = positionB;
                }
                else
                {
                    firstDuplicate = firstDuplicate - 1;
                }
            }

            // Stopping here keeps a single remaining vert from being compared with itself on the
            // next pass.
            if (verts.Count < 2)
            {
                verts.Clear();

                return;
            }
        }
    }

    /// <summary>
    /// Closes the strip around one cube edge with two triangles over its four slot verts, (0, 1, 2)
    /// and (2, 3, 0). A triangle is skipped when its second and third verts are equal under Unity's
    /// approximate Vector3 comparison, as they are when every distance is 0.5. Earth edges go to
    /// the main list; every other type sends all its edges to the secondary list with UVs.
    /// </summary>
    private static void GetTrianglesForEdge(FO_MinableVoxelData voxel, List<FO_MinableVoxelIndex> indices)
    {
        var useSecondaries = false;
        var secondaryHalfSize = 0f;

        // Unlike corners, which check neighbour types first, non-Earth edges always use
        // secondaries.
        if (voxel.VoxelType != FO_MinableVoxelType.Earth)
        {
            useSecondaries = true;
            secondaryHalfSize = CalculateOffset(voxel.WorldVoxel.NormalizedHealth) * 0.5f;
        }

        if (!useSecondaries)
        {
            for (var i = 0; i < indices.Count; i += 2)
            {
                FO_MinableVoxelVert v1 = voxel._verts[indices[(i + 1) % indices.Count]];
                FO_MinableVoxelVert v2 = voxel._verts[indices[(i + 2) % indices.Count]];

                if (v1.Vert != v2.Vert)
                {
                    voxel._localTriangles.Add(voxel._verts[indices[i]]);
                    voxel._localTriangles.Add(v1);
                    voxel._localTriangles.Add(v2);
                }
            }
        }
        else
        {
            for (var i = 0; i < indices.Count; i += 2)
            {
                FO_MinableVoxelVert v0 = voxel._verts[indices[i]];
                FO_MinableVoxelVert v1 = voxel._verts[indices[(i + 1) % indices.Count]];
                FO_MinableVoxelVert v2 = voxel._verts[indices[(i + 2) % indices.Count]];

                if (v1.Vert != v2.Vert)
                {
                    voxel._localSecondaryTriangles.Add(v0);
                    voxel._localSecondaryTriangles.Add(v1);
                    voxel._localSecondaryTriangles.Add(v2);

                    // currentIndex is set before the UVs are computed, because CalcSecondaryUV
                    // reads it. The vert objects are shared, so this overwrites any slot key
                    // stored by an earlier edge or corner.
                    v0.currentIndex = voxel._indices[indices[(i) % indices.Count]];
                    v1.currentIndex = voxel._indices[indices[(i + 1) % indices.Count]];
                    v2.currentIndex = voxel._indices[indices[(i + 2) % indices.Count]];

                    voxel._localSecondaryTriangleUVs.Add(CalcSecondaryUV(v0, voxel, secondaryHalfSize));
                    voxel._localSecondaryTriangleUVs.Add(CalcSecondaryUV(v1, voxel, secondaryHalfSize));
                    voxel._localSecondaryTriangleUVs.Add(CalcSecondaryUV(v2, voxel, secondaryHalfSize));
                }
            }
        }
    }

    /// <summary>
    /// Triangulates the octagon of eight slot verts on an open face. First it makes up to four
    /// corner triangles, each from an even vert and the following pair that sits at one face
    /// corner, skipped when that pair coincides. Then it adds two triangles over the central quad.
    /// All are added to the list passed in, which GetTriangles supplies as the main cache.
    /// </summary>
    private static void GetTrianglesForFace(FO_MinableVoxelData voxel, List<FO_MinableVoxelIndex> indices,
        ref List<FO_MinableVoxelVert> meshVerts)
    {
        List<FO_MinableVoxelVert> verts = new List<FO_MinableVoxelVert>(8);

        foreach (var item in indices)
        {
            verts.Add(voxel._verts[item]);
        }

        for (var i = 0; i < verts.Count; i += 2)
        {
            FO_MinableVoxelVert v0 = verts[i];
            FO_MinableVoxelVert v1 = verts[(i + 1) % verts.Count];
            FO_MinableVoxelVert v2 = verts[(i + 2) % verts.Count];

            if (v1.Vert != v2.Vert)
            {
                meshVerts.Add(v0);
                meshVerts.Add(v1);
                meshVerts.Add(v2);
            }
        }

        // With eight verts, i takes 0 and 4, giving (0, 2, 4) and (4, 6, 0). These two triangles
        // are added even when their points coincide.
        for (var i = 0; i < verts.Count; i += 4)
        {
            FO_MinableVoxelVert v0 = verts[i];
            FO_MinableVoxelVert v1 = verts[(i + 2) % verts.Count];
            FO_MinableVoxelVert v2 = verts[(i + 4) % verts.Count];

            meshVerts.Add(v0);
            meshVerts.Add(v1);
            meshVerts.Add(v2);
        }
    }

    /// <summary>
    /// Marks every vert as not yet emitted, so the next GetTriangles gives it a fresh mesh index.
    /// Without this, verts would keep indices into the previous meshInfo lists. Every slot must
    /// already hold a vert.
    /// </summary>
    internal static void ResetMeshIndices(FO_MinableVoxelData voxel)
    {
        foreach (var kvp in voxel._verts)
        {
            kvp.Value.MeshIndex = -1;
        }
    }
}
