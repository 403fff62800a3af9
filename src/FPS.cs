/*
 * Shows a frame-rate readout on screen and, when flags are set in the inspector, logs memory
 * figures every frame. The rate is averaged over blocks of 30 frames using real time, so it is
 * unaffected by time scale. Memory logging walks the MemoryLog bits and writes one log line per
 * set bit. The first component to run Start becomes the static instance, and later ones leave it
 * in place.
 */
using UnityEngine;

public class FPS : MonoBehaviour
{

    private static FPS m_instance = null;
    public static FPS Instance { get { return m_instance; } }
    [EnumFlag("MemoryLog")]
    [SerializeField]
    MemoryLog m_flags; // bitfield of MemoryLog values


    int m_framecount = 0;
    float m_time = 0;
    float m_mspf = 0, m_fps = 0;
    [SerializeField]
    int m_memInterval = 1;


    /// <summary>
    /// Each member is a distinct bit, so several kinds can be combined in one value and tested with
    /// a mask.
    /// </summary>
    public enum MemoryLog
    {
        Texture = 1 << 0,
        Mesh = 1 << 1,
        AudioClip = 1 << 2,
        Animation = 1 << 3,
        MonoHeap = 1 << 4,
        MonoUsed = 1 << 5,
        TotalAllocated = 1 << 6,
        TotalReserved = 1 << 7
    }

    void Start()
    {
        // A second FPS object never replaces the first, so Instance keeps pointing at the earliest
        // one.
        if (m_instance == null)
        {
            m_instance = this;
        }
    }
    void Update()
    {
        m_framecount++;
        // The first block is timed from m_time = 0, meaning from startup rather than from the
        // first frame.
        if (m_framecount == 30)
        {
            float secs = Time.realtimeSinceStartup - m_time;
            // Example: 30 frames in 0.5 s gives 0.5 * 1000 / 30 ≈ 16.67 ms per frame, and 1000 /
            // 16.67 ≈ 60 fps.
            m_mspf = secs * 1000 / 30;
            m_fps = 1000 / m_mspf;

            m_time = Time.realtimeSinceStartup;
            m_framecount = 0;
        }

        // Any set flag logs on every frame, not once per 30-frame block.
        if (m_flags != 0)
        {
            m_memInterval++;
            CalcMem(m_flags);
            m_memInterval = 0;
        }
    }

    public void CalcMem(MemoryLog flags)
    {
        // One line per set flag: the asset kinds sum the runtime size of every loaded object of
        // that type, the others are the profiler's heap figures.
        if ((flags & MemoryLog.Texture) != 0)
            LogObjectsMem(MemoryLog.Texture, typeof(Texture));
        if ((flags & MemoryLog.Mesh) != 0)
            LogObjectsMem(MemoryLog.Mesh, typeof(Mesh));
        if ((flags & MemoryLog.AudioClip) != 0)
            LogObjectsMem(MemoryLog.AudioClip, typeof(AudioClip));
        if ((flags & MemoryLog.Animation) != 0)
            LogObjectsMem(MemoryLog.Animation, typeof(Animation));
        if ((flags & MemoryLog.MonoHeap) != 0)
            LogMem(MemoryLog.MonoHeap, Profiler.GetMonoHeapSize());
        if ((flags & MemoryLog.MonoUsed) != 0)
            LogMem(MemoryLog.MonoUsed, Profiler.GetMonoUsedSize());
        if ((flags & MemoryLog.TotalAllocated) != 0)
            LogMem(MemoryLog.TotalAllocated, Profiler.GetTotalAllocatedMemory());
        if ((flags & MemoryLog.TotalReserved) != 0)
            LogMem(MemoryLog.TotalReserved, Profiler.GetTotalReservedMemory());
    }

    void LogObjectsMem(MemoryLog kind, System.Type type)
    {
        long size = 0;
        // FindObjectsOfTypeAll also returns loaded objects that are not in the scene, so the sum
        // covers every loaded instance of the type.
        foreach (Object obj in Resources.FindObjectsOfTypeAll(type))
            size += Profiler.GetRuntimeMemorySize(obj);
        LogMem(kind, size);
    }

    void LogMem(MemoryLog kind, long bytes)
    {
        Debug.Log(string.Format("{0}: {1} bytes", kind, bytes));
    }

    void OnGUI()
    {
        // Shows the values from the last completed 30-frame block; both read 0 until the first
        // block ends.
        GUI.TextArea(new Rect(64, 64, 160, 24), string.Format("FPS: {0:0.00} ({1:0.00}ms)", m_fps, m_mspf));
    }

}
