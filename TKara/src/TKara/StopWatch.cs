/*
 * A timer that measures intervals using QueryPerformanceCounter from CoreDll. If the frequency
 * query fails, it falls back to Environment.TickCount with a frequency of 1000. Each Start/Stop
 * pair adds one interval to the running total and counts one iteration. The mean and millisecond
 * values divide raw ticks by the frequency. Clear resets everything except the frequency and the
 * chosen source.
 */
using System;

namespace TKara
{
    public class StopWatch
    {
        [System.Runtime.InteropServices.DllImport("CoreDll.dll")]
        public static extern int QueryPerformanceFrequency(ref long lpFrequency);
        [System.Runtime.InteropServices.DllImport("CoreDll.dll")]
        public static extern int QueryPerformanceCounter(ref long lpPerformanceCount);

        protected long m_freq;
        protected long m_start;
        protected long m_stop;
        protected long m_total;
        protected long m_iterations;

        public long Freq
        {
            get { return m_freq; }
        }
        public long StartTime
        {
            get { return m_start; }
        }
        public long TotalTime
        {
            get { return m_total; }
        }
        public long MeanTime_ms
        {
            // Integer math, e.g. total 3000, 3 iterations, freq 1000 gives 1000*3000/3/1000 = 1000
            // ms; with zero iterations the division throws DivideByZeroException.
            get { return (1000 * m_total / m_iterations / m_freq);}
        }

        protected bool m_usePerf = true;
        public StopWatch()
        {
            if (QueryPerformanceFrequency(ref m_freq) == 0)
            {
                // fall back to 1ms counting
                m_freq = 1000;
                m_usePerf = false;
            }
        }

        public void Clear()
        {
            m_start = 0;
            m_stop = 0;
            m_total = 0;
            m_iterations = 0;
        }
        
        public void Start()
        {
            if (m_usePerf)
                QueryPerformanceCounter(ref m_start);
            else
                m_start = Environment.TickCount;
        }

        public void Stop()
        {
            if (m_usePerf)
                QueryPerformanceCounter(ref m_stop);
            else
                m_stop = Environment.TickCount;
            
            // The interval uses whatever m_start holds, which is 0 after Clear if Start was not
            // called.
            m_total += (m_stop - m_start);
            m_iterations += 1;
        }
        public long StartTime_ms()
        {
            return 1000 * m_start / m_freq;
        }
        public long CurrentTime_ms()
        {
            long tmpStop = 0;
            if (m_usePerf)
            {
                QueryPerformanceCounter(ref tmpStop);
                // The raw counter is converted to milliseconds here; the fallback returns
                // TickCount directly because it already counts milliseconds.
                return (1000 * tmpStop/ m_freq);
            }
            else
                return Environment.TickCount;
        }
    }
}
