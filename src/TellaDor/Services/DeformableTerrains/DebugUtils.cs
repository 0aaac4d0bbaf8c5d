/*
 * Debug companion for a DeformableTerrain. Once the terrain reports it is initialized, a developer
 * can pick a sample from the Inspector or with the arrow keys, queue one action on it through
 * ExecuteSelectedAction, and watch the terrain drawn as gizmos and labels. Update handles arrow
 * input and timed volume logging. FixedUpdate runs the queued action on the next physics step.
 * OnDrawGizmos and OnGUI draw the current state. The per-frame methods return early until
 * initialization has stored the terrain's size and neighbour data, which give every sample loop
 * here its grid bounds.
 */
using System;
using UnityEngine;

namespace TellaDor.Services.DeformableTerrains
{
    /// <summary>
    /// RequireComponent makes Unity add a DeformableTerrain to this object, so GetComponent in
    /// Start always has a terrain to subscribe to.
    /// </summary>
    [RequireComponent(typeof(DeformableTerrain))]
    public class DebugUtils : MonoBehaviour
    {
        /// <summary>
        /// Picks the branch FixedUpdate's switch runs the next time a queued action is consumed.
        /// </summary>
        public enum ActionType
        {
            CREATE_RANDOM_PARTICLE, CREATE_PARTICLES, CREATE_FAKE_PARTICLE, SET_HEIGHT, SET_HEIGHT_OFFSET, SET_HEIGHT_AND_ERODE, MERGE_PARTICLE, CUT,
            CUT_ALL, ERODE, ERODE_ALL, MOVE_FAKE_PARTICLE_TO_LOWEST_POSITION_ON_SAMPLE
        }

        /// <summary>
        /// Picks how DrawDiscreteMesh colours each sample box, unless the box is the highlighted
        /// current sample.
        /// </summary>
        public enum DiscreteDrawMode
        {
            ACTIVE_SAMPLES, BLOCKED_SAMPLES, NEEDS_EROSION_CHECK, MODIFIED_SAMPLES, ACCUMULATED_CUT, COMPACTION_LEVEL
        }

        /// <summary>
        /// Returns the cached terrain. It is null until Start runs, except when OnDrawGizmos
        /// fetches it early because DrawNeighbours is set.
        /// </summary>
        public DeformableTerrain Terrain
        {
            get { return _terrain; }
        }

        [HideInInspector]
        public Texture2D GradientTexture;

        private DeformableTerrain _terrain;
        private Manager _manager;
        /// <summary>
        /// Read from the terrain in OnTerrainInitialized. Sample counts, sample sizes and particle
        /// size used by every loop and box here come from it.
        /// </summary>
        private DeformableTerrain.SizeDataStruct _terrainSizeData;
        /// <summary>
        /// Passed by ref with the size data to NeighbourUtils in the CUT action, to find which
        /// terrain owns a sample index.
        /// </summary>
        private DeformableTerrain.NeighbourDataStruct _terrainNeighbourData;
        private GUIStyle _style;

        [Header("GLOBAL")]
        [Tooltip("Writes on the console information about the current volume status of the terrain")]
        public bool PrintVolumeInformation = false;
        /// <summary>
        /// Time in seconds, accumulated from Time.deltaTime in Update. A print happens once the
        /// counter is strictly greater than this value.
        /// </summary>
        [Tooltip("How often it prints stuff on the console")]
        public float PrintUpdateTime = 1;
        [Tooltip("Add text over every terrain")]
        public bool DrawNeighbours = false;
        [Tooltip("Paints a line on each cell pointing at the direction soil is moving towards")]
        public bool drawGradients = false;
        [Header("BOUNDING BOX OPTIONS")]
        [Tooltip("Show the biggest bounding box of the terrain")]
        public bool drawMaximumBoundingBox = false;
        [Tooltip("Color of the maximum bounding box")]
        public Color maximumBoundingBoxColor = Color.red;
        [Tooltip("Show the bounding box of the terrain")]
        public bool drawBoundingBox = false;
        [Tooltip("Color of the bounding box")]
        public Color boundingBoxColor = Color.black;

        [Header("DISCRETE SHADING OPTIONS")]
        [Tooltip("Draw a mesh made out of boxes that represent the samples of the terrain. Disable the Terrain Renderer to see it better.")]
        public bool drawDiscreteMesh = false;
        [Tooltip("The height of the boxes")]
        public float representationHeight = 0.1f;
        [Tooltip("the separation between boxes")]
        [Range(0f, 1f)]
        public float representationWidthOffset = .8f;
        [Tooltip("The type of effects to test. Read the script to see the list of actions")]
        public DiscreteDrawMode discreteDrawMode;
        // This is the base color
        [Tooltip("Color of the non active samples")]
        public Color sampleBaseColor = Color.white;
        // This is the color used for some of the options, like Active, Blocked, etc
        [Tooltip("Color of the non active samples for certain SampleStatus")]
        public Color drawSampleStatusColor = Color.green;
        [Tooltip("Color for the compaction values from 0 to 1")]
        public Gradient compactionColorGradient = new Gradient();
        [Tooltip("Color for the accumulation cut color values from 0 to 1")]
        public Gradient accumulatedCutColorGradient = new Gradient();
        [Tooltip("Color for the erosion values from 0 to 1 = 0 to 90 degrees")]
        public Gradient erosionSlopeColorGradient = new Gradient();

        [Header("ACTIONS")]
        [Tooltip("The type of effects to test. Read the script to see the list of actions")]
        public ActionType actionToPerform;
        /// <summary>
        /// Not clamped anywhere. Arrow keys can move it outside the grid, where gizmos draw it blue
        /// and actions receive the raw index.
        /// </summary>
        public int CurrentSampleX;
        public int CurrentSampleZ;
        [Tooltip("If you press the keyboard arrows on the Game window the selected sample will change")]
        public bool SelectSampleWithArrows = false;
        [Tooltip("The current sample will be highlighted as a little box on the terrain")]
        public bool DrawCurrentSample = false;
        [Tooltip("Display the height, compaction of the current sample in the Game view")]
        public bool DisplayCurrentSampleData = false;
        /// <summary>
        /// Multiplied by ParticleDiameter to give the column height passed to CreateParticleColumn
        /// in the CREATE_PARTICLES action.
        /// </summary>
        public int NumberOfParticlesToGenerate = 1;
        [Tooltip("The height offset from the ground to start creating the column of particles")]
        public float startHeightOffset = 0;
        [Tooltip("Height is given from 0 to 1 (maximum height on terrain settings) or in world space units")]
        public bool IsHeightNormalized = false;
        /// <summary>
        /// Used by the three height-setting actions, read as 0 to 1 or as world units according to
        /// IsHeightNormalized.
        /// </summary>
        public float Height;
        [Range(-0.5f, 0.5f)]
        [Tooltip("Where it is around the center of the sample (-0.5 on the left, 0.5 on the right)")]
        public float xPercentage;
        [Range(-0.5f, 0.5f)]
        [Tooltip("Where it is around the center of the sample (-0.5 on the bottom, 0.5 on the top)")]
        public float zPercentage;
        [Tooltip("The offset between pairs of vertices for the double mesh. Has to be more than 0")]
        public float doubleMeshOffset;
        [Tooltip("The volume assigned to each of the generated particles. Set to 0 to use original.")]
        public float ParticleVolumeOverride;

        /// <summary>
        /// Set by ExecuteSelectedAction and cleared by FixedUpdate. Several calls before the next
        /// physics step therefore produce a single action.
        /// </summary>
        private bool _actionPressed;
        /// <summary>
        /// Set only by OnTerrainInitialized. Update and FixedUpdate do nothing while it is false.
        /// </summary>
        private bool _isTerrainInitialized;
        /// <summary>
        /// Sphere created on first use by the MOVE_FAKE_PARTICLE_TO_LOWEST_POSITION_ON_SAMPLE
        /// action and reused after that.
        /// </summary>
        private Transform fakeParticleTransform;


        private void Start()
        {
            // Logs a warning with the GameObject's name when this component starts while active
            // and enabled.
            if (isActiveAndEnabled)
            {
                Debug.LogWarning("Deformable Terrains Debug Utils component is active on object:" + name + ". Please note this is only for debug and should be disabled.");
            }
            _manager = FindObjectOfType<Manager>();
            _terrain = GetComponent<DeformableTerrain>();
            // Subscribes first, then checks IsInitialized. If the terrain finished initializing
            // before this Start, its event will not be raised for this handler, so the handler is
            // called directly.
            _terrain.InitializedEvent += OnTerrainInitialized;
            if (_terrain.IsInitialized)
            {
                OnTerrainInitialized();
            }
        }

        private void OnTerrainInitialized()
        {
            _isTerrainInitialized = true;
            _terrainSizeData = _terrain.SizeData;
            _terrainNeighbourData = _terrain.NeighbourData;
            _style = new GUIStyle();
            // Larger font used by the on-screen labels in OnGUI.
            _style.fontSize = 20;

            sampleCompactionColors = new Color[_terrainSizeData.NumSamplesX * _terrainSizeData.NumSamplesZ];
            GradientTexture = new Texture2D(_terrainSizeData.NumSamplesX, _terrainSizeData.NumSamplesZ);

            // The handler removes itself, so it runs at most once per subscription.
            _terrain.InitializedEvent -= OnTerrainInitialized;
        }


        private void FixedUpdate()
        {
            if (!_isTerrainInitialized)
            {
                return;
            }

            if (_actionPressed)
            {
                // The flag is cleared before the switch, so an action that throws is not retried
                // on every later physics step.
                _actionPressed = false;
                // Only the random-particle case uses this generator. Next(0, n) excludes n, so it
                // always returns a valid sample index from 0 to n-1.
                System.Random RNG = new System.Random();
                switch (actionToPerform)
                {
                    case ActionType.CREATE_RANDOM_PARTICLE:
                        // A random sample gets a column exactly one particle diameter high.
                        _terrain.CreateParticleColumn(_manager.PendingParticlesData, RNG.Next(0, _terrainSizeData.NumSamplesX), RNG.Next(0, _terrainSizeData.NumSamplesZ), _terrainSizeData.ParticleDiameter);
                        break;
                    case ActionType.CREATE_PARTICLES:
                        // Column height is diameter times count. For example, diameter 0.1 and 5
                        // particles give 0.5, starting startHeightOffset above the ground.
                        _terrain.CreateParticleColumn(_manager.PendingParticlesData, CurrentSampleX, CurrentSampleZ, _terrainSizeData.ParticleDiameter * NumberOfParticlesToGenerate, false, startHeightOffset);
                        break;
                    case ActionType.SET_HEIGHT:
                        TerrainSetOperationData setData = new TerrainSetOperationData(CurrentSampleX, CurrentSampleZ, Height, IsHeightNormalized);
                        ITerrainSetOperation setOperation = new DeformableTerrain.SetHeightOperation();
                        _terrain.ExecuteSetOperation(ref setOperation, ref setData);
                        break;
                    case ActionType.SET_HEIGHT_OFFSET:
                        TerrainSetOperationData setHeightOffsetData = new TerrainSetOperationData(CurrentSampleX, CurrentSampleZ, Height, IsHeightNormalized);
                        ITerrainSetOperation setHeightOffsetOperation = new DeformableTerrain.SetHeightOffsetOperation();
                        _terrain.ExecuteSetOperation(ref setHeightOffsetOperation, ref setHeightOffsetData);
                        break;
                    case ActionType.SET_HEIGHT_AND_ERODE:
                        // Sets the height first, then flags the same sample NeedsErosionCheck, so
                        // erosion sees the new height when it handles the flag.
                        TerrainSetOperationData setHeightData = new TerrainSetOperationData(CurrentSampleX, CurrentSampleZ, Height, IsHeightNormalized);
                        ITerrainSetOperation setHeightOperation = new DeformableTerrain.SetHeightOperation();
                        _terrain.ExecuteSetOperation(ref setHeightOperation, ref setHeightData);
                        TerrainSetOperationData setStatusData = new TerrainSetOperationData(CurrentSampleX, CurrentSampleZ, 0, false, DeformableTerrain.SampleStatus.NeedsErosionCheck, true);
                        ITerrainSetOperation setStatusOperation = new DeformableTerrain.SetStatusOperation();
                        _terrain.ExecuteSetOperation(ref setStatusOperation, ref setStatusData);
                        break;
                    case ActionType.MERGE_PARTICLE:
                        _terrain._particleMerger.MergeParticleTest(CurrentSampleX, CurrentSampleZ, xPercentage, zPercentage);
                        break;
                    case ActionType.CUT:
                        int sampleX = CurrentSampleX;
                        int sampleZ = CurrentSampleZ;
                        DeformableTerrain finalTerrain;
                        // sampleX and sampleZ are local copies passed by ref, so the call can
                        // rewrite them without changing CurrentSampleX and CurrentSampleZ. When it
                        // returns true, the cut goes to finalTerrain at the rewritten indices.
                        // Otherwise this terrain is cut at the selected sample.
                        if (NeighbourUtils.GetNeighbourFromSample(ref _terrainSizeData, ref _terrainNeighbourData, ref sampleX, ref sampleZ, out finalTerrain))
                        {
                            finalTerrain.Cut(_manager.PendingParticlesData, sampleX, sampleZ);
                        }
                        else
                        {
                            _terrain.Cut(_manager.PendingParticlesData, CurrentSampleX, CurrentSampleZ);
                        }
                        break;
                    case ActionType.CUT_ALL:
                        // Visits every sample of this terrain only, X in the outer loop.
                        // Neighbouring terrains are not cut.
                        for (int sampleXx = 0; sampleXx < _terrainSizeData.NumSamplesX; sampleXx++)
                        {
                            for (int sampleZz = 0; sampleZz < _terrainSizeData.NumSamplesZ; sampleZz++)
                            {
                                _terrain.Cut(_manager.PendingParticlesData, sampleXx, sampleZz);
                            }
                        }
                        break;
                    case ActionType.ERODE:
                        // Erodes the selected sample at once through the terrain's eroder, with no
                        // status flag involved.
                        _terrain._eroder.ErodeSample(CurrentSampleX, CurrentSampleZ);
                        break;
                    case ActionType.ERODE_ALL:
                        for (int sampleXx = 0; sampleXx < _terrainSizeData.NumSamplesX; sampleXx++)
                        {
                            for (int sampleZz = 0; sampleZz < _terrainSizeData.NumSamplesZ; sampleZz++)
                            {
                                // Flags every sample NeedsErosionCheck instead of eroding it here.
                                // The erosion itself then happens wherever the terrain processes
                                // that flag.
                                TerrainSetOperationData erosionCheckData = new TerrainSetOperationData(sampleXx, sampleZz, 0, false, DeformableTerrain.SampleStatus.NeedsErosionCheck, true);
                                ITerrainSetOperation erosionCheckOperation = new DeformableTerrain.SetStatusOperation();
                                _terrain.ExecuteSetOperation(ref erosionCheckOperation, ref erosionCheckData);
                            }
                        }
                        break;
                    case ActionType.MOVE_FAKE_PARTICLE_TO_LOWEST_POSITION_ON_SAMPLE:
                        // The lowest collision-free height for a particle of this radius, added to
                        // the sample's world position to place the sphere.
                        float minHeight = MeshUtils.FindMinParticleHeightWithNoCollision(_terrain, _terrainSizeData.ParticleRadius, CurrentSampleX, CurrentSampleZ, _terrainSizeData.NumSamplesX, _terrainSizeData.NumSamplesZ);
                        Vector3 finalPos = _terrain.GetPositionFromSample(CurrentSampleX, CurrentSampleZ);
                        finalPos.y += minHeight;
                        // Creates the sphere on first use. Later runs only move it.
                        if (fakeParticleTransform == null)
                        {
                            CreateFakeParticle();
                        }
                        fakeParticleTransform.position = finalPos;
                        break;
                }
            }
        }

        /// <summary>
        /// Seconds since the last volume print. It is reset to 0, not reduced by PrintUpdateTime,
        /// so time past the threshold is dropped.
        /// </summary>
        private float printTimeCounter = 0.0f;
        private void Update()
        {
            if (!_isTerrainInitialized)
            {
                return;
            }

            if (SelectSampleWithArrows)
            {
                // GetKeyDown fires once per press, and the else-if chain handles at most one arrow
                // per frame. Left/right change X, down/up change Z, with no bounds check.
                if (Input.GetKeyDown(KeyCode.LeftArrow))
                {
                    CurrentSampleX--;
                }
                else if (Input.GetKeyDown(KeyCode.RightArrow))
                {
                    CurrentSampleX++;
                }
                else if (Input.GetKeyDown(KeyCode.DownArrow))
                {
                    CurrentSampleZ--;
                }
                else if (Input.GetKeyDown(KeyCode.UpArrow))
                {
                    CurrentSampleZ++;
                }
            }

            if (PrintVolumeInformation)
            {
                printTimeCounter += Time.deltaTime;
                // For example, with PrintUpdateTime 1 and 0.6 s frames, the counter goes 0.6 then
                // 1.2, which prints and resets it to 0.
                if (printTimeCounter > PrintUpdateTime)
                {
                    printTimeCounter = 0;
                    PrintVolume();
                }
            }
        }

        private void PrintVolume()
        {
            // Area of one sample. Multiplied by the sample's height it gives that column's volume:
            // a 0.5 by 0.5 sample of height 2 holds 0.5.
            float sampleVolume = _terrainSizeData.SampleSizeX * _terrainSizeData.SampleSizeZ;
            float totalTerrainVolume = 0;
            for (int i = 0; i < _terrainSizeData.NumSamplesX; i++)
            {
                for (int j = 0; j < _terrainSizeData.NumSamplesZ; j++)
                {
                    totalTerrainVolume += _terrain.GetHeight(i,j) * sampleVolume;
                }
            }
            float totalParticleVolume = 0;
            // Adds the manager's volume for particle indices 0 to ActiveParticles - 1 of this
            // terrain's emitter.
            for (int i = 0; i < _terrain._obiEmitter.ActiveParticles; i++)
            {
                totalParticleVolume += _manager.GetParticleVolume(i);
            }
            // Printing terrain, particle and combined totals side by side lets a developer check
            // whether volume is kept as soil moves between terrain and particles.
            Debug.Log("Terrain Total Volume: " + totalTerrainVolume + " - Particles Total Volume: " + totalParticleVolume + " - TOTAL VOLUME: " + (totalTerrainVolume + totalParticleVolume));
        }

        Color[] sampleCompactionColors;
        private void OnDrawGizmos()
        {
            if (!enabled)
            {
                return;
            }
            // OnDrawGizmos also runs in edit mode, before Start has set _terrain, so drawing waits
            // for play mode and an initialized terrain.
            if (Application.isPlaying && _terrain != null && _terrain.IsInitialized)
            {
                if (drawGradients)
                {
                    DrawGradients();
                }
                // This single cube appears only when neither the discrete mesh nor the gradients
                // are drawn, since the mesh already highlights the current sample itself. Blue
                // means the index is outside the grid, red means inside.
                if (DrawCurrentSample && !drawDiscreteMesh && !drawGradients)
                {
                    Vector3 pos = _terrain.GetPositionFromSample(CurrentSampleX, CurrentSampleZ);
                    if (CurrentSampleX < 0 || CurrentSampleX >= _terrainSizeData.NumSamplesX || CurrentSampleZ < 0 || CurrentSampleZ >= _terrainSizeData.NumSamplesZ)
                    {
                        Gizmos.color = Color.blue;
                    }
                    else
                    {
                        Gizmos.color = Color.red;
                    }
                    Gizmos.DrawCube(pos, new Vector3(_terrainSizeData.SampleSizeX * representationWidthOffset, representationHeight, _terrainSizeData.SampleSizeZ * representationWidthOffset));
                }
                if (drawDiscreteMesh && !drawGradients)
                {
                    DrawDiscreteMesh();
                }
                if (drawBoundingBox)
                {
                    DrawBoundingBox();
                }
                if (drawMaximumBoundingBox)
                {
                    DrawMaximumBoundingBox();
                }
            }
            // With DrawNeighbours set, fetches the terrain even in edit mode so the Terrain
            // property is not null there.
            if(DrawNeighbours && Terrain == null)
            {
                _terrain = GetComponent<DeformableTerrain>();
            }
        }

        private void OnGUI()
        {
            // OnGUI can run before Start assigns _terrain.
            if(_terrain == null || !_terrain.IsInitialized)
            {
                return;
            }

            if(DisplayCurrentSampleData)
            {
                // Reads the same sample twice, once as a raw height and once with the normalized
                // flag, so both appear on one label.
                float height = _terrain.GetHeight(CurrentSampleX,CurrentSampleZ);
                float heightNormalized = _terrain.GetHeight(CurrentSampleX, CurrentSampleZ, true);
                GUI.Label(new Rect(10, 10, 150, 20), "Height: " + CurrentSampleX + "," + CurrentSampleZ + " -> " + height + " / Normalized -> " + heightNormalized, _style);
                // The value labelled Compaction is the compactor's void ratio for the current
                // sample.
                GUI.Label(new Rect(10, 35, 150, 20), "Compaction: " + CurrentSampleX + "," + CurrentSampleZ + " -> " + _terrain._compactor.GetVoidRatio(CurrentSampleX, CurrentSampleZ) , _style);
            }
        }

        /// <summary>
        /// Only queues the action. It runs on the next FixedUpdate with the settings current at
        /// that moment.
        /// </summary>
        public void ExecuteSelectedAction()
        {
            _actionPressed = true;
        }


        private void DrawDiscreteMesh()
        {
            // Interior boxes are flat slabs. Boxes on the last row and column are half as wide and
            // five times as tall. With sample size 1, offset 0.8 and height 0.1, these are
            // 0.8×0.1×0.8 and 0.4×0.5×0.4.
            Vector3 sampleBoxSize = new Vector3(_terrainSizeData.SampleSizeX * representationWidthOffset, representationHeight, _terrainSizeData.SampleSizeZ * representationWidthOffset);
            Vector3 edgeSampleBoxSize = new Vector3(_terrainSizeData.SampleSizeX * representationWidthOffset * 0.5f, representationHeight * 5, _terrainSizeData.SampleSizeZ * representationWidthOffset * 0.5f);
            for (int i = 0; i < _terrainSizeData.NumSamplesX; i++)
            {
                for (int j = 0; j < _terrainSizeData.NumSamplesZ; j++)
                {
                    // The current sample is red whatever the draw mode.
                    if (DrawCurrentSample && CurrentSampleX == i && CurrentSampleZ == j)
                    {
                        Gizmos.color = Color.red;
                    }
                    else
                    {
                        switch (discreteDrawMode)
                        {
                            case DiscreteDrawMode.ACTIVE_SAMPLES:
                                // The active area bounds are inclusive on both ends.
                                if (i >= _terrain.ActiveAreaMinX && i <= _terrain.ActiveAreaMaxX && j >= _terrain.ActiveAreaMinZ && j <= _terrain.ActiveAreaMaxZ)
                                {
                                    Gizmos.color = drawSampleStatusColor;
                                }
                                else
                                {
                                    Gizmos.color = sampleBaseColor;
                                }
                                break;
                            case DiscreteDrawMode.BLOCKED_SAMPLES:
                                Gizmos.color = _terrain.GetSampleStatus(i, j, DeformableTerrain.SampleStatus.Blocked) ? drawSampleStatusColor : sampleBaseColor;
                                break;
                            case DiscreteDrawMode.NEEDS_EROSION_CHECK:
                                Gizmos.color = _terrain.GetSampleStatus(i, j, DeformableTerrain.SampleStatus.NeedsErosionCheck) ? drawSampleStatusColor : sampleBaseColor;
                                break;
                            case DiscreteDrawMode.MODIFIED_SAMPLES:
                                Gizmos.color = _terrain.GetSampleStatus(i, j, DeformableTerrain.SampleStatus.Modified) ? drawSampleStatusColor : sampleBaseColor;
                                break;
                            case DiscreteDrawMode.ACCUMULATED_CUT:
                                float accCutLevel = _terrain.GetAccumulatedCutPercentage(i,j);
                                Gizmos.color = accumulatedCutColorGradient.Evaluate(accCutLevel);
                                break;
                            case DiscreteDrawMode.COMPACTION_LEVEL:
                                float compactionLevel = _terrain._compactor.GetVoidRatio(i, j);
                                // The gradient is only defined on 0 to 1, so a void ratio outside
                                // that range falls back to the base colour.
                                if (compactionLevel >= 0 && compactionLevel <= 1)
                                {
                                    Gizmos.color = compactionColorGradient.Evaluate(compactionLevel);
                                }
                                else
                                {
                                    Gizmos.color = sampleBaseColor;
                                }
                                break;
                            default:
                                Gizmos.color = sampleBaseColor;
                                break;
                        }
                    }
                    // Samples on any border are darkened to 80% of their RGB, with alpha forced to
                    // 1.
                    if (i == 0 || i == _terrainSizeData.NumSamplesX - 1 || j == 0 || j == _terrainSizeData.NumSamplesZ - 1)
                    {
                        Gizmos.color = new Color (Gizmos.color.r*0.8f,Gizmos.color.g * 0.8f, Gizmos.color.b * 0.8f, 1f);
                    }
                    Vector3 pos = _terrain.GetPositionFromSample(i, j);
                    // Last-row and last-column samples are drawn as the tall edge box centred on
                    // the sample position. Every other box is lowered by half its height so its
                    // top sits at the sample's height.
                    if (i == _terrainSizeData.NumSamplesX - 1 || j == _terrainSizeData.NumSamplesZ - 1)
                    {
                        Gizmos.DrawCube(pos, edgeSampleBoxSize);
                    }
                    else
                    {
                        pos.y -= sampleBoxSize.y / 2;
                        Gizmos.DrawCube(pos, sampleBoxSize);
                    }
                }
            }
            // An out-of-grid current sample is never reached by the loops above, so it is drawn
            // here in blue with the edge box size.
            if (DrawCurrentSample)
            {
                if (CurrentSampleX < 0 || CurrentSampleX >= _terrainSizeData.NumSamplesX || CurrentSampleZ < 0 || CurrentSampleZ >= _terrainSizeData.NumSamplesZ)
                {
                    Vector3 pos = _terrain.GetPositionFromSample(CurrentSampleX, CurrentSampleZ);
                    Gizmos.color = Color.blue;
                    Gizmos.DrawCube(pos, edgeSampleBoxSize);
                }
            }
        }

        private void DrawBoundingBox()
        {
            Gizmos.color = boundingBoxColor;
            Gizmos.DrawWireCube(_terrain.Bounds.center, _terrain.Bounds.size);
        }

        private void DrawMaximumBoundingBox()
        {
            Gizmos.color = maximumBoundingBoxColor;
            Gizmos.DrawWireCube(_terrain.MaximumBounds.center, _terrain.MaximumBounds.size);
        }

        private void DrawGradients()
        {
            for (int i = 0; i < _terrainSizeData.NumSamplesX; i++)
            {
                for (int j = 0; j < _terrainSizeData.NumSamplesZ; j++)
                {
                    // The horizontal part is the gradient direction scaled to unit length, and the
                    // vertical part is minus its magnitude, so steeper cells point further down.
                    // For example, (3, 4) has magnitude 5 and gives (0.6, -5, 0.8) before
                    // normalizing.
                    Vector2 gradient = Terrain.GetGradient(i, j);
                    float magnitude = gradient.magnitude;
                    Vector3 grad = new Vector3(gradient.x / magnitude, -magnitude, gradient.y / magnitude);
                    grad.Normalize();
                    // The ray is one unit long after Normalize. It is drawn in the Scene view for
                    // a single frame, coloured from its x and y components.
                    Debug.DrawRay(Terrain.GetPositionFromSample(i, j), grad, new Color(grad.x, grad.y, 0));
                }
            }
            // Uploads GradientTexture's current pixels to the GPU.
            GradientTexture.Apply();
        }

        private void CreateFakeParticle()
        {
            // Unity's primitive sphere has diameter 1, so scaling it by ParticleDiameter gives it
            // the size of one particle.
            GameObject particle = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            fakeParticleTransform = particle.transform;
            particle.transform.position = new Vector3(0, 0, 0);
            particle.transform.localScale = new Vector3(_terrainSizeData.ParticleDiameter, _terrainSizeData.ParticleDiameter, _terrainSizeData.ParticleDiameter);
        }
    }
}
