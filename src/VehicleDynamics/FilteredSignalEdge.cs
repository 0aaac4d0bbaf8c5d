using System;
using UnityEngine;

namespace VehicleDynamics
{
    // Debounces a boolean signal: the filtered output goes high after the raw input has been high for riseTime
    // seconds and low after it has been low for fallTime seconds. Update is called once per frame.
    public class FilteredSignalEdge
    {
        readonly float riseTime, fallTime;
        float timer;

        public bool RawSignal { get; private set; }
        public bool Signal { get; private set; }
        public bool HighPulse { get; private set; }
        public bool LowPulse { get; private set; }
        public event Action OnHigh;
        public event Action OnLow;

        public FilteredSignalEdge(float riseTime, float fallTime)
        {
            this.riseTime = riseTime;
            this.fallTime = fallTime;
        }

        public void Update(bool raw)
        {
            HighPulse = LowPulse = false;
            if (raw != RawSignal) timer = 0f;
            RawSignal = raw;
            if (raw == Signal) { timer = 0f; return; }
            timer += Time.deltaTime;
            if (timer + 1e-5f < (raw ? riseTime : fallTime)) return;
            Signal = raw;
            timer = 0f;
            if (raw) { HighPulse = true; OnHigh?.Invoke(); }
            else { LowPulse = true; OnLow?.Invoke(); }
        }
    }
}
