/*
 * Keeps the last progress value passed to Report in public fields for callers to poll.
 */
using System;
using UnityEngine;

namespace Custom.Distribution
{
    public class ProgressRecorder : IProgress<float>
    {
        public bool IsRunning = false;
        public float Value = 1f;

        public ProgressRecorder()
        {
            IsRunning = false;
            Value = 1f;
        }

        public void Report(float value)
        {
            // Overwrites without clamping, so any float is stored as given.
            Value = value;
        }
    }
}
