/*
 * Synthetic per-frame CPU load. Each Frame call runs a single-threaded particle integration, then
 * a burst of small heap allocations, then parallel math over fixed float buffers, and folds parts
 * of each stage into Checksum. Particles and job buffers are changed in place and the frame
 * counter drives the sine phase, so results depend on how many frames have run. The constructor
 * seeds Random with a fixed value, so every instance starts from the same state.
 */
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace AlsaLia.Core.Benchmark;

internal sealed class PulseWorkload
{
    public const int ParticleCount = 20_000;
    private const int JobCount = 32;
    private const int PhysicsSubsteps = 10;
    private const int MaxWorkers = 7;
    private const int JobSize = 16_384;

    private readonly float[][] _jobData;
    private readonly Particle[] _particles = new Particle[ParticleCount];
    /// <summary>
    /// Workers are processor count minus one, clamped to 1..7; for example, 4 logical processors
    /// give 3 and 16 give 7.
    /// </summary>
    private readonly ParallelOptions _parallel = new()
    {
        MaxDegreeOfParallelism = Math.Clamp(Environment.ProcessorCount - 1, 1, MaxWorkers)
    };

    public double Checksum { get; private set; }
    private uint _frame;

    public PulseWorkload()
    {
        var rng = new Random(1337);
        for (int i = 0; i < _particles.Length; i++)
        {
            _particles[i] = new Particle
            {
                X = rng.NextSingle() * 100f, Y = rng.NextSingle() * 100f, Z = rng.NextSingle() * 100f,
                Vx = rng.NextSingle() - 0.5f, Vy = rng.NextSingle() - 0.5f, Vz = rng.NextSingle() - 0.5f,
                Life = rng.NextSingle() * 10f
            };
        }
        _jobData = new float[JobCount][];
        for (int i = 0; i < JobCount; i++)
        {
            _jobData[i] = new float[JobSize];
            for (int j = 0; j < JobSize; j++) _jobData[i][j] = rng.NextSingle();
        }
    }

    public void Frame()
    {
        _frame++;
        Particle[] ps = _particles;
        float energy = 0f;
        const float dt = 1f / 2400f;

        // ---- light single-thread simulation ----
        for (int step = 0; step < PhysicsSubsteps; step++)
        {
            for (int i = 0; i < ps.Length; i++)
            {
                ref Particle p = ref ps[i];
                p.Vy -= 9.81f * dt;
                p.Vx *= 0.999f; p.Vy *= 0.999f; p.Vz *= 0.999f;
                p.X += p.Vx * dt; p.Y += p.Vy * dt; p.Z += p.Vz * dt;
                // Floor bounce mirrors the position above zero and reverses vertical speed,
                // keeping 80% of it.
                if (p.Y < 0f) { p.Y = -p.Y; p.Vy = -p.Vy * 0.8f; }
                if (p.X < 0f || p.X > 100f) p.Vx = -p.Vx;
                if (p.Z < 0f || p.Z > 100f) p.Vz = -p.Vz;
                p.Life -= dt;
                // An expired particle respawns at top centre with full life, keeping its velocity.
                if (p.Life <= 0f) { p.Life = 10f; p.X = 50f; p.Y = 100f; p.Z = 50f; }
                energy += p.Vx * p.Vx + p.Vy * p.Vy + p.Vz * p.Vz;
            }
        }

        // ---- main-thread "render stub": 64 allocations per frame to load the GC heap ----
        int sink = 0;
        // Lengths cycle through 32..47 because i is masked to 0..15, and sink feeds Checksum so
        // the allocations have an observable result.
        for (int i = 0; i < 64; i++) { var b = new int[JobCount + (i & 15)]; b[^1] = i; sink += b[^1] + b.Length; }

        // ---- heavy parallel jobs ----
        uint frame = _frame;
        Parallel.For(0, JobCount, _parallel, j =>
        {
            float[] d = _jobData[j];
            float local = 0f;
            for (int i = 0; i < d.Length; i++)
            {
                float v = d[i];
                v = MathF.Sin(v * 1.7f + frame * 0.01f) * 0.5f + MathF.Sqrt(MathF.Abs(v) + 1f) * 0.25f;
                d[i] = v;
                local += v;
            }
            // Each job overwrites its first element with its scaled sum, which becomes input on
            // the next frame.
            d[0] = local * 1e-6f;
        });

        Checksum = energy + sink + _jobData[0][0];
    }

    /// <summary>
    /// Eight floats make the struct 32 bytes.
    /// </summary>
    private struct Particle
    {
        public float X;
        public float Y;
        public float Z;
        public float Vx;
        public float Vy;
        public float Vz;
        public float Life;
        public float Pad;
    }
}
