/*
 * Feeds audio to the inherited lip-sync recognizer. Once Start has initialized the recognizer,
 * Update runs recognition on the attached AudioSource every frame while it has a clip. ReadPcmData
 * instead stores samples passed in from outside as the recognizer's spectrum and recognizes from
 * them. Both paths store the result and then call UpdateForward.
 */
using LipSync;
using UnityEngine;

namespace LipSync
{
    public class AudioLipSync : LipSync
    {
        /// <summary>AudioSource for recognize.</summary>
        public AudioSource audioSource;

        /// <summary>
        /// FFT window for audio.
        /// </summary>
        public FFTWindow fftWindow = FFTWindow.Hanning;

        /// <summary>
        /// This is called immediately after LipSync.Awake. 
        /// </summary>
        public void Start()
        {
            InitializeRecognizer();
        }

        /// <summary>
        /// Called every frame. 
        /// </summary>
        public void Update()
        {
            // Does nothing until Start has created the recognizer, and while no clip is assigned.
            if (runtimeRecognizer == null || audioSource.clip == null)
                return;
            recognizeResult = runtimeRecognizer.RecognizeByAudioSource(audioSource, fftWindow);
            UpdateForward();
        }

        public void ReadPcmData(float[] pcmData)
        {
            if (runtimeRecognizer == null)
            {
                return;
            }
            runtimeRecognizer.playingAudioSpectrum = pcmData;
            recognizeResult = runtimeRecognizer.RecognizeByAudioSource(audioSource, fftWindow);
            UpdateForward();
        }
    }
}
