// Stand-in for UnityEngine.Profiler's memory figures: the .NET runtime's own for the heaps, an object's data for its size.
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class Profiler
    {
        // The managed heap: what the GC had committed at its last collection, and never less than what is in use now.
        public static long GetMonoHeapSize()
        {
            return Math.Max(GC.GetGCMemoryInfo().TotalCommittedBytes, GetMonoUsedSize());
        }

        // The bytes in use on the managed heap.
        public static long GetMonoUsedSize()
        {
            return GC.GetTotalMemory(false);
        }

        // The memory the process has committed for itself.
        public static long GetTotalAllocatedMemory()
        {
            using (Process process = Process.GetCurrentProcess())
            {
                return process.PrivateMemorySize64;
            }
        }

        // The address space the process has reserved.
        public static long GetTotalReservedMemory()
        {
            using (Process process = Process.GetCurrentProcess())
            {
                return process.VirtualMemorySize64;
            }
        }

        // No native memory backs an object here: its size is that of the arrays its fields hold.
        public static long GetRuntimeMemorySize(Object o)
        {
            MethodInfo sizeOf = typeof(Unsafe).GetMethod("SizeOf", Type.EmptyTypes);
            long size = 0;
            for (Type type = o.GetType(); type != null; type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    Array array = field.GetValue(o) as Array;
                    if (array != null)
                    {
                        size += array.LongLength * (int)sizeOf.MakeGenericMethod(array.GetType().GetElementType()).Invoke(null, null);
                    }
                }
            }
            return size;
        }
    }
}
