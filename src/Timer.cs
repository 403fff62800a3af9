using System;

/// <summary>
/// Counts down a duration while running and raises DidCompleteEvent once when it runs out.
/// </summary>
public class Timer
{
	private float m_duration;
	private float m_elapsed;
	private bool m_running;
	private bool m_complete;

	public event Action DidCompleteEvent;

	public Timer(float duration)
	{
		m_duration = duration;
	}

	public bool IsComplete { get { return m_complete; } }

	public void Start()
	{
		m_running = true;
	}

	public void Stop()
	{
		m_running = false;
	}

	/// <summary>
	/// Back to the full duration, not complete; a running timer keeps running.
	/// </summary>
	public void Reset()
	{
		m_elapsed = 0;
		m_complete = false;
	}

	public void Update(float deltaTime)
	{
		if (!m_running || m_complete)
		{
			return;
		}

		m_elapsed += deltaTime;
		if (m_elapsed >= m_duration)
		{
			m_complete = true;
			m_running = false;
			if (DidCompleteEvent != null)
			{
				DidCompleteEvent();
			}
		}
	}
}
