// Stand-in for the LipSync plug-in (LipSync.LipSync and its runtime recognizer): picks a vowel and mouth opening from PCM samples and moves the target's vowel blend shapes.
using System;
using UnityEngine;

namespace LipSync
{
    public class LipSyncRuntimeRecognizer
    {
        /// <summary>Samples to recognize when no playing AudioSource gives them.</summary>
        public float[] playingAudioSpectrum;
        /// <summary>Loudness (RMS) of the last recognized samples.</summary>
        public float amplitude;
        private readonly float amplitudeThreshold;
        private readonly int windowSize;

        public LipSyncRuntimeRecognizer(int windowSize, float amplitudeThreshold)
        {
            this.windowSize = windowSize;
            this.amplitudeThreshold = amplitudeThreshold;
        }

        /// <summary>
        /// The vowel of the samples ("A", "I", "U", "E", "O"), or null when they are quieter than the
        /// threshold. The vowel comes from the zero-crossing rate: front vowels are brighter.
        /// </summary>
        public string RecognizeByAudioSource(AudioSource audioSource, FFTWindow window)
        {
            if (audioSource != null && audioSource.isPlaying)
            {
                playingAudioSpectrum = new float[windowSize];
                audioSource.GetOutputData(playingAudioSpectrum, 0);
            }
            float[] s = playingAudioSpectrum;
            amplitude = 0;
            if (s == null || s.Length == 0) return null;
            double sum = 0;
            int crossings = 0;
            for (int i = 0; i < s.Length; i++)
            {
                sum += s[i] * s[i];
                if (i > 0 && (s[i - 1] < 0) != (s[i] < 0)) crossings++;
            }
            amplitude = (float)Math.Sqrt(sum / s.Length);
            if (amplitude < amplitudeThreshold) return null;
            float rate = s.Length > 1 ? crossings / (float)(s.Length - 1) : 0;
            return rate >= 0.3f ? "I" : rate >= 0.2f ? "E" : rate >= 0.1f ? "A" : rate >= 0.05f ? "O" : "U";
        }
    }

    public class LipSync : MonoBehaviour
    {
        /// <summary>Renderer whose blend shapes named in propertyNames show the vowels A, I, U, E, O.</summary>
        public SkinnedMeshRenderer targetBlendShapeObject;
        public string[] propertyNames = { "A", "I", "U", "E", "O" };
        public float propertyMinValue = 0f, propertyMaxValue = 100f;
        public int windowSize = 1024;
        public float amplitudeThreshold = 0.01f;
        /// <summary>Weights move at most this share of the min-max range per second.</summary>
        public float moveTowardsSpeed = 8f;

        protected LipSyncRuntimeRecognizer runtimeRecognizer;
        protected string recognizeResult;
        private static readonly string[] vowels = { "A", "I", "U", "E", "O" };
        private readonly float[] weights = new float[5];

        protected void InitializeRecognizer()
        {
            runtimeRecognizer = new LipSyncRuntimeRecognizer(windowSize, amplitudeThreshold);
            for (int i = 0; i < weights.Length; i++) weights[i] = propertyMinValue;
        }

        /// <summary>The recognized vowel opens with the loudness (full at 0.5 RMS); the others close.</summary>
        protected void UpdateForward()
        {
            float open = Mathf.Clamp01(runtimeRecognizer.amplitude * 2f);
            float step = moveTowardsSpeed * (propertyMaxValue - propertyMinValue) * Time.deltaTime;
            for (int i = 0; i < vowels.Length; i++)
            {
                float target = vowels[i] == recognizeResult ? propertyMinValue + (propertyMaxValue - propertyMinValue) * open : propertyMinValue;
                weights[i] = weights[i] < target ? Mathf.Min(weights[i] + step, target) : Mathf.Max(weights[i] - step, target);
                if (targetBlendShapeObject == null || targetBlendShapeObject.sharedMesh == null || i >= propertyNames.Length) continue;
                int index = targetBlendShapeObject.sharedMesh.GetBlendShapeIndex(propertyNames[i]);
                if (index >= 0) targetBlendShapeObject.SetBlendShapeWeight(index, weights[i]);
            }
        }
    }
}
