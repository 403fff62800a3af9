// Stand-in for Unity coroutines: YieldInstruction, WaitForSeconds and Coroutine, resumed by the player loop.
using System;
using System.Collections;

namespace UnityEngine
{
    public class YieldInstruction
    {
        internal virtual bool KeepWaiting
        {
            get { return false; }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;

        public WaitForSeconds(float seconds)
        {
            m_seconds = seconds;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        private readonly IEnumerator m_routine;
        private object m_waitFor;
        private float m_resumeAt;
        private int m_steppedFrame = -1;
        internal bool m_done;

        internal Coroutine(IEnumerator routine)
        {
            m_routine = routine;
        }

        internal override bool KeepWaiting
        {
            get { return !m_done; }
        }

        internal bool Ready
        {
            get
            {
                if (m_done || m_steppedFrame == Player.s_frame)
                {
                    return false;
                }
                if (m_waitFor is WaitForSeconds)
                {
                    return Time.time >= m_resumeAt;
                }
                // A yielded IEnumerator is not run in this stub, so the routine just resumes on a
                // later frame as it would after null, unlike Unity, which runs it as a nested
                // coroutine and waits for it to finish.
                YieldInstruction instruction = m_waitFor as YieldInstruction;
                return instruction == null || !instruction.KeepWaiting;
            }
        }

        // Runs the routine up to its next yield.
        internal void Step()
        {
            m_steppedFrame = Player.s_frame;
            try
            {
                if (!m_routine.MoveNext())
                {
                    m_done = true;
                    return;
                }
            }
            catch (Exception e)
            {
                m_done = true;
                Debug.LogException(e);
                return;
            }
            m_waitFor = m_routine.Current;
            WaitForSeconds wait = m_waitFor as WaitForSeconds;
            if (wait != null)
            {
                m_resumeAt = Time.time + wait.m_seconds;
            }
        }
    }
}
