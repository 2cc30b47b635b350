/*
 * Turns a sequence of 2D points into a texture with one column per resampled point. Each column's
 * color encodes the point's angle around the mean of all points, its filled height encodes the
 * point's distance from that mean, and the space above stays white. A coroutine started on the
 * caller runs ThreadedPolar on a worker thread, or inline if the thread cannot start. It then
 * polls threadRunning every fixed update, removes the instance from calculationThreads, and passes
 * the texture to the callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace LorreNix.MathFunctions
{
    public class Polar : CalculationThread
    {
        public static void StartCalculation(MonoBehaviour caller, List<Vector2> data, Vector2Int textureSize, Gradient waveletColors, CallBackTexture callback_textureReady, string debugHeader = "")
        {
            new Polar(caller, data, textureSize, waveletColors, callback_textureReady, debugHeader);
        }

        #region Initialization
        Color[] colorTable;
        Vector2Int textureSize;
        CallBackTexture callback_textureReady;
        Gradient polarColors;
        System.Diagnostics.Stopwatch stopwatch;
        string debugHeader = "";
        #endregion
        public Polar(MonoBehaviour caller, List<Vector2> data, Vector2Int textureSize, Gradient polarColors, CallBackTexture callback_textureReady, string debugHeader = "")
        {
            this.debugHeader = debugHeader;
            this.textureSize = textureSize;
            this.polarColors = polarColors;
            this.callback_textureReady = callback_textureReady;

            caller.StartCoroutine(CoroutinePolar(data));
        }

        private IEnumerator CoroutinePolar(List<Vector2> data)
        {
            stopwatch = new System.Diagnostics.Stopwatch();
            stopwatch.Start();

            // Set before the thread starts so the polling loop cannot exit early.
            threadRunning = true;
            try
            {
                thread = new System.Threading.Thread(() => { ThreadedPolar(data); });
                thread.Start();
            }
            catch (Exception e)
            {
                Debug.LogError("Exception catch on polar thread start : " + e.Message + ". Starting function in main thread...");
                ThreadedPolar(data);
            }
            while (threadRunning)
            {
                yield return new WaitForFixedUpdate();
            }
            calculationThreads.Remove(this);


            if (callback_textureReady != null)
            {
                callback_textureReady(GetTexture());
            }
        }

        public bool IsPolarReady()
        {
            // colorTable is set when ThreadedPolar begins, so readiness means a run has started
            // and its flag has dropped.
            return !threadRunning && colorTable != null;
        }

        public Texture2D GetTexture()
        {
            if (!IsPolarReady())
            {
                return null;
            }

            // colorTable holds width * height colors, row by row from the bottom, which is the
            // layout SetPixels expects.
            Texture2D result = new Texture2D(textureSize.x, textureSize.y);
            result.SetPixels(colorTable);
            result.Apply();
            return result;
        }

        private void ThreadedPolar(List<Vector2> data)
        {
            // Allocated before the empty check, so empty input still yields a texture of default
            // all-zero colors.
            colorTable = new Color[textureSize.x * textureSize.y];

            threadRunning = true;
            if (data.Count == 0)
            {
                threadRunning = false;
                return;
            }

            Vector2 average = MathUtilities.Average(data);
            // A radius of √2 / 2 (about 0.707) fills a column to the top, and larger radii fill it
            // as well.
            float maxDrawingDistance = Mathf.Sqrt(2) / 2f;

            for (int xIndex = 0; xIndex < textureSize.x; xIndex++)
            {
                // Column x maps to the fractional list position N * x / W. For example, 10 points,
                // width 4 and column 1 give 2.5, so points 2 and 3 are blended half and half.
                // startIndex stays below N because x < W.
                int startIndex = Mathf.FloorToInt(data.Count * xIndex / (float)textureSize.x);
                int endIndex = Mathf.Clamp(startIndex + 1, 0, data.Count - 1);

                Vector2 positionBeatweendIndex = Vector2.Lerp(data[startIndex], data[endIndex], Mathf.InverseLerp(startIndex, endIndex, (float)data.Count * xIndex / textureSize.x));
                // Signed angle in degrees from the +x direction to the point, as seen from the
                // mean.
                float angle = Vector2.SignedAngle(Vector2.right.normalized, (positionBeatweendIndex - average).normalized);
                float radius = Vector2.Distance(positionBeatweendIndex, average);

                for (int yindex = 0; yindex < textureSize.y; yindex++)
                {
                    // Rows count up from the bottom and are colored while y / H stays within
                    // radius / 0.707; for example, height 100 and radius 0.3535 color rows 0
                    // through 50.
                    colorTable[yindex * textureSize.x + xIndex] = (yindex / (float)textureSize.y) <= radius / maxDrawingDistance ? ColorFromAngle(angle) : Color.white;
                }
            }
            threadRunning = false;
        }

        private Color ColorFromAngle(float angle)
        {
            // Negative angles move up by whole turns and are then wrapped into [0, 360), so the
            // gradient is read between 0 and 1; for example, -90 becomes 270 and reads at 0.75.
            for (; angle < 0; angle += 360) { }
            angle %= 360;
            return polarColors.Evaluate(Mathf.InverseLerp(0, 360, angle));
        }
    }
}
