/*
 * Models diggable soil as a grid of sample heights for each terrain, which trades volume with soil
 * particles. Cut and CreateParticleColumn lower samples and queue particles in a PendingParticles,
 * which Manager.FixedUpdate moves into its ParticleEmitter. ParticleMerger lays particle volume
 * back as height over four samples and updates the Compactor's void ratio. These paths flag the
 * changed sample and its four neighbours for erosion, and each terrain's FixedUpdate runs Eroder
 * on the flagged samples, which flags again wherever soil moved until slopes settle at
 * ReposeAngle. NeighbourUtils maps samples beyond a grid into adjacent terrains, and MeshUtils
 * finds where a particle clears the surface.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TellaDor.Services.DeformableTerrains
{
    // A soil particle: where it is and the soil volume it carries.
    public struct SoilParticle
    {
        public Vector3 Position;
        public float Volume;
        public SoilParticle(Vector3 position, float volume) { Position = position; Volume = volume; }
    }

    // Particles the terrains created during a step, emitted by the manager on its next FixedUpdate.
    public class PendingParticles
    {
        /// <summary>
        /// Filled by Cut and CreateParticleColumn and emptied by Manager.FixedUpdate after it
        /// copies them.
        /// </summary>
        public readonly List<SoilParticle> Particles = new List<SoilParticle>();
        public void Add(Vector3 position, float volume) => Particles.Add(new SoilParticle(position, volume));
    }

    // The terrain's live soil particles, in the order they were emitted.
    public class ParticleEmitter
    {
        readonly List<SoilParticle> particles = new List<SoilParticle>();
        public int ActiveParticles => particles.Count;
        public IReadOnlyList<SoilParticle> Particles => particles;
        public void Emit(SoilParticle particle) => particles.Add(particle);
        public float GetVolume(int index) => particles[index].Volume;
    }

    public partial class Manager
    {
        readonly ParticleEmitter emitter = new ParticleEmitter();
        public PendingParticles PendingParticlesData { get; } = new PendingParticles();
        public ParticleEmitter Emitter => emitter;

        public float GetParticleVolume(int index) => emitter.GetVolume(index);

        void FixedUpdate()
        {
            // Copies in queue order before clearing, so emitter indices follow creation order.
            foreach (var p in PendingParticlesData.Particles) emitter.Emit(p);
            PendingParticlesData.Particles.Clear();
        }
    }

    public interface ITerrainSetOperation
    {
        void Execute(DeformableTerrain terrain, ref TerrainSetOperationData data);
    }

    public struct TerrainSetOperationData
    {
        public int SampleX, SampleZ;
        public float Value;
        public bool IsNormalized;
        public DeformableTerrain.SampleStatus Status;
        public bool StatusValue;

        /// <summary>
        /// Status defaults to None, so height operations built without it carry no flag.
        /// </summary>
        public TerrainSetOperationData(int sampleX, int sampleZ, float value, bool isNormalized, DeformableTerrain.SampleStatus status = DeformableTerrain.SampleStatus.None, bool statusValue = false)
        {
            SampleX = sampleX; SampleZ = sampleZ; Value = value; IsNormalized = isNormalized; Status = status; StatusValue = statusValue;
        }
    }

    // Height grid of samples (grid points SampleSize apart from the transform's position), with status flags,
    // cut bookkeeping, compaction and erosion to the angle of repose.
    public partial class DeformableTerrain
    {
        [Flags]
        public enum SampleStatus { None = 0, Blocked = 1, NeedsErosionCheck = 2, Modified = 4 }

        public struct SizeDataStruct
        {
            public int NumSamplesX, NumSamplesZ;
            public float SampleSizeX, SampleSizeZ, ParticleDiameter, ParticleRadius;
        }

        public struct NeighbourDataStruct
        {
            public DeformableTerrain Left, Right, Bottom, Top;
        }

        public class SetHeightOperation : ITerrainSetOperation
        {
            /// <summary>
            /// A normalized 0.3 with MaxHeight 10 sets the height to 3, which SetHeight then clamps
            /// to 0..MaxHeight; unlike Cut, neither height operation flags samples for erosion.
            /// </summary>
            public void Execute(DeformableTerrain t, ref TerrainSetOperationData d) => t.SetHeight(d.SampleX, d.SampleZ, d.IsNormalized ? d.Value * t.MaxHeight : d.Value);
        }

        public class SetHeightOffsetOperation : ITerrainSetOperation
        {
            /// <summary>
            /// Adds to the current height: 2 plus a normalized 0.1 with MaxHeight 10 gives 3.
            /// </summary>
            public void Execute(DeformableTerrain t, ref TerrainSetOperationData d) => t.SetHeight(d.SampleX, d.SampleZ, t.GetHeight(d.SampleX, d.SampleZ) + (d.IsNormalized ? d.Value * t.MaxHeight : d.Value));
        }

        public class SetStatusOperation : ITerrainSetOperation
        {
            public void Execute(DeformableTerrain t, ref TerrainSetOperationData d) => t.SetStatus(d.SampleX, d.SampleZ, d.Status, d.StatusValue);
        }

        /// <summary>
        /// Samples sit at grid points, so 16 samples 0.5 apart span 7.5; the grids are sized from
        /// these values in Start and are not resized afterwards.
        /// </summary>
        public int NumSamplesX = 16, NumSamplesZ = 16;
        public float SampleSizeX = 0.5f, SampleSizeZ = 0.5f;
        public float MaxHeight = 10f;
        public float InitialHeight = 1f;
        public float ParticleDiameter = 0.2f;
        /// <summary>
        /// Eroder uses the tangent of this angle: 35 degrees gives about 0.70 of rise per unit of
        /// run.
        /// </summary>
        [Tooltip("Steepest slope the soil holds, in degrees")]
        public float ReposeAngle = 35f;
        /// <summary>
        /// Void ratios of the initial soil and of soil laid by ParticleMerger, which Compactor
        /// mixes for each sample.
        /// </summary>
        public float InitialVoidRatio = 0.5f, LooseVoidRatio = 0.9f;
        public DeformableTerrain LeftNeighbour, RightNeighbour, BottomNeighbour, TopNeighbour;

        public ParticleEmitter _obiEmitter = new ParticleEmitter();
        public ParticleMerger _particleMerger;
        public Eroder _eroder;
        public Compactor _compactor;

        /// <summary>
        /// These stay null until Start, so every height, cut or status accessor needs Start to have
        /// run.
        /// </summary>
        SampleData<float> heights, accumulatedCut;
        SampleData<SampleStatus> status;

        /// <summary>
        /// Raised once, at the end of Start, after the grids and helpers exist.
        /// </summary>
        public event Action InitializedEvent;
        public bool IsInitialized { get; private set; }

        public SizeDataStruct SizeData => new SizeDataStruct
        {
            NumSamplesX = NumSamplesX, NumSamplesZ = NumSamplesZ, SampleSizeX = SampleSizeX, SampleSizeZ = SampleSizeZ,
            ParticleDiameter = ParticleDiameter, ParticleRadius = ParticleDiameter * 0.5f
        };
        public NeighbourDataStruct NeighbourData => new NeighbourDataStruct { Left = LeftNeighbour, Right = RightNeighbour, Bottom = BottomNeighbour, Top = TopNeighbour };
        public float SampleArea => SampleSizeX * SampleSizeZ;
        /// <summary>
        /// Volume of a sphere, πd³/6: a diameter of 0.2 gives about 0.00419.
        /// </summary>
        public float ParticleVolume => (float)(Math.PI / 6.0 * ParticleDiameter * ParticleDiameter * ParticleDiameter);

        void Start()
        {
            heights = new SampleData<float>(NumSamplesX, NumSamplesZ);
            accumulatedCut = new SampleData<float>(NumSamplesX, NumSamplesZ);
            status = new SampleData<SampleStatus>(NumSamplesX, NumSamplesZ);
            for (int i = 0; i < heights.Data.Length; i++) heights.Data[i] = InitialHeight;
            // The helpers are built after the grids, because Compactor sizes its own grid from
            // this terrain.
            _particleMerger = new ParticleMerger(this);
            _eroder = new Eroder(this);
            _compactor = new Compactor(this);
            IsInitialized = true;
            InitializedEvent?.Invoke();
        }

        // The terrain's own erosion pass: every sample flagged at the start of the step is eroded once.
        void FixedUpdate()
        {
            if (!IsInitialized) return;
            // Flags are collected before any erosion runs, so samples newly flagged by this pass's
            // moves wait for the next step and a slide spreads outward step by step.
            var flagged = new List<int>();
            for (int i = 0; i < status.Data.Length; i++) if ((status.Data[i] & SampleStatus.NeedsErosionCheck) != 0) flagged.Add(i);
            // Flat index i maps back to x = i % NumSamplesX and z = i / NumSamplesX.
            foreach (int i in flagged) _eroder.ErodeSample(i % NumSamplesX, i / NumSamplesX);
        }

        public bool InGrid(int x, int z) => x >= 0 && z >= 0 && x < NumSamplesX && z < NumSamplesZ;
        /// <summary>
        /// There is no bounds check, so x and z must be InGrid. Normalized, a height of 5 with
        /// MaxHeight 10 reads 0.5.
        /// </summary>
        public float GetHeight(int x, int z, bool normalized = false) => normalized ? heights[x, z] / MaxHeight : heights[x, z];

        public void SetHeight(int x, int z, float height)
        {
            // Out-of-range heights are clamped, so soil above MaxHeight or below zero is dropped.
            heights[x, z] = Mathf.Clamp(height, 0f, MaxHeight);
            status[x, z] |= SampleStatus.Modified;
        }

        public bool GetSampleStatus(int x, int z, SampleStatus flag) => (status[x, z] & flag) != 0;
        public void SetStatus(int x, int z, SampleStatus flag, bool value)
        {
            status[x, z] = value ? status[x, z] | flag : status[x, z] & ~flag;
            // Any status write clears the cached active area, even for flags other than
            // NeedsErosionCheck.
            activeArea = null;
        }

        // Share of the maximum height that cuts have taken from the sample so far.
        public float GetAccumulatedCutPercentage(int x, int z) => Mathf.Clamp01(accumulatedCut[x, z] / MaxHeight);

        /// <summary>
        /// Passes data by ref, so any changes the operation makes to it reach the caller.
        /// </summary>
        public void ExecuteSetOperation(ref ITerrainSetOperation operation, ref TerrainSetOperationData data) => operation.Execute(this, ref data);

        // Sample position on the surface; samples outside the grid take the height of the nearest edge sample.
        public Vector3 GetPositionFromSample(int x, int z)
        {
            // Only the height lookup is clamped; x and z still place the point, so x = -1 lies one
            // SampleSizeX before the grid, at the edge sample's height.
            float h = heights[Mathf.Clamp(x, 0, NumSamplesX - 1), Mathf.Clamp(z, 0, NumSamplesZ - 1)];
            return transform.position + new Vector3(x * SampleSizeX, h, z * SampleSizeZ);
        }

        // Direction the soil slides to (downhill), as minus the height slope along x and z.
        public Vector2 GetGradient(int x, int z)
        {
            // Uses a central difference inside the grid and a one-sided one at edges: with
            // SampleSizeX 0.5, heights 1 at x-1 and 2 at x+1 give gx = 1, returned as -1, so soil
            // heads toward lower x.
            int x0 = Math.Max(x - 1, 0), x1 = Math.Min(x + 1, NumSamplesX - 1), z0 = Math.Max(z - 1, 0), z1 = Math.Min(z + 1, NumSamplesZ - 1);
            float gx = x1 > x0 ? (heights[x1, z] - heights[x0, z]) / ((x1 - x0) * SampleSizeX) : 0f;
            float gz = z1 > z0 ? (heights[x, z1] - heights[x, z0]) / ((z1 - z0) * SampleSizeZ) : 0f;
            return new Vector2(-gx, -gz);
        }

        // Digs one particle's worth of soil (or what is left) out of the sample and hands it over as a particle.
        public void Cut(PendingParticles pending, int x, int z)
        {
            if (!InGrid(x, z) || GetSampleStatus(x, z, SampleStatus.Blocked)) return;
            // One particle's volume over the sample's area, 0.00419 / 0.25 ≈ 0.0168 of height, or
            // the whole height if less is left.
            float depth = Math.Min(heights[x, z], ParticleVolume / SampleArea);
            if (depth <= 0f) return;
            SetHeight(x, z, heights[x, z] - depth);
            // Counts the depth actually removed, which GetAccumulatedCutPercentage reads back.
            accumulatedCut[x, z] += depth;
            // The particle sits one radius above the lowered surface and carries exactly the
            // removed volume.
            pending.Add(GetPositionFromSample(x, z) + Vector3.up * (ParticleDiameter * 0.5f), depth * SampleArea);
            MarkNeighboursForErosion(x, z);
        }

        // A column of particles of the given height over the sample; taken from the terrain's soil when asked.
        public void CreateParticleColumn(PendingParticles pending, int x, int z, float height, bool takeFromTerrain = true, float startHeightOffset = 0)
        {
            // One particle per diameter of height, and at least one: 1.0 / 0.2 gives 5.
            int count = Math.Max(1, Mathf.RoundToInt(height / ParticleDiameter));
            if (takeFromTerrain)
            {
                // Capped by the whole particles the sample's soil holds; the 1e-4 keeps a count
                // that falls just under an integer from being truncated one too low, and a thin
                // sample can give zero particles.
                count = Math.Min(count, (int)(heights[x, z] * SampleArea / ParticleVolume + 1e-4f));
                // Five particles of 0.00419 over a 0.25 sample lower it by about 0.084.
                SetHeight(x, z, heights[x, z] - count * ParticleVolume / SampleArea);
                MarkNeighboursForErosion(x, z);
            }
            // Read after lowering, so the column starts on the new surface; without
            // takeFromTerrain the terrain is unchanged and nothing is flagged.
            Vector3 basePos = GetPositionFromSample(x, z);
            for (int i = 0; i < count; i++)
                pending.Add(basePos + Vector3.up * (startHeightOffset + ParticleDiameter * (0.5f + i)), ParticleVolume);
        }

        internal void MarkNeighboursForErosion(int x, int z)
        {
            // Only samples in this terrain's grid are flagged; adjacent terrains are not.
            foreach (var (nx, nz) in new[] { (x, z), (x - 1, z), (x + 1, z), (x, z - 1), (x, z + 1) })
                if (InGrid(nx, nz)) status[nx, nz] |= SampleStatus.NeedsErosionCheck;
            activeArea = null;
        }

        // Samples waiting for an erosion check, as a rectangle (min above max when there are none); found again only after
        // the flags change, as the debug view reads it for every sample.
        public int ActiveAreaMinX => ActiveArea().Item1;
        public int ActiveAreaMinZ => ActiveArea().Item2;
        public int ActiveAreaMaxX => ActiveArea().Item3;
        public int ActiveAreaMaxZ => ActiveArea().Item4;
        (int, int, int, int)? activeArea;
        (int, int, int, int) ActiveArea() => activeArea ??= FindActiveArea();
        (int, int, int, int) FindActiveArea()
        {
            // Because min starts above max, having no flagged sample gives (NumSamplesX,
            // NumSamplesZ, -1, -1).
            int minX = NumSamplesX, minZ = NumSamplesZ, maxX = -1, maxZ = -1;
            for (int x = 0; x < NumSamplesX; x++)
                for (int z = 0; z < NumSamplesZ; z++)
                    if (GetSampleStatus(x, z, SampleStatus.NeedsErosionCheck)) { minX = Math.Min(minX, x); maxX = Math.Max(maxX, x); minZ = Math.Min(minZ, z); maxZ = Math.Max(maxZ, z); }
            return (minX, minZ, maxX, maxZ);
        }

        public Bounds Bounds
        {
            get
            {
                float lo = float.MaxValue, hi = float.MinValue;
                foreach (float h in heights.Data) { lo = Math.Min(lo, h); hi = Math.Max(hi, h); }
                return Span(lo, hi);
            }
        }
        public Bounds MaximumBounds => Span(0f, MaxHeight);
        Bounds Span(float lo, float hi)
        {
            var b = new Bounds();
            b.SetMinMax(transform.position + new Vector3(0, lo, 0), transform.position + new Vector3((NumSamplesX - 1) * SampleSizeX, hi, (NumSamplesZ - 1) * SampleSizeZ));
            return b;
        }
    }

    // Lays a particle's soil onto the terrain, shared by the four samples around the landing point.
    public class ParticleMerger
    {
        readonly DeformableTerrain terrain;
        public ParticleMerger(DeformableTerrain terrain) { this.terrain = terrain; }

        // Merges one particle landing at the given offset (-0.5..0.5 of a sample) from sample (x, z).
        public void MergeParticleTest(int x, int z, float xPercentage, float zPercentage) => Merge(x + xPercentage, z + zPercentage, terrain.ParticleVolume);

        public void Merge(float px, float pz, float volume)
        {
            // Splits the volume bilinearly: landing at (3.25, 4.5) gives x0 3, z0 4 and weights
            // 0.375, 0.125, 0.375, 0.125, which sum to one.
            int x0 = Mathf.FloorToInt(px), z0 = Mathf.FloorToInt(pz);
            float fx = px - x0, fz = pz - z0;
            var corners = new[] { (x0, z0, (1 - fx) * (1 - fz)), (x0 + 1, z0, fx * (1 - fz)), (x0, z0 + 1, (1 - fx) * fz), (x0 + 1, z0 + 1, fx * fz) };
            foreach (var (cx, cz, w) in corners)
            {
                // A landing exactly on a sample gives zero weight to the other corners, which are
                // skipped.
                if (w <= 0f) continue;
                // Corners off the grid fold onto the edge sample, so the volume stays on this
                // terrain instead of passing to a neighbour terrain.
                int x = Mathf.Clamp(cx, 0, terrain.NumSamplesX - 1), z = Mathf.Clamp(cz, 0, terrain.NumSamplesZ - 1);
                float added = volume * w / terrain.SampleArea, h = terrain.GetHeight(x, z);
                // Mixed using the height before the addition, so the void ratio is weighted by the
                // old soil and the new soil.
                terrain._compactor.AddLooseSoil(x, z, h, added);
                terrain.SetHeight(x, z, h + added);
                terrain.MarkNeighboursForErosion(x, z);
            }
        }
    }

    // Slides soil from a sample to its lower neighbours until no slope is steeper than the angle of repose.
    public class Eroder
    {
        const float Tolerance = 1e-4f;
        readonly DeformableTerrain terrain;
        public Eroder(DeformableTerrain terrain) { this.terrain = terrain; }

        public void ErodeSample(int x, int z)
        {
            var t = terrain;
            // The flag is cleared first, so the re-flag after a move survives.
            t.SetStatus(x, z, DeformableTerrain.SampleStatus.NeedsErosionCheck, false);
            if (t.GetSampleStatus(x, z, DeformableTerrain.SampleStatus.Blocked)) return;
            float tan = Mathf.Tan(t.ReposeAngle * Mathf.Deg2Rad);
            bool moved = false;
            foreach (var (nx, nz, dist) in new[] { (x - 1, z, t.SampleSizeX), (x + 1, z, t.SampleSizeX), (x, z - 1, t.SampleSizeZ), (x, z + 1, t.SampleSizeZ) })
            {
                if (!t.InGrid(nx, nz)) continue;
                // Heights are re-read for each neighbour because an earlier move may have lowered
                // this sample. With tan 0.70 and spacing 0.5, h 1.0 and hn 0.5 give an excess of
                // 0.15, moving 0.075 so the heights become 0.925 and 0.575, a step of 0.35 at the
                // repose slope.
                float h = t.GetHeight(x, z), hn = t.GetHeight(nx, nz), excess = h - hn - tan * dist;
                // The tolerance stops endless tiny moves caused by float error.
                if (excess <= Tolerance) continue;
                t.SetHeight(x, z, h - excess / 2);
                t.SetHeight(nx, nz, hn + excess / 2);
                moved = true;
            }
            // Flags the sample and its neighbours so the next step checks the slopes this move
            // changed.
            if (moved) t.MarkNeighboursForErosion(x, z);
        }
    }

    // Void ratio of each sample's soil: loose soil laid on a sample raises it in proportion to its height.
    public class Compactor
    {
        readonly DeformableTerrain terrain;
        readonly SampleData<float> voidRatio;
        public Compactor(DeformableTerrain terrain)
        {
            this.terrain = terrain;
            voidRatio = new SampleData<float>(terrain.NumSamplesX, terrain.NumSamplesZ);
            for (int i = 0; i < voidRatio.Data.Length; i++) voidRatio.Data[i] = terrain.InitialVoidRatio;
        }

        public float GetVoidRatio(int x, int z) => voidRatio[x, z];

        public void AddLooseSoil(int x, int z, float height, float added)
        {
            // A height-weighted average: ratio 0.5 over height 1 plus 0.25 of loose 0.9 gives (0.5
            // + 0.225) / 1.25 = 0.58; an empty total is skipped, which avoids dividing by zero.
            if (height + added > 0f) voidRatio[x, z] = (voidRatio[x, z] * height + terrain.LooseVoidRatio * added) / (height + added);
        }
    }

    public static class NeighbourUtils
    {
        // Moves a sample outside the grid into the neighbour terrain that holds it (x first, then z);
        // false when no neighbour holds it.
        public static bool GetNeighbourFromSample(ref DeformableTerrain.SizeDataStruct size, ref DeformableTerrain.NeighbourDataStruct neighbours, ref int sampleX, ref int sampleZ, out DeformableTerrain terrain)
        {
            terrain = null;
            int numX = size.NumSamplesX, numZ = size.NumSamplesZ;
            var n = neighbours;
            // With 16 samples per side, x = -1 becomes 15 in the left neighbour and x = 16 becomes
            // 0 in the right one.
            if (sampleX < 0 || sampleX >= numX)
            {
                terrain = sampleX < 0 ? n.Left : n.Right;
                if (terrain == null) return false;
                sampleX += sampleX < 0 ? terrain.NumSamplesX : -numX;
                // z is then resolved from that terrain's own neighbours and size, which reaches a
                // diagonal terrain through the left or right one.
                n = terrain.NeighbourData;
                numZ = terrain.NumSamplesZ;
            }
            if (sampleZ < 0 || sampleZ >= numZ)
            {
                terrain = sampleZ < 0 ? n.Bottom : n.Top;
                if (terrain == null) return false;
                sampleZ += sampleZ < 0 ? terrain.NumSamplesZ : -numZ;
            }
            // Returns false when the moved sample is still outside, for example more than one
            // terrain away, and also when the sample was inside this grid to begin with, since
            // terrain then stays null.
            return terrain != null && terrain.InGrid(sampleX, sampleZ);
        }
    }

    public static class MeshUtils
    {
        // Lowest height above sample (x, z)'s surface where a particle of this radius centred over it touches no sample.
        public static float FindMinParticleHeightWithNoCollision(DeformableTerrain terrain, float particleRadius, int sampleX, int sampleZ, int numSamplesX, int numSamplesZ)
        {
            // Every sample within the radius horizontally lifts the particle to that sample's
            // height plus the sphere's half-chord there, and the largest lift wins.
            float sx = terrain.SampleSizeX, sz = terrain.SampleSizeZ, r2 = particleRadius * particleRadius, top = float.MinValue;
            int kx = Mathf.CeilToInt(particleRadius / sx), kz = Mathf.CeilToInt(particleRadius / sz);
            for (int i = Math.Max(0, sampleX - kx); i <= Math.Min(numSamplesX - 1, sampleX + kx); i++)
                for (int j = Math.Max(0, sampleZ - kz); j <= Math.Min(numSamplesZ - 1, sampleZ + kz); j++)
                {
                    float dx = (i - sampleX) * sx, dz = (j - sampleZ) * sz, d2 = dx * dx + dz * dz;
                    if (d2 <= r2) top = Math.Max(top, terrain.GetHeight(i, j) + Mathf.Sqrt(r2 - d2));
                }
            // The result is relative to the centre sample's surface: a radius of 0.1 on 0.5
            // spacing reaches only the centre sample, giving 0.1, the radius.
            return top - terrain.GetHeight(sampleX, sampleZ);
        }
    }
}
