/*
 * Builds procedural enemy ship designs one seed at a time and hands out ships built from the
 * finished designs. Start creates one region per serialized region seed and starts its
 * initialization. Update takes the oldest queued ship seed whenever no build is running and starts
 * GenerateShipDesign on the first region. That coroutine places a first part set, keeps attaching
 * secondary parts (mirrored across x = 0 unless on the centre line) until a placement fails, then
 * adds engines and weapons, stores the design and raises OnShipCompleted. StoreSeed and
 * RestoreSeed swap a private Random.State in and out, so the ship's random sequence depends only
 * on its seed and must be called in strict alternation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FO_EnemyShipBuilder : MonoBehaviour
{
    //  Properties :: Singleton
    //--------------------------
    public static FO_EnemyShipBuilder Instance { get { if( Application.isEditor && !Application.isPlaying && _instance == null ) { _instance = FindObjectOfType<FO_EnemyShipBuilder>(); } return _instance; } }
    /// <summary>
    /// True only once _instance holds a reference.
    /// </summary>
    public static bool IsInitialized { get { return _instance != null; } }
    private static FO_EnemyShipBuilder _instance = null;

    //  Variables :: Private
    //-------------------------------
    [SerializeField] private Transform _regionsParent;
    /// <summary>
    /// Upper limit on the size of the ship's combined part bounds per axis, checked by IsInBounds.
    /// Only size is compared, not position.
    /// </summary>
    [SerializeField] private Vector3 _shipSize = new Vector3( 5.0f, 3.0f, 8.0f );
    /// <summary>
    /// Start creates one FO_RegionData per entry, but Update only ever builds from the first
    /// region.
    /// </summary>
    [SerializeField] private List<int> _regionSeeds = new List<int>();
    /// <summary>
    /// FIFO queue of ship seeds. Update removes entry 0 each time it starts a build.
    /// </summary>
    [SerializeField] private List<int> _desiredShipSeeds = new List<int>();
    private List<FO_RegionData> _regions = new List<FO_RegionData>();
    /// <summary>
    /// Keeps Update from starting a second build while a GenerateShipDesign coroutine is still
    /// running.
    /// </summary>
    private bool _isGeneratingShip = false;
    private FO_EnemyShip _generatingShip = null;
    /// <summary>
    /// Coroutines cannot return values, so GeneratePart leaves its result here. Callers copy it and
    /// reset it to null right after the yield.
    /// </summary>
    private FO_PG_ShipPart _generatedPart = null;
    /// <summary>
    /// Same hand-off slot as _generatedPart, filled by GenerateConnectionPair.
    /// </summary>
    private FO_PG_ConnectionPair _generatedPair = null;
    private List<FO_ShipDesign> _generatedShipDesigns = new List<FO_ShipDesign>();
    /// <summary>
    /// The ship's private random sequence. It is live only between a StoreSeed and the following
    /// RestoreSeed.
    /// </summary>
    private Random.State _generationState = new Random.State();
    /// <summary>
    /// Holds whatever Random.state the rest of the game was using while _generationState is swapped
    /// in.
    /// </summary>
    private Random.State _storedState = new Random.State();
    /// <summary>
    /// Cleared at the start of every secondary placement and set again only when one fully
    /// succeeds. Both part loops run until it stays false.
    /// </summary>
    private bool _addPartsetSuccessful = true;

    //  Methods :: Public
    //----------------------
    public void QueueShip( int seed ) { _desiredShipSeeds.Add( seed ); }
    /// <summary>
    /// True as soon as at least one design has finished, so GenerateShip will not return null.
    /// </summary>
    public bool IsReady() { return _generatedShipDesigns.Count > 0; }
    public System.Action<FO_EnemyShip> OnShipCompleted;

    /// <summary>
    /// Returns null until a design exists. Otherwise it builds a new ship from a design chosen by
    /// CX_Utility.SelectRandom and finalizes it, leaving the stored design untouched for later
    /// calls.
    /// </summary>
    internal FO_EnemyShip GenerateShip()
    {
        if( _generatedShipDesigns.Count > 0 )
        {
            FO_EnemyShip design = CX_Utility.SelectRandom( _generatedShipDesigns ).ShipDesign;
            FO_EnemyShip newShip = FO_EnemyShip.Generate( design );
            newShip.FinalizeEnemyShip();

            return newShip;
        }

        return null;
    }

    //  Methods :: Monobehaviour
    //-----------------------------
    void Start()
    {
        foreach( int seed in _regionSeeds )
        {
            // Every region is created with the same two extra arguments, 0 and 5. Only the seed
            // differs.
            FO_RegionData newRegion = new FO_RegionData( seed, 0, 5 );
            _regions.Add( newRegion );
            // Region setup runs as a coroutine. GenerateShipDesign therefore waits on
            // IsInitialized before it reads any region parts.
            StartCoroutine( newRegion.Initialize( _regionsParent ) );
        }
    }

    void Update()
    {
        if( _desiredShipSeeds.Count == 0 ) { return; }
        // StartCoroutine runs GenerateShipDesign synchronously up to its first yield, and that
        // sets _isGeneratingShip. The next frame's Update therefore sees the flag and waits.
        if( _isGeneratingShip ) { return; }

        // Builds always use _regions[0]. The seed is removed only after the coroutine has started.
        StartCoroutine( GenerateShipDesign( _regions[0], _desiredShipSeeds[0] ) );
        _desiredShipSeeds.RemoveAt( 0 );
    }

    //  Methods :: Protected
    //-------------------------
    IEnumerator GenerateShipDesign( FO_RegionData region, int seed )
    {
        _isGeneratingShip = true;
        // Polls once per frame until the region has finished its own initialization.
        while( !region.IsInitialized() ) { yield return new WaitForEndOfFrame(); }

        // Seeds the private sequence. StoreSeed installs _generationState, InitState overwrites it
        // with the ship seed, and RestoreSeed saves that seeded state back and restores the game's
        // state. The same seed then always gives the same ship, whatever else used Random.
        StoreSeed();
        Random.InitState( seed );
        RestoreSeed();

        yield return new WaitForEndOfFrame();

        // The ship root sits at the origin, which is why the part code treats x = 0 as the mirror
        // plane.
        _generatingShip = Instantiate( FO_GameData.Instance.Prefab_EnemyShip, Vector3.zero, Quaternion.identity );
        yield return new WaitForEndOfFrame();

        _addPartsetSuccessful = true;

        // AddPartSet runs secondary placements until one fails, so this loop normally runs once.
        // Each pass is wrapped in StoreSeed/RestoreSeed so every random draw inside uses the
        // ship's sequence.
        while( _addPartsetSuccessful )
        {
            StoreSeed();
            yield return StartCoroutine( AddPartSet( region ) );
            RestoreSeed();
        }

        yield return new WaitForEndOfFrame();
        // Runs after all parts are in place and before components are added, so component
        // placement sees final local positions.
        _generatingShip.PartManager.UpdateLocalPositions();

        yield return new WaitForEndOfFrame();

        // Thrusters and weapons draw from the ship's sequence too. Neither starts a coroutine, so
        // the pair of calls stays balanced without yields in between.
        StoreSeed();
        AddRandomThrusters();
        AddRandomWeapons();

        RestoreSeed();
        // Visuals are refreshed once per component manager after every component has been added.
        foreach( FO_PG_ShipPart part in _generatingShip.PartManager.Parts )
        {
            foreach( FO_ComponentManager manager in part.ComponentManagers )
            {
                manager.UpdateVisuals();
            }
        }

        yield return new WaitForEndOfFrame();

        // The flag is cleared before OnShipCompleted runs, so a handler that queues another seed
        // can have it started on the next Update.
        _isGeneratingShip = false;
        // The builder keeps the generated ship object as the design template. GenerateShip later
        // creates copies from it.
        _generatedShipDesigns.Add( new FO_ShipDesign( 0, seed, _generatingShip ) );

        if( OnShipCompleted != null ) { OnShipCompleted( _generatingShip ); }
    }

    //  Methods :: PartGeneration
    //------------------------------
    void StoreSeed()
    {
        // Must alternate with RestoreSeed. Two StoreSeed calls in a row would overwrite the saved
        // game state with the ship's own state.
        _storedState = Random.state;
        Random.state = _generationState;
    }

    void RestoreSeed()
    {
        // Saves how far the ship's sequence has advanced, so the next StoreSeed continues from
        // that point instead of repeating numbers.
        _generationState = Random.state;
        Random.state     = _storedState;
    }

    IEnumerator AddPartSet( FO_RegionData region )
    {
        // If the part manager doesn't have any parts yet...
        if( _generatingShip.PartManager.Parts.Count == 0 )
        {
            // Only the very first set uses the initial layout, which either centres a single part
            // or mirrors a pair of parts.
            yield return StartCoroutine( AddInitialPartSet( region ) );
        }

        // This inner loop already runs until a placement fails, so the outer loop in
        // GenerateShipDesign exits after one pass.
        while( _addPartsetSuccessful )
        {
            yield return StartCoroutine( AddSecondaryPartSet( region ) );
        }
    }

    IEnumerator AddInitialPartSet( FO_RegionData region )
    {
        // Both parts of a mirrored pair are built from this same prefab, so they share its seed
        // and build type.
        FO_PG_ShipPart partPrefab = CX_Utility.SelectRandom( region.Parts );

        yield return StartCoroutine( GeneratePart( partPrefab ) );
        FO_PG_ShipPart part = _generatedPart;
        _generatedPart = null;

        bool hasReflectedConnections = part.CheckForReflectedConnections();
        // A part with no reflected connections always becomes a mirrored pair. Otherwise the
        // choice is roughly even between a mirrored pair and a single centred part.
        if( Random.value > 0.5f || !hasReflectedConnections )
        {
            yield return StartCoroutine( GeneratePart( partPrefab ) );
            FO_PG_ShipPart otherPart = _generatedPart;
            _generatedPart = null;

            otherPart.PairedPart = part;
            part     .PairedPart = otherPart;

            Vector3 basicEulerRot = Vector3.zero;
            Quaternion basicRotA   = Quaternion.Euler( basicEulerRot );
            // Mirrors the base rotation across the x = 0 plane by negating y and z. With
            // basicEulerRot at zero, both rotations start as identity.
            Quaternion basicRotB   = Quaternion.Euler( basicEulerRot.x, -basicEulerRot.y, -basicEulerRot.z );

            List<FO_PG_Connection> connections = part.Connections;

            FO_PG_Connection conA = CX_Utility.SelectRandom( connections );
            // The second part uses the connection that mirrors conA's normal, so the two joined
            // faces point at each other across the centre line.
            FO_PG_Connection conB = otherPart.FindBestReflectedConnection( conA.Normal );

            // Turns conA to face -x and conB to face +x. With the parts placed at +x and -x, both
            // connections point toward the centre line.
            part.transform.localRotation      = basicRotA * Quaternion.FromToRotation( conA.Normal, Vector3.left    );
            otherPart.transform.localRotation = basicRotB * Quaternion.FromToRotation( conB.Normal, Vector3.right );

            float xSize = part.WorldBounds.extents.x;
            float   min = FO_GameData.Instance.ConnectionPair_minPartSpacing + xSize;
            float   max = min + FO_GameData.Instance.ConnectionPair_minPartSpacing;
            // x is chosen between one and two spacings beyond the part's half-width. Example:
            // spacing 1 and x extent 2 give min 3 and max 4, and Random.value 0.5 places the parts
            // at x = ±3.5.
            Vector3 pos = Vector3.right * Mathf.Lerp(min, max, Random.value);
            _generatingShip.PartManager.AddPart( part,       pos );
            _generatingShip.PartManager.AddPart( otherPart, -pos );

            // Joins the two mirrored parts across the centre line with a single connection pair.
            yield return StartCoroutine( GenerateConnectionPair( conA, conB ) );
            FO_PG_ConnectionPair conPair = _generatedPair;
            _generatedPair = null;
            _generatingShip.PartManager.AddConnectionPair( conPair, true );
        }
        else
        {
            // A centred part gets only a random roll about x, between -15 and 15 degrees, so it
            // stays symmetric about the x = 0 plane.
            Quaternion reflectedRotation = Quaternion.Euler( RandomRot(), 0.0f, 0.0f );
            part.transform.localRotation = reflectedRotation;

            // A part paired with itself marks a centred part. The thruster and weapon passes check
            // for this and use centred components.
            part.PairedPart = part;

            _generatingShip.PartManager.AddPart( part, Vector3.zero );
        }
    }

    IEnumerator AddSecondaryPartSet( FO_RegionData region )
    {
        // Cleared first so that every early exit below ends the calling loops.
        _addPartsetSuccessful = false;
        FO_PG_ShipPart partPrefab = CX_Utility.SelectRandom(region.Parts);

        bool innerConnection = false;

        FO_PG_ShipPart part = null;
        FO_PG_ConnectionPair_Details  details = null;

        const int placementAttempts = 10;
        // Each try builds a fresh part from the same prefab. Tries that cannot be placed are
        // destroyed, and after 10 failures the set is abandoned.
        for( int i = 0; i < placementAttempts; i++ )
        {
            yield return StartCoroutine(GeneratePart(partPrefab));
            part = _generatedPart;
            part.PairedPart = part;
            _generatedPart  = null;
            // A fresh part is expected to start at the world origin before PlacePart moves it.
            Debug.Assert(Mathf.Approximately(part.transform.position.sqrMagnitude, 0.0f), "Unexpected location of secondary part AddPartSet");

            Vector3 basicEulerRot = new Vector3(RandomRot(), RandomRot(), RandomRot());
            details = PlacePart(part, basicEulerRot, out innerConnection );

            if( details == null ) { CX_Utility.Destroy( part.transform ); }
            else { break; }
        }

        // No placement was found, so the flag stays false and part generation ends for this ship.
        if( details == null ) { yield break; }

        yield return StartCoroutine(GenerateConnectionPair(details.ConnectionA, details.ConnectionB));
        FO_PG_ConnectionPair conPair = _generatedPair;
        _generatedPair = null;

        // The new connection pair is tested against every existing part and pair plus the new
        // part, which is not yet registered with the manager.
        List<FO_BuilderIntersectable> collidable = new List<FO_BuilderIntersectable>();
        foreach (FO_PG_ShipPart shipPart in _generatingShip.PartManager.Parts)
        {
            collidable.Add(shipPart);
        }

        foreach (FO_PG_ConnectionPair pair in _generatingShip.PartManager.ConnectionPairs)
        {
            collidable.Add(pair);
        }

        collidable.Add(part);

        // If the connector cannot be routed, both the part and the connector are destroyed and the
        // build stops, because the flag is still false.
        if (!FO_ShipBuilderTools.CanConnect(conPair, collidable))
        {
            CX_Utility.Destroy(part.transform);
            CX_Utility.Destroy(conPair.transform);
            yield break;
        }

        // The part was positioned in world space, so its position is converted into the ship's
        // local space before it is registered.
        _generatingShip.PartManager.AddPart(part, _generatingShip.transform.InverseTransformPoint(part.transform.position));
        _generatingShip.PartManager.AddConnectionPair(conPair, true);

        // A part moved onto the centre line needs no mirror copy. Every other part gets one on the
        // opposite side of x = 0.
        if (!innerConnection)
        {
            yield return StartCoroutine(GeneratePart(partPrefab));
            FO_PG_ShipPart otherPart = _generatedPart;
            _generatedPart = null;

            otherPart.PairedPart = part;
            part     .PairedPart = otherPart;

            // (-x, y, z, -w) is the negation of (x, -y, -z, w), and both describe the same
            // rotation. This is the original rotation mirrored across the x = 0 plane.
            otherPart.transform.localRotation = new Quaternion(
                 part.transform.localRotation.x * -1.0f,
                 part.transform.localRotation.y,
                 part.transform.localRotation.z,
                 part.transform.localRotation.w * -1.0f);

            Vector3 reflectedPos = part.transform.position;
            reflectedPos.x *= -1.0f;
            otherPart.transform.position = reflectedPos;

            _generatingShip.PartManager.AddPart(otherPart, _generatingShip.transform.InverseTransformPoint(otherPart.transform.position));
        }

        // A second connector is built between the connections FindPairedConnection returns for
        // each end. This step runs whether or not a mirror copy was created above.
        FO_PG_Connection otherConA = details.ConnectionA.Owner.FindPairedConnection(details.ConnectionA);
        FO_PG_Connection otherConB = details.ConnectionB.Owner.FindPairedConnection(details.ConnectionB);

        yield return StartCoroutine(GenerateConnectionPair(otherConA, otherConB));

        FO_PG_ConnectionPair otherConPair = _generatedPair;
        _generatedPair = null;
        _generatingShip.PartManager.AddConnectionPair(otherConPair, true);

        // Only reaching this point keeps the placement loops running for another secondary part.
        _addPartsetSuccessful = true;
    }

    /// <summary>
    /// Returns the two connections to join, or null once totalRejections tries have failed. On
    /// success the part is already moved and rotated. isOnXAxis reports that the part was snapped
    /// to the centre line.
    /// </summary>
    FO_PG_ConnectionPair_Details PlacePart( FO_PG_ShipPart part, Vector3 basicRotEuler, out bool isOnXAxis, int totalRejections = 20 )
    {
        isOnXAxis = false;

        // Ship bounds are computed once per call because the ship does not change while this part
        // is being placed.
        Bounds shipBounds    = CalculateBounds();
        bool hasReflectedCon = part.CheckForReflectedConnections();
        List<FO_PG_Connection> unusedConnections = FindUnusedConnections();

        FO_PG_ConnectionPair_Details retDetails = new FO_PG_ConnectionPair_Details();

        // The new part's connection is picked once. Each try below only re-picks the ship-side
        // connection.
        retDetails.ConnectionB = CX_Utility.SelectRandom( part.Connections );

        while ( totalRejections > 0 )
        {
            isOnXAxis = false;
            retDetails.ConnectionA = CX_Utility.SelectRandom( unusedConnections );
            // Rotates the part so its chosen connection faces straight back toward the ship
            // connection it will join.
            part.transform.localRotation = Quaternion.FromToRotation( retDetails.ConnectionB.Normal, -retDetails.ConnectionA.WorldNormal );

            Vector3 normal = retDetails.ConnectionA.WorldNormal;
            float distanceToPart = 0.0f;
            // Uses the dominant axis of the normal: it adds both parts' half-sizes on that axis
            // and stretches the sum by 1/|component|. Example: normal (0.8, 0.6, 0) with x extents
            // 1 and 2 gives 3 × 1.25 = 3.75 along the normal, which covers exactly 3 on x.
            if( Mathf.Abs( normal.x ) > Mathf.Abs( normal.y ) && Mathf.Abs( normal.x ) > Mathf.Abs( normal.z ) )
            {
                distanceToPart = ( normal / normal.x ).magnitude * ( part.WorldBounds.extents.x + retDetails.ConnectionA.Owner.WorldBounds.extents.x );
            }
            else if( Mathf.Abs( normal.y ) > Mathf.Abs( normal.z ) )
            {
                distanceToPart = ( normal / normal.y ).magnitude * ( part.WorldBounds.extents.y + retDetails.ConnectionA.Owner.WorldBounds.extents.y );
            }
            else
            {
                distanceToPart = ( normal / normal.z ).magnitude * ( part.WorldBounds.extents.z + retDetails.ConnectionA.Owner.WorldBounds.extents.z );
            }

            float xSize  =   part.WorldBounds.extents.x;
            float   min  = distanceToPart + FO_GameData.Instance.ConnectionPair_minPartSpacing;
            float   max  = distanceToPart + FO_GameData.Instance.ConnectionPair_minPartSpacing * 2.0f;
            // The gap beyond touching distance is between one and two spacings, measured from the
            // owning part's position along the connection normal.
            part.transform.position = retDetails.ConnectionA.Owner.transform.position + retDetails.ConnectionA.WorldNormal * Mathf.Lerp(min, max, Random.value);

            // A part whose distance from x = 0 is smaller than its own half-width would overlap
            // its mirror copy at -x.
            if( Mathf.Abs( part.transform.localPosition.x ) < xSize )
            {
                // If the part is too close to the center line, try to place it on the center line instead
                bool partAssigned = false;
                if( hasReflectedCon )
                {
                    FO_PG_Connection unusedConnection = null;
                    List<FO_PG_Connection> localUnusedConnections = part.Connections;
                    // Connections are removed in reflected pairs. The loop ends with a connection
                    // only when it finds one whose reflection is missing. If every connection has
                    // a reflection, the list empties and the centre-line option is refused.
                    // part.Connections hands out a copy, so the part keeps all its connections.
                    while( localUnusedConnections.Count > 0 )
                    {
                        unusedConnection = CX_Utility.SelectRandom(localUnusedConnections);
                        FO_PG_Connection reflectedConnection = part.FindReflectedConnection(unusedConnection.Normal);
                        if( reflectedConnection == null ) { break; }

                        localUnusedConnections.Remove(reflectedConnection);
                        localUnusedConnections.Remove(unusedConnection);
                        unusedConnection = null;
                    }

                    if( unusedConnection != null )
                    {
                        isOnXAxis = true;
                        part.transform.localPosition = new Vector3(0.0f, part.transform.localPosition.y, part.transform.localPosition.z);
                        // On the centre line the part keeps its y and z, loses its rotation, and
                        // is rejoined to the ship through the closest pair of connections.
                        part.transform.localRotation = Quaternion.identity;

                        FO_PG_Connection otherConA;
                        FO_PG_Connection otherConB;

                        FindClosestConnections(retDetails.ConnectionA.Owner, part, out otherConA, out otherConB);

                        // Replacing the details also changes ConnectionB. Any later try in this
                        // call keeps otherConB as the part's connection.
                        retDetails = new FO_PG_ConnectionPair_Details();
                        retDetails.ConnectionA = otherConA;
                        retDetails.ConnectionB = otherConB;

                        partAssigned = true;
                    }
                }

                if( !partAssigned )
                {
                    // Parts that sit near the centre line but cannot be centred use up one
                    // rejection and are moved again.
                    totalRejections--;
                    if( totalRejections <= 0 ) { return null; }

                    continue;
                }
            }

            // If this part touches any other parts which are currently on the ship...
            bool isOverlapping = false;
            foreach ( FO_PG_ShipPart          shipPart in _generatingShip.PartManager.Parts )
            {
                if (shipPart.IntersectObject.IntersectsGeneral(part.IntersectObject))
                {
                    // Overlaps are drawn in blue for the existing part and red for the new part,
                    // for debugging.
                    shipPart.IntersectObject.Draw(Color.blue, 0.1f, false);
                    part    .IntersectObject.Draw(Color.red,  0.1f, false);
                    isOverlapping = true;
                    break;
                }
            }

            if( !isOverlapping )
            {
                // If the ship including this part still fits within the ship size...
                Bounds spaceBounds = new Bounds(shipBounds.center, shipBounds.size);
                spaceBounds.Encapsulate(part.WorldBounds);

                // Example: with _shipSize (5, 3, 8), combined bounds 5.2 wide on x fail this
                // check, so the try counts as a rejection.
                if (IsInBounds(spaceBounds)) { break; }
            }

            totalRejections--;
            if( totalRejections <= 0 ) { return null; }
        }

        return retDetails;
    }

    void GenerateTwinComponents( FO_PG_ShipPart part, FO_PG_ShipPart pair, FO_PG_Connection con, FO_PG_Connection pairedCon, FO_ShipComponentType componentType )
    {
        // managerB is null when there is no paired connection. Both callers pass a non-null
        // pairedCon.
        FO_ComponentManager managerA = part.FindManager( con );
        FO_ComponentManager managerB = pairedCon == null ? null : pair.FindManager( pairedCon );

        // The size falls back from 2x2 to 1x2 whenever there is no prefab of that size or it does
        // not fit on both sides. At size 0 the loop ends with nothing placed.
        int sizeX = 2;
        int sizeZ = 2;
        FO_ShipComponent prefab = FO_GameData.Instance.GetComponentPrefab( componentType, sizeX, sizeZ );

        // The counter is decremented before the check, so the body runs at most 9 times. In
        // practice the size fallback ends the loop first.
        int attempts = 10;
        bool tryAgain = true;
        while( tryAgain )
        {
            attempts--;
            if( attempts <= 0 ) { break; }

            if( prefab == null )
            {
                sizeX--;
                tryAgain = ( sizeX > 0 );
                prefab = FO_GameData.Instance.GetComponentPrefab( componentType, sizeX, sizeZ );
            }
            else
            {
                tryAgain = false;
                FO_ComponentPlacementOption optionA = SelectPlacementOption_Twin( managerA, prefab );
                if( optionA == null )
                {
                    sizeX--;
                    tryAgain = ( sizeX > 0 );
                    prefab = FO_GameData.Instance.GetComponentPrefab( componentType, sizeX, sizeZ );
                }
                else
                {
                    FO_ComponentPlacementOption optionB = FindAnalogousPlacementOption( managerA, managerB, optionA, prefab );
                    if( optionB == null )
                    {
                        sizeX--;
                        tryAgain = ( sizeX > 0 );
                        prefab = FO_GameData.Instance.GetComponentPrefab( componentType, sizeX, sizeZ );
                    }
                    else
                    {
                        // Components are added only when both sides have room, so a mirrored pair
                        // never ends up with a component on one side only.
                        AddComponent( managerA, prefab, optionA );
                        AddComponent( managerB, prefab, optionB );
                        tryAgain = false;
                    }
                }
            }
        }
    }

    FO_ComponentPlacementOption SelectPlacementOption_Twin( FO_ComponentManager componentManager, FO_ShipComponent prefab )
    {
        // Returns null when no free area fits the prefab footprint.
        List<FO_ComponentPlacementOption> options = componentManager.Grid.FindAvailableAreas( prefab.BaseSizeX, prefab.BaseSizeZ );
        if( options.Count == 0 ) { return null; }
        
        // Select the option furthest from the origin
        float magnitude = 0.0f;
        // Picks the free area farthest from the world origin, which puts twin components toward
        // the outside of the ship. On a tie the first one found wins.
        float bestMagnitude = float.MinValue;
        FO_ComponentPlacementOption bestOption = null;
        foreach( FO_ComponentPlacementOption option in options )
        {
            magnitude = componentManager.transform.TransformPoint( option.LocalLocation ).sqrMagnitude;
            if( magnitude > bestMagnitude )
            {
                bestMagnitude = magnitude;
                bestOption = option;
            }
        }

        return bestOption;
    }

    FO_ComponentPlacementOption FindAnalogousPlacementOption( FO_ComponentManager componentManager, FO_ComponentManager otherComponentManager, FO_ComponentPlacementOption selectedOption, FO_ShipComponent prefab )
    {
        // Calc position with x flipped
        Vector3 reflectedPosition = componentManager.transform.TransformPoint( selectedOption.LocalLocation );
        reflectedPosition.x *= -1.0f;
        reflectedPosition = otherComponentManager.transform.InverseTransformPoint(reflectedPosition);

        // Obtain list of available spaces in the other manager
        List<FO_ComponentPlacementOption> options = otherComponentManager.Grid.FindAvailableAreas( prefab.BaseSizeX, prefab.BaseSizeZ );

        // Select the option closest to the reflected position
        float magnitude     =  0.0f;
        // The closest free area is chosen however far away it is. Null is returned only when the
        // other grid has no room at all.
        float bestMagnitude = float.MaxValue;
        FO_ComponentPlacementOption bestOption = null;
        foreach( FO_ComponentPlacementOption option in options )
        {
            magnitude = ( option.LocalLocation - reflectedPosition ).sqrMagnitude;
            if( magnitude < bestMagnitude )
            {
                bestMagnitude = magnitude;
                bestOption = option;
            }
        }

        return bestOption;
    }

    //  Thruster Methods
    //-------------------------
    void AddRandomThrusters()
    {
        // Holds both members of each mirrored connection pair, so every pair gets a single engine
        // roll and, at most, one twin placement.
        HashSet<FO_PG_Connection> visitedCons = new HashSet<FO_PG_Connection>();

        float dotProd;
        FO_PG_ShipPart pairedPart    = null;
        FO_PG_Connection pairedCon = null;
        foreach ( FO_PG_ShipPart part in _generatingShip.PartManager.Parts )
        {
            // A self-paired part is centred, so its connections get centred components instead of
            // twins.
            pairedPart = ( part.PairedPart == part ) ? null : part.PairedPart;
            foreach ( FO_PG_Connection con in part.Connections )
            {
                // Connections already joined to another part are skipped. Only free faces can
                // carry engines.
                if( con.IsConnected || visitedCons.Contains(con) ) { continue; }

                visitedCons.Add(con);
                if( pairedPart != null )
                {
                    pairedCon = FindConnectionPair( con, pairedPart );
                    visitedCons.Add(pairedCon);
                }

                dotProd = Vector3.Dot( con.WorldNormal, Vector3.back );
                // Random.Range(-1, 1) makes the chance (dot + 1) / 2. A face pointing straight
                // back always gets an engine, a sideways face half the time, and a forward face
                // never.
                if( dotProd > Random.Range(-1.0f, 1.0f) )
                {
                    if ( pairedPart != null && pairedCon != null ) { GenerateTwinComponents   ( part, pairedPart, con, pairedCon, FO_ShipComponentType.Engine ); }
                    else                                             { GenerateCenteredComponent( part, con,                      FO_ShipComponentType.Engine ); }
                }
            }
        }
    }

    /// <summary>
    /// Mirrors con's world position across x = 0 and returns the connection on pair nearest to that
    /// point, or null if pair has no connections.
    /// </summary>
    FO_PG_Connection FindConnectionPair( FO_PG_Connection con, FO_PG_ShipPart pair )
    {
        FO_PG_Connection retCon = null;
        float magnitude     =  0.0f;
        float bestMagnitude = float.MaxValue;
        
        Vector3 conX = con.transform.position;
        conX.x *= -1.0f;
        foreach( FO_PG_Connection pairCon in pair.Connections )
        {
            magnitude = ( pairCon.transform.position - conX ).sqrMagnitude;
            if( magnitude < bestMagnitude )
            {
                bestMagnitude = magnitude;
                retCon = pairCon;
            }
        }

        return retCon;
    }

    //  Weapons Methods
    //--------------------
    void GenerateCenteredComponent( FO_PG_ShipPart part, FO_PG_Connection con, FO_ShipComponentType componentType )
    {
        // After a success tryAgain stays true, so the grid keeps filling with copies of the
        // current size. The size only shrinks, from 2x2 to 1x2, when nothing more fits. The loop
        // runs at most 9 times.
        FO_ComponentManager manager = part.FindManager( con );

        int sizeX = 2;
        int sizeZ = 2;
        FO_ShipComponent prefab = FO_GameData.Instance.GetComponentPrefab( componentType, sizeX, sizeZ );

        int attempts = 10;
        bool tryAgain = true;
        while ( tryAgain )
        {
            attempts--;
            if( attempts <= 0 ) { break; }

            if( prefab == null )
            {
                sizeX--;
                tryAgain = ( sizeX > 0 );
                prefab = FO_GameData.Instance.GetComponentPrefab( componentType, sizeX, sizeZ );
            }
            else
            {
                List<FO_ComponentPlacementOption> options = SelectPlacementOption_Single( manager, prefab );
                if( options.Count == 0 ) 
                {
                    sizeX--;
                    tryAgain = ( sizeX > 0 );
                    prefab = FO_GameData.Instance.GetComponentPrefab( componentType, sizeX, sizeZ );
                }
                else
                {
                    // Places one component for a centred spot, or two for a mirrored pair of
                    // spots.
                    foreach( FO_ComponentPlacementOption option in options ) { AddComponent( manager, prefab, option ); }
                    tryAgain = true;
                }
            }
        }
    }

    List<FO_ComponentPlacementOption> SelectPlacementOption_Single( FO_ComponentManager componentManager, FO_ShipComponent prefab )
    {
        // Tries a single spot within 0.01 of the grid's local x = 0 first. Failing that, it looks
        // for two free spots at mirrored x. It returns an empty list when neither exists.
        List<FO_ComponentPlacementOption> options = componentManager.Grid.FindAvailableAreas( prefab.BaseSizeX, prefab.BaseSizeZ );

        // Select the option closest to center and return a list of one element
        List<FO_ComponentPlacementOption> retOptions;
        foreach( FO_ComponentPlacementOption option in options )
        {
            if( Mathf.Abs( option.LocalLocation.x ) < 0.01f )
            {
                retOptions = new List<FO_ComponentPlacementOption>();
                retOptions.Add(option);
                return retOptions;
            }
        }

        // Otherwise, look for a pair of options mirrored across the center line
        foreach( FO_ComponentPlacementOption option in options )
        {
            // Only spots more than the prefab's base x size from the centre are paired with a
            // mirrored spot.
            if( Mathf.Abs( option.LocalLocation.x ) > prefab.BaseSizeX - 0.01f )
            {
                Vector3 reflectedPosition = option.LocalLocation;
                reflectedPosition.x *= -1.0f;
                foreach( FO_ComponentPlacementOption option2 in options )
                {
                    if( option == option2 ) { continue; }
                    // The mirrored spot must match within 0.01 units to count.
                    if( ( option2.LocalLocation - reflectedPosition ).magnitude < 0.01f )
                    {
                        retOptions = new List<FO_ComponentPlacementOption>();
                        retOptions.Add(option);
                        retOptions.Add(option2);
                        return retOptions;
                    }
                }
            }
        }

        return new List<FO_ComponentPlacementOption>();
    }

    void AddComponent( FO_ComponentManager manager, FO_ShipComponent prefab, FO_ComponentPlacementOption option )
    {
        // Each placement gets a fresh instance of the prefab. The manager receives that instance,
        // never the prefab itself.
        FO_ShipComponent newComponent = Instantiate<FO_ShipComponent>( prefab );
        manager.AddComponent( newComponent, option );
    }

    void AddRandomWeapons()
    {
        HashSet<FO_PG_Connection> visitedCons = new HashSet<FO_PG_Connection>();

        float dotProd;
        FO_PG_ShipPart pairedPart    = null;
        FO_PG_Connection pairedCon = null;
        int weaponCount = 0;
        foreach(FO_PG_ShipPart part in _generatingShip.PartManager.Parts)
        {
            pairedPart = ( part.PairedPart == part ) ? null : part.PairedPart;
            foreach(FO_PG_Connection con in part.Connections)
            {
                if( con.IsConnected || visitedCons.Contains( con ) ) { continue; }

                visitedCons.Add( con );
                if( pairedPart != null )
                {
                    pairedCon = FindConnectionPair( con, pairedPart );
                    visitedCons.Add( pairedCon );
                }

                // Random.Range(0.5, 1) means a face more than 60 degrees off forward (dot below
                // 0.5) never gets a weapon. A dot of 0.75 gets one about half the time.
                dotProd = Vector3.Dot( con.WorldNormal, Vector3.forward );
                if( dotProd > Random.Range(0.5f, 1.0f) )
                {
                    if( pairedPart != null && pairedCon != null ) 
                    { 
                        GenerateTwinComponents   ( part, pairedPart, con, pairedCon, FO_ShipComponentType.Laser_Blaster ); 
                        // The count rises by 2 for twins and by 1 for centred weapons, even if
                        // nothing could actually be placed.
                        weaponCount += 2;
                    }
                    else 
                    { 
                        weaponCount++;
                        GenerateCenteredComponent( part, con,                      FO_ShipComponentType.Laser_Blaster ); 
                    }
                }

                // The search stops after the first connection, or mirrored pair, chosen for
                // weapons. This break and the one below end both loops.
                if( weaponCount > 0 ) { break; }
            }

            if( weaponCount > 0 ) { break; }
        }
    }

    //  Part Generation Methods
    //----------------------------
    IEnumerator GeneratePart( FO_PG_ShipPart prefab )
    {
        // Switches back to the game's random state while the part builds across frames, so outside
        // code drawing numbers then cannot advance the ship's sequence. It must be called while
        // the ship's state is active.
        RestoreSeed();
        // The part is rebuilt from the prefab's own seed and build type. It stays invisible while
        // the ship is assembled.
        _generatedPart = FO_PG_ShipPart.Generate( prefab.Seed, prefab.BuildType );
        _generatedPart.SetPartConfiguration( FO_PartConfiguration.Build_Invisible );
        _generatedPart.Rebuild();

        while( !_generatedPart.IsInitialized ) { yield return new WaitForEndOfFrame(); };
        // Reinstalls the ship's sequence so the caller continues drawing from it.
        StoreSeed();
    }

    IEnumerator GenerateConnectionPair( FO_PG_Connection conA, FO_PG_Connection conB )
    {
        RestoreSeed();
        // The pair's length is the straight-line world distance between the two connections at the
        // moment of the call.
        FO_PG_ConnectionPair_Details connectionPairDetails = new FO_PG_ConnectionPair_Details(conA, conB, (conA.transform.position - conB.transform.position).magnitude);
        _generatedPair = FO_PG_ConnectionPair.Instantiate( connectionPairDetails );
        _generatedPair.SetPartConfiguration( FO_PartConfiguration.Build_Invisible );
        _generatedPair.Rebuild();

        while ( !_generatedPair.IsInitialized ) { yield return new WaitForEndOfFrame(); };
        StoreSeed();
    }

    //  Methods :: Helpers
    //-----------------------
    bool IsInBounds( Bounds bounds )
    {
        // Only the size of the bounds is compared with _shipSize, so the ship may sit anywhere as
        // long as it fits. A size exactly equal to the limit passes.
        if( bounds.size.x > _shipSize.x ) { return false; }
        if( bounds.size.y > _shipSize.y ) { return false; }
        if( bounds.size.z > _shipSize.z ) { return false; }
        return true;
    }

    Bounds CalculateBounds()
    {
        // An empty ship gives zero-size bounds at the builder's own position.
        if( _generatingShip.PartManager.Parts.Count == 0 )
        {
            return new Bounds( transform.position, Vector3.zero );
        }

        List<FO_PG_ShipPart> parts  = _generatingShip.PartManager.Parts;
        // Only parts count toward the bounds. Connection pairs are left out.
        Bounds              retVal  = new Bounds( parts[0].WorldBounds.center, parts[0].WorldBounds.size );
        for (int i = 1; i < parts.Count; i++) { retVal.Encapsulate( parts[i].WorldBounds ); }

        return retVal;
    }

    /// <summary>
    /// Returns every free connection on the ship, best-ranked first. The rank favours normals along
    /// the axis that has the most room left.
    /// </summary>
    List<FO_PG_Connection> FindPrioritizedConnectionList()
    {
        List<AxisInfo> priority = PopulateAxisInfo();

        List<ConnectionRanking> conRankings = new List<ConnectionRanking>();
        foreach( FO_PG_ShipPart part in _generatingShip.PartManager.Parts )
        {
            foreach( FO_PG_Connection con in part.Connections )
            {
                if( !con.IsConnected ) { conRankings.Add( new ConnectionRanking( con, priority ) ); }
            }
        }

        // Sort the rankings highest to lowest
        conRankings.Sort( ( ConnectionRanking conRank1, ConnectionRanking conRank2 ) => { return conRank2.Evaluation.CompareTo(conRank1.Evaluation); } );

        // Return the rankings as a list of connections
        List<FO_PG_Connection> retCons = new List<FO_PG_Connection>();
        for( int i = 0; i < conRankings.Count; i++ ) { retCons.Add( conRankings[i].Connection ); }

        return retCons;
    }

    List<AxisInfo> PopulateAxisInfo()
    {
        Bounds shipBounds = CalculateBounds();
        List<AxisInfo> retAxes = new List<AxisInfo>();
        // Completion is the fraction of the size limit already used per axis. The 0.01 keeps it
        // above zero, so an empty ship still orders its axes, largest limit first. Example: bounds
        // (2, 3, 4) against (5, 3, 8) give x 0.402, y 1.003 and z 0.50125.
        retAxes.Add( new AxisInfo( Vector3.right,   (shipBounds.size.x + 0.01f) / _shipSize.x ) );
        retAxes.Add( new AxisInfo( Vector3.up,      (shipBounds.size.y + 0.01f) / _shipSize.y ) );
        retAxes.Add( new AxisInfo( Vector3.forward, (shipBounds.size.z + 0.01f) / _shipSize.z ) );

        // Sort axesInfo by the shortest completion axis
        retAxes.Sort( ( AxisInfo axisInfo1, AxisInfo axisInfo2 ) => { return axisInfo1.Completion.CompareTo( axisInfo2.Completion ); } );

        return retAxes;
    }

    /// <summary>
    /// Checks every pair of connections and returns the two with the smallest world distance. Both
    /// results stay null if either part has no connections.
    /// </summary>
    void FindClosestConnections( FO_PG_ShipPart partA, FO_PG_ShipPart partB, out FO_PG_Connection otherConA, out FO_PG_Connection otherConB )
    {
        otherConA = null;
        otherConB = null;

        float bestMagnitude = float.MaxValue;

        List<FO_PG_Connection> conA = partA.Connections;
        List<FO_PG_Connection> conB = partB.Connections;
        float magnitude = 0.0f;
        for( int a = 0; a < conA.Count; a++ )
        {
            for( int b = 0; b < conB.Count; b++ )
            {
                magnitude = ( conA[a].transform.position - conB[b].transform.position ).sqrMagnitude;
                if( magnitude < bestMagnitude )
                {
                    bestMagnitude = magnitude;
                    otherConA = conA[a];
                    otherConB = conB[b];
                }
            }
        }
    }

    /// <summary>
    /// Includes free connections on every registered part, mirror copies included.
    /// </summary>
    List<FO_PG_Connection> FindUnusedConnections()
    {
        List<FO_PG_Connection> retCons = new List<FO_PG_Connection>();
        foreach( FO_PG_ShipPart part in _generatingShip.PartManager.Parts )
        {
            foreach( FO_PG_Connection con in part.Connections )
            {
                if( !con.IsConnected ) { retCons.Add( con ); }
            }
        }

        return retCons;
    }

    float RandomRot()
    {
        // Returns an angle in degrees between -15 and 15. Because SmoothStep eases the random
        // value, angles near ±15 come up more often than angles near 0.
        return Mathf.SmoothStep( -15.0f, 15.0f, Random.value );
    }

    private class AxisInfo
    {
        public Vector3 Axis = Vector3.right;
        /// <summary>
        /// Fraction of _shipSize already used on this axis, set by PopulateAxisInfo.
        /// </summary>
        public float Completion;

        public AxisInfo( Vector3 axis, float completion )
        {
            Axis = axis;
            Completion = completion;
        }
    }

    private class ConnectionRanking
    {
        public FO_PG_Connection Connection;
        public float Evaluation;

        public ConnectionRanking( FO_PG_Connection connection, List<AxisInfo> priority )
        {
            Connection = connection;

            // Weights alignment with the three priority axes by 1, 0.5 and 0.25. A normal along
            // the least-filled axis scores 1, and one along the fullest axis scores 0.25.
            Evaluation = Mathf.Abs( Vector3.Dot( connection.WorldNormal, priority[0].Axis ) ) + 
                         Mathf.Abs( Vector3.Dot( connection.WorldNormal, priority[1].Axis ) ) * 0.5f + 
                         Mathf.Abs( Vector3.Dot( connection.WorldNormal, priority[2].Axis ) ) * 0.25f;
        }
    }
}
