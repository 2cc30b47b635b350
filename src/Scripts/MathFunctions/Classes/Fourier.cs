/*
 * Computes the discrete Fourier spectrum of a sample list and can render its magnitudes as a
 * one-pixel-wide vertical color strip. On the async path the constructor starts a coroutine on the
 * caller. That coroutine runs ThreadedFourier on a worker thread, or inline if the thread cannot
 * start, waits for threadRunning to drop, then hands the texture and then the complex array to the
 * callbacks. On the sync path the same computation runs on the calling thread and only the array
 * is delivered. The worker and the coroutine share the threadRunning flag and the result and
 * colorTable fields, and the sampling rate is read as 1 / Time.fixedDeltaTime.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace LorreNix.MathFunctions
{
    public class Fourier : CalculationThread
    {
        #region Bound

        #region Calling
        public static void StartCalculation(MonoBehaviour caller, List<float> data, int textureSize, Gradient waveletColors, CallBackTexture callback_textureReady, CallBackComplexArray callback_arrayReady)
        {
            Debug.Log("Start fourier async calculation");

            new Fourier(caller, data, textureSize, waveletColors, callback_textureReady, callback_arrayReady);
        }
        public static void StartCalculation(List<float> data, CallBackComplexArray callback_arrayReady)
        {
            Debug.Log("Start fourier sync calculation");

            new Fourier(data, callback_arrayReady);
        }
        #endregion
        #region Tools
        /// <summary>
        /// Bin index to frequency for N samples taken at samplingFrequency, computed as index * fs
        /// / N; for example, bin 5 of 100 samples at 50 Hz gives 2.5.
        /// </summary>
        public static float FourierIndexToFrequency(int index, int dataCount, float samplingFrequency)
        {
            return index * samplingFrequency / dataCount;
        }
        public static float MaximalFrequency(System.Numerics.Complex[] array)
        {
            // Starting at bin 1 keeps the zero-frequency term in bin 0 out of the search, and the
            // strict comparison lets the lower bin win a tie.
            int indexOfMax = 1;

            for (int i = 2; i < array.Length; i++)
            {
                indexOfMax = array[i].Magnitude > array[indexOfMax].Magnitude ? i : indexOfMax;
            }

            // The array holds only the lower half of the spectrum, so the sample count is taken as
            // twice its length. Example: fixedDeltaTime 0.02 gives 50 Hz, and 64 bins with the
            // peak at 8 give 8 * 50 / 128 = 3.125.
            return FourierIndexToFrequency(indexOfMax, array.Length * 2, 1 / Time.fixedDeltaTime);
        }
        #endregion Bound

        #endregion
        #region Unbound


        #region Initialization
        private WaveletParameters waveletParameters = new WaveletParameters();
        /// <summary>
        /// Logarithmic row-to-frequency table; here only frequencyCount, frequencyMin, frequencyMax
        /// and sampling are read, and each constructor overwrites sampling.
        /// </summary>
        private class WaveletParameters
        {
            public int timeCount = 256;
            public int frequencyCount = 256;
            public int frequencyMin = 10;
            public int frequencyMax = 999;
            public int sampling = 75;

            /// <summary>
            /// Index 0 maps to the top of the range and frequencyCount to the bottom. With the
            /// defaults, index 0 gives 0.1 + 9.89 * 0.99 = 9.8911, index 128 gives 0.1 + 9.89 *
            /// 0.09 = 0.9901, and index 256 gives 0.1.
            /// </summary>
            public float GetFrequency(int freqIndex)
            {
                return frequencyMin / 100f + (frequencyMax - frequencyMin) / 100f * ((Mathf.Pow(10, 2 * (1 - freqIndex / (float)frequencyCount)) - 1) / Mathf.Pow(10, 2));
            }
        }

        /// <summary>
        /// One color per texture row, allocated anew at the start of each computation.
        /// </summary>
        Color[] colorTable;
        int textureSize;
        CallBackTexture callback_textureReady;
        CallBackComplexArray callback_arrayReady;
        Gradient fourierColors;
        /// <summary>
        /// Lower half of the spectrum; it stays null when fewer than two samples are given.
        /// </summary>
        System.Numerics.Complex[] result;
        #endregion

        public Fourier(MonoBehaviour asyncCaller, List<float> data, int textureSize, Gradient fourierColors, CallBackTexture callback_textureReady, CallBackComplexArray callback_arrayReady)
        {
            this.textureSize = textureSize;
            this.fourierColors = fourierColors;
            this.callback_textureReady = callback_textureReady;
            this.callback_arrayReady = callback_arrayReady;

            // Example: a fixedDeltaTime of 0.02 makes sampling 50, and both bin positions and
            // color scaling depend on this value.
            waveletParameters.sampling = Mathf.RoundToInt(1 / Time.fixedDeltaTime);

            asyncCaller.StartCoroutine(CoroutineFourier(data));
        }

        public Fourier(List<float> data, CallBackComplexArray callback_arrayReady)
        {
            // A texture size of 0 leaves the color loop empty, so this path renders nothing.
            textureSize = default;
            fourierColors = new Gradient();
            this.callback_arrayReady = callback_arrayReady;

            waveletParameters.sampling = Mathf.RoundToInt(1 / Time.fixedDeltaTime);

            // Blocks the caller until done; if data had fewer than two samples, the callback then
            // receives null.
            ThreadedFourier(data);
            calculationThreads.Remove(this);

            if (callback_arrayReady != null)
            {
                callback_arrayReady(GetResults());
            }
        }

        private IEnumerator CoroutineFourier(List<float> data)
        {
            // Set before the thread starts so the wait below cannot pass before the worker has
            // begun.
            threadRunning = true;
            try
            {
                thread = new System.Threading.Thread(() => { ThreadedFourier(data); });
                thread.Start();
            }
            catch (Exception e)
            {
                Debug.LogError("Exception catch on fourier thread start : " + e.Message + ". Starting function in main thread...");
                ThreadedFourier(data);
            }

            // Polled once per frame until the worker clears the flag, so the Unity texture calls
            // below run on the main thread after the computation ends.
            yield return new WaitWhile(() => threadRunning);
            calculationThreads.Remove(this);

            if (callback_textureReady != null)
            {
                callback_textureReady(GetTexture());
            }
            if (callback_arrayReady != null)
            {
                callback_arrayReady(GetResults());
            }
        }

        public bool IsFourierReady()
        {
            // colorTable is assigned at the start of ThreadedFourier, so a non-null table with the
            // flag down means a run has reached its end.
            return !threadRunning && colorTable != null;
        }

        public Texture2D GetTexture()
        {
            if (!IsFourierReady())
            {
                return null;
            }

            // A width of 1 and a height of textureSize match colorTable's length, which SetPixels
            // requires; Apply then uploads the pixels.
            Texture2D result = new Texture2D(1, textureSize);
            result.SetPixels(colorTable);
            result.Apply();
            return result;
        }
        public System.Numerics.Complex[] GetResults()
        {
            return result;
        }

        private void ThreadedFourier(List<float> data)
        {
            Debug.Log("New fourier thread started");
            // Allocated before the length check, so short input still yields a table of default
            // all-zero colors.
            colorTable = new Color[textureSize];



            threadRunning = true;
            if (data.Count < 2)
            {
                threadRunning = false;
                return;
            }

            // Only floor(N / 2) bins are kept, so 7 samples give 3; for real input the upper half
            // mirrors the lower half.
            result = new System.Numerics.Complex[Mathf.FloorToInt(data.Count / 2)];

            // Direct DFT costing O(N^2): bin i sums each sample against cos and sin of 2πij/N, and
            // storing x - iy gives the usual e^(-2πijk/N) sign.
            for (int i = 0; i < Mathf.FloorToInt(data.Count / 2); i++)
            {
                double x = 0, y = 0;
                for (int j = 0; j < data.Count; j++)
                {
                    x += data[j] * Mathf.Cos(2 * Mathf.PI * i * j / data.Count);
                    y += data[j] * Mathf.Sin(2 * Mathf.PI * i * j / data.Count);
                }
                result[i] = new System.Numerics.Complex(x, -y);
            }

            for (int i = 0; i < textureSize; i++)
            {
                // Row i picks its frequency from the logarithmic table, and the frequency falls as
                // i grows.
                float freqBase200 = waveletParameters.GetFrequency(Mathf.RoundToInt(waveletParameters.frequencyCount * i / (float)textureSize));
                // Frequency f sits at the fractional bin N * f / sampling. For example, 200
                // samples, sampling 50 and f 0.9901 give 3.96, which means bins 3 and 4 with
                // weight 0.96. Clamping keeps both bins inside result.
                int resultIndexStart = Mathf.Clamp(Mathf.FloorToInt(data.Count * freqBase200 / waveletParameters.sampling), 0, result.Length - 1);
                int resultIndexEnd = Mathf.Clamp(resultIndexStart + 1, 0, result.Length - 1);
                // At the last bin, start equals end; InverseLerp then returns 0, so that bin's
                // magnitude is used alone.
                float beatweenIndex = Mathf.InverseLerp(resultIndexStart, resultIndexEnd, data.Count * freqBase200 / waveletParameters.sampling);
                float magnitude = Mathf.Lerp((float)result[resultIndexStart].Magnitude, (float)result[resultIndexEnd].Magnitude, beatweenIndex);

                // Stored in reverse so the texture's bottom row holds the lowest frequency and its
                // top row the highest.
                colorTable[textureSize - 1 - i] = ColorFromValue(magnitude, freqBase200);
            }
            threadRunning = false;
        }

        private Color ColorFromValue(float magnitude, float frequency)
        {
            // Magnitude is divided by the square root of the kernel length Wavelet uses at this
            // frequency, then log-compressed. Example: sampling 50 at frequency 1 gives length 250
            // (root 15.81); a magnitude of 158.1 then gives 2 * ln(11) ≈ 4.80, and the gradient is
            // read at 0.2 * sqrt(4.80) ≈ 0.44.
            float logValue = 2 * Mathf.Log(magnitude / Mathf.Sqrt(Mathf.Round(waveletParameters.sampling * 5f / frequency)) + 1);
            return fourierColors.Evaluate((0.2f) * Mathf.Sqrt(logValue));
        }
        #endregion
    }
}
