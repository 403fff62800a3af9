// Stand-in for UnityEngine.AsyncOperation: work the engine finishes on the next frame, waitable in a coroutine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        private static readonly List<AsyncOperation> s_pending = new List<AsyncOperation>();

        private readonly int m_frame;
        private bool m_isDone;

        static AsyncOperation()
        {
            Player.FrameStarted += FinishPending;
            Player.Resetting += s_pending.Clear;
        }

        internal AsyncOperation()
        {
            m_frame = Player.s_frame;
            s_pending.Add(this);
        }

        public bool isDone
        {
            get { return m_isDone; }
        }

        public float progress
        {
            get { return m_isDone ? 1f : 0f; }
        }

        internal override bool KeepWaiting
        {
            get { return !m_isDone; }
        }

        // The work itself, done at the start of the frame after the one that asked for it.
        internal virtual void Complete()
        {
        }

        private static void FinishPending()
        {
            foreach (AsyncOperation operation in s_pending.ToArray())
            {
                if (operation.m_frame < Player.s_frame)
                {
                    s_pending.Remove(operation);
                    try
                    {
                        operation.Complete();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                    operation.m_isDone = true;
                }
            }
        }
    }
}
