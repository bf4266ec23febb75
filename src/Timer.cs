/*
 * Measures time against a period in seconds: Cycles gives how many periods have passed since the
 * start, using a stored reciprocal, and Done reports when the first period has ended.
 */
namespace ProjectB
{
  internal class Timer
  {
    float m_unit;
    float m_unitInv;
    float m_start;
    float m_end;

    public Timer(float start)
    {
      m_unit = 1f;
      m_unitInv = 1f;
      m_start = start;
      m_end = m_start + m_unit;
    }

    public Timer(float start, float seconds)
    {
      m_unit = seconds;
      m_unitInv = 1f / seconds;
      m_start = start;
      m_end = m_start + m_unit;
    }

    /// <summary>
    /// Non-positive periods are ignored, keeping the previous settings.
    /// </summary>
    public void Time(float start, float seconds)
    {
      if (seconds > 0f)
      {
        m_unit = seconds;
        m_unitInv = 1f / seconds;
        m_start = start;
        m_end = m_start + m_unit;
      }
    }

    public void Restart(float start)
    {
      m_start = start;
      m_end = m_start + m_unit;
    }

    /// <summary>
    /// Example: start 2, period 0.5, current 3.25 gives 1.25 times 2, which is 2.5.
    /// </summary>
    public float Cycles(float current)
    {
      return (current - m_start) * m_unitInv;
    }

    public bool Done(float current)
    {
      return m_end <= current;
    }
  }
}
