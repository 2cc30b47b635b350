/*
 * Builds a time-frequency map of a sample list by correlating it with Morlet-shaped complex
 * kernels at frequencyCount logarithmically spaced frequencies, then resamples that grid into a
 * colored texture. A coroutine started on the caller runs ThreadedWavelet on a worker thread, or
 * inline if the thread cannot start. While the worker runs, the coroutine reports progression
 * every fixed update. Afterwards it reports once more, passes the texture to the callback, waits
 * one more fixed update and calls Abort. The worker writes progression and colorTable, and the
 * coroutine reads them through GetProgression and, once threadRunning has dropped, GetTexture.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace LorreNix.MathFunctions
{
    public class Wavelet : CalculationThread
    {
        public static void StartCalculation(MonoBehaviour caller, List<float> data, Vector2Int textureSize, Gradient waveletColors, CallBackTexture callback_textureReady, CallBackFloat callback_progression, string debugHeader = "")
        {
            new Wavelet(caller, data, textureSize, waveletColors, callback_textureReady, callback_progression, debugHeader);
        }

        #region Initialization
        private WaveletParameters waveletParameters = new WaveletParameters();
        /// <summary>
        /// timeCount caps how many time columns are computed, frequencyCount sets the number of
        /// frequency rows, and the constructor replaces sampling.
        /// </summary>
        private class WaveletParameters
        {
            public int timeCount = 256;
            public int frequencyCount = 256;
            public int frequencyMin = 10;
            public int frequencyMax = 999;
            public int sampling = 75;

            public float GetFrequency(int freqIndex)
            {
                // Index 0 gives the highest value (9.8911 with the defaults), and larger indices
                // fall toward 0.1; index 128 gives 0.9901.
                return frequencyMin / 100f + (frequencyMax - frequencyMin) / 100f * ((Mathf.Pow(10, 2 * (1 - freqIndex / (float)frequencyCount)) - 1) / Mathf.Pow(10, 2));
            }
        }

        Color[] colorTable;
        Vector2Int textureSize;
        CallBackTexture callback_textureReady;
        CallBackFloat callback_progression;
        Gradient waveletColors;
        /// <summary>
        /// Fraction of the transform completed, written by the worker; it can slightly exceed 1,
        /// which is why GetProgression clamps it.
        /// </summary>
        float progression;
        System.Diagnostics.Stopwatch stopwatch;
        string debugHeader = "";
        #endregion

        protected Wavelet(MonoBehaviour caller, List<float> data, Vector2Int textureSize, Gradient waveletColors, CallBackTexture callback_textureReady, CallBackFloat callback_progression, string debugHeader="")
        {
            // Example: a fixedDeltaTime of 0.02 gives 50, which sets every kernel length below.
            waveletParameters.sampling = Mathf.RoundToInt(1 / Time.fixedDeltaTime);

            this.textureSize = textureSize;
            this.waveletColors = waveletColors;
            this.callback_textureReady = callback_textureReady;
            this.callback_progression = callback_progression;
            progression = 0;
            this.debugHeader = debugHeader;

            caller.StartCoroutine(CoroutineWavelet(data));
        }

        private IEnumerator CoroutineWavelet(List<float> data)
        {
            stopwatch = new System.Diagnostics.Stopwatch();
            stopwatch.Start();

            // Raised before the thread starts so the loop below cannot exit before the worker has
            // begun.
            threadRunning = true;
            try
            {
                thread = new System.Threading.Thread(() => { ThreadedWavelet(data); });
                thread.Start();
            }
            catch (Exception e)
            {
                Debug.LogError("Exception catch on wavelet thread start : " + e.Message + ". Starting function in main thread...");
                ThreadedWavelet(data);
            }
            while (threadRunning)
            {
                if (callback_progression != null)
                {
                    callback_progression(GetProgression());
                }

                yield return new WaitForFixedUpdate();
            }

            // Reported after the worker ends, so listeners receive the final value.
            if (callback_progression != null)
            {
                callback_progression(GetProgression());
            }
            if (callback_textureReady != null)
            {
                callback_textureReady(GetTexture());
            }

            // Abort runs one fixed update after the texture callback.
            yield return new WaitForFixedUpdate();
            Abort();
        }

        private bool IsWaveltReady()
        {
            return !threadRunning && colorTable!=null;
        }

        private Texture2D GetTexture()
        {
            if (!IsWaveltReady())
            {
                return null;
            }

            Texture2D result = new Texture2D(textureSize.x, textureSize.y);
            result.SetPixels(colorTable);
            result.Apply();
            return result;
        }

        private void ThreadedWavelet(List<float> data)
        {
            // Allocated before the empty check, so empty input still yields an all-zero texture.
            colorTable = new Color[textureSize.x * textureSize.y];

            threadRunning = true;
            if (data.Count == 0)
            {
                threadRunning = false;
                return;
            }

            // At most one column per sample, per timeCount and per pixel column; for example, 1000
            // samples at width 128 give 128.
            int timeCount = Mathf.Min(new int[] { data.Count, waveletParameters.timeCount, textureSize.x });
            float[,] transformedArray = new float[timeCount, waveletParameters.frequencyCount];

            // f counts down, so frequencies are processed from lowest to highest, and progression
            // rises with frequencyCount - 1 - f.
            for (int f = waveletParameters.frequencyCount - 1; f >= 0; f--)
            {
                float freq = waveletParameters.GetFrequency(f);
                if (freq == 0)
                {
                    for (int t = 0; t < timeCount; t++)
                    {
                        transformedArray[t, f] = 0;
                    }
                    continue;
                }
                // Kernel length in samples is round(5 * sampling / freq), which is five periods of
                // freq. For example, sampling 50 gives 250 at frequency 1 and 25 at 9.89.
                float filterTimeLong = Mathf.Round(waveletParameters.sampling * 5 / freq);
                if(filterTimeLong == 0)
                {
                    for (int t = 0; t < timeCount; t++)
                    {
                        transformedArray[t, f] = 0;
                    }
                    continue;
                }
                Vector2[] waveletMorlet = new Vector2[(int)(filterTimeLong)];
                for (int k = 0; k < filterTimeLong; k++)
                {
                    // m runs from -3 to just under 3. Each tap is the Gaussian 1/√(2π) · e^(-m²/2)
                    // times the cos and sin of 5π/3 · m, which makes five full cycles across the
                    // kernel.
                    float millieu = 6.0f * k / filterTimeLong - 3.0f;
                    waveletMorlet[k] = new Vector2((1 / Mathf.Sqrt(2 * Mathf.PI)) * Mathf.Exp(-Mathf.Pow(millieu, 2) / 2) * Mathf.Cos(Mathf.PI * 5 / 3 * millieu), (1 / Mathf.Sqrt(2 * Mathf.PI)) * Mathf.Exp(-Mathf.Pow(millieu, 2) / 2) * Mathf.Sin(Mathf.PI * 5 / 3 * millieu));
                }

                for (int t = 0; t < timeCount; t++)
                {
                    // The kernel is centred on sample N * t / (T - 1), so t spans the first to the
                    // last sample, and the start sits half a kernel earlier. Example: N 100, T
                    // 100, t 50 and L 25 give 50.505 - 12.5, which rounds to 38.
                    int indexs = Mathf.RoundToInt((data.Count) * ((float)t / (timeCount-1)) - filterTimeLong / 2.0f);
                    Vector2 module = Vector2.zero;

                    // Sums each tap's complex product with its sample. The resulting magnitude is
                    // then divided by √L, so longer low-frequency kernels are not favoured, and
                    // passed through ln(x + 1).
                    for (int k = 0; k < filterTimeLong; k++)
                    {
                        int index;
                        // Indices outside the data are mirrored at the ends: -4 reads sample 4,
                        // and with 100 samples, 105 reads 198 - 105 = 93. A tap whose mirror still
                        // falls outside the data, as happens when the kernel is longer than the
                        // data, adds nothing.
                        if (indexs < 0)
                        {
                            index = -indexs;
                        }
                        else if (indexs >= data.Count)
                        {
                            index = Mathf.FloorToInt(2 * (data.Count - 1) - indexs);
                        }
                        else
                        {
                            index = indexs;
                        }

                        if (index >= 0 && index < data.Count)
                        {
                            module += new Vector2(data[index] * waveletMorlet[k].x, data[index] * waveletMorlet[k].y);
                        }

                        indexs += 1;
                    }


                    //non lineaire
                    transformedArray[t, f] = Mathf.Log((Vector2.Distance(module, Vector2.zero) / Mathf.Sqrt(filterTimeLong)) + 1);
                    // With 256 frequencies and 256 columns, the first step (f 255, t 0) gives 0
                    // and the last (f 0, t 255) gives 1 + 1/255.
                    progression = (t + (waveletParameters.frequencyCount - 1f - f) * (timeCount - 1)) / ((waveletParameters.frequencyCount - 1f) * (timeCount - 1));
                }
            }

            for (int xIndex = 0; xIndex < textureSize.x; xIndex++)
            {
                for (int yIndex = 0; yIndex < textureSize.y; yIndex++)
                {
                    float xNormalizedPosition = xIndex / (float)textureSize.x;
                    float yNormalizedPosition = yIndex / (float)textureSize.y;

                    // Bilinear blend over the grid: x maps to time position T * x / W and y to
                    // frequency position F * y / H. The high neighbours are clamped, so at the
                    // last row or column InverseLerp receives equal ends and returns 0.
                    int timeIndexLow = Mathf.FloorToInt(timeCount * xNormalizedPosition);
                    int freqIndexLow = Mathf.FloorToInt(waveletParameters.frequencyCount * yNormalizedPosition);
                    int timeIndexHigh = Mathf.Clamp(timeIndexLow + 1, 0, timeCount - 1);
                    int freqIndexHigh = Mathf.Clamp(freqIndexLow + 1, 0, waveletParameters.frequencyCount - 1);

                    float normalizedDistanceBeatween_x_atLowIndex = Mathf.InverseLerp(timeIndexLow, timeIndexHigh, xNormalizedPosition*timeCount);
                    float normalizedDistanceBeatween_y_atLowIndex = Mathf.InverseLerp(freqIndexLow, freqIndexHigh, yNormalizedPosition*waveletParameters.frequencyCount);

                    float value = Mathf.Lerp( Mathf.Lerp(transformedArray[timeIndexLow, freqIndexLow], transformedArray[timeIndexHigh, freqIndexLow], normalizedDistanceBeatween_x_atLowIndex),
                                Mathf.Lerp(transformedArray[timeIndexLow, freqIndexHigh], transformedArray[timeIndexHigh, freqIndexHigh], normalizedDistanceBeatween_x_atLowIndex),
                                normalizedDistanceBeatween_y_atLowIndex);

                    // The row is flipped so frequency index 0, the highest frequency, lands at the
                    // top. Values under 0.006 stay white, and all others read the gradient at
                    // twice the value.
                    colorTable[(textureSize.y - 1 - yIndex) * textureSize.x + xIndex] = value < 0.006f ? Color.white : waveletColors.Evaluate(value * 2);

                }
            }
            threadRunning = false;
        }

        private float GetProgression()
        {
            return Mathf.Clamp01(progression);
        }
    }
}
