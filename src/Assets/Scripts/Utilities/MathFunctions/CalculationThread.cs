/*
 * Fits statistics and geometry to 2D point clouds. ConfidenceEllipse runs the fit on a worker
 * thread and returns the result through a callback from a main-thread coroutine. CenterOfGravity
 * places one UI dot per sample from six templates. Each CalculationThread registers itself in a
 * static list when constructed and leaves it when done or aborted, so AbortAll can stop pending
 * work.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;

namespace LorreNix.MathFunctions {

	public class CalculationThread {

		/// <summary>
		/// The constructor adds to this list; Abort and the finished coroutine remove from it.
		/// </summary>
		public static List<CalculationThread> calculationThreads = new List<CalculationThread>();

		protected Thread thread;
		protected bool threadRunning = false;

		protected CalculationThread() {
			calculationThreads.Add(this);
		}

		public void Abort() {
			try {
				if(thread != null) {
					thread.Abort();
				}
				if(calculationThreads != null && calculationThreads.Contains(this)) {
					calculationThreads.Remove(this);
				}
			} catch(System.Exception) {
			}
		}

		public static void AbortAll() {
			// Iterates a copy because each Abort removes its own entry from the list.
			foreach(CalculationThread thread in calculationThreads.ToList()) {
				thread?.Abort();
			}
		}

		public delegate void CallBackComplexArray(System.Numerics.Complex[] array);
		public delegate void CallBackFloat(float value);
		public delegate void CallBackVector2(Vector2 vector2);
		public delegate void CallBackEllipse(MathUtilities.Ellipse ellipse);
		public delegate void CallBackTexture(Texture2D texture);
	}

	public static class MathUtilities {

		public static T Somme<T>(List<T> data) {
			// dynamic resolves + at runtime, so one body sums floats or Vector2s; default(T) is
			// the starting zero.
			dynamic somme = default(T);
			foreach (T d in data) {
				somme += d;
			}
			return somme;
		}

		public static T Average<T>(List<T> data) {
			dynamic average = default(T);
			foreach(T d in data) {
				average += d;
			}
			average = average / data.Count;
			return average;
		}

		public static float Variance(List<float> data) {
			if (data == null || data.Count == 0) return 0;

			float average = Average(data);
			float result = 0;
			foreach(float d in data) {
				result += Mathf.Pow(d - average, 2);
			}
			// Population variance (divides by N): for 1 and 3 the mean is 2 and the result is (1 +
			// 1) / 2 = 1.
			return result / data.Count;
		}

		public static float StandardDeviation(List<float> data) {
			return Mathf.Sqrt(Variance(data));
		}

		public static float Covariance(List<Vector2> data) {
			Vector2 average = Average(data);
			float result = 0;
			foreach(Vector2 d in data) {
				result += ((d.x - average.x) * (d.y - average.y));
			}
			return result / data.Count;
		}

		public static Vector2 RotateToward(Vector2 x, Vector2 ellispeCenter, float rad) {
			return Rotate(x - ellispeCenter, rad) + ellispeCenter;
		}
		public static Vector2 Rotate(Vector2 v, float rad) {
			float sinus = Mathf.Sin(rad);
			float cosinus = Mathf.Cos(rad);
			float tx = v.x;
			float ty = v.y;
			v.x = (cosinus * tx) - (sinus * ty);
			v.y = (sinus * tx) + (cosinus * ty);
			return v;
		}

		/// <summary>
		/// Linear regression (1 degree) -> slope = tilt, origin = height of the line passing at x = 0
		/// </summary>
		public static void GetLinearRegression(List<Vector2> data, out float slope, out float origin) {
			if(data == null || data.Count == 0) {
				slope = 0;
				origin = 0;
				return;
			}

			float sum_x_y = Somme(data.Select(x => x.x * x.y).ToList());
			float sum_x = Somme(data.Select(x => x.x).ToList());
			float sum_x2 = Somme(data.Select(x => x.x * x.x).ToList());
			float sum_y = Somme(data.Select(x => x.y).ToList());

			// Least squares: for (0,1), (1,3), (2,5), n = 3, Σxy = 13, Σx = 3, Σx² = 5, Σy = 9,
			// giving slope = (39 − 27) / (15 − 9) = 2 and origin = (9 − 6) / 3 = 1. When every x
			// is equal the denominator is zero.
			slope = ((data.Count * sum_x_y) - (sum_x * sum_y)) / ((data.Count * sum_x2) - Mathf.Pow(sum_x, 2));
			origin = (sum_y - (slope * sum_x)) / data.Count;
		}

		/// <summary>
		/// Returns the angle in radiant of the inclinaison of the line
		/// </summary>
		public static float GetLineTilt(float linearSlope) {
			// if line if rotated of exactly 90° or -90° the slope will be infinity (the line is vertical and pass by x)
			if(float.IsPositiveInfinity(linearSlope)) return 90 * Mathf.Deg2Rad;
			else if(float.IsNegativeInfinity(linearSlope)) return -90 * Mathf.Deg2Rad;

			// Equivalent to atan(slope) in (−π/2, π/2): SignedAngle measures from (1, slope) to
			// +x, so the sign is flipped; slope 1 gives π/4.
			Vector2 slopeToRotation = new Vector2(1, linearSlope).normalized;
			return -Vector2.SignedAngle(slopeToRotation, Vector2.right) * Mathf.Deg2Rad;
		}

		public static float DistanceToLine(Vector2 point, float slope, float origin) {
			float a = slope;
			float b = -1f;
			float c = origin;
			// Signed distance to slope·x − y + origin = 0; slope 0, origin 1 and point (0, 3) give
			// −2. Only the variance of these distances is used, so the sign does not matter.
			return ((a * (point.x) + b * (point.y) + c) / (Mathf.Sqrt(a * a + b * b)));
		}

		public class Ellipse {
			// https://math.stackexchange.com/questions/1573497/how-to-find-angle-at-given-2d-coordinate-within-an-ellipse-at-the-ellipse-center

			public Ellipse(Vector2 center, float length, float width, float rotation) {
				this.A = length / 2;
				this.B = width / 2;
				this.Center = center;
				this.Rotation = rotation;
			}

			public float A; /* radius 1 */
			public float B; /* radius 2 */
			public Vector2 Center;
			public float Rotation;

			public Vector2 GetCoordinatesFromAngle(float angle) {
				// Point (A cos t, B sin t) on the axis-aligned ellipse, rotated by Rotation
				// radians and shifted to Center.
				float x = A * Mathf.Cos(angle) * Mathf.Cos(Rotation) - B * Mathf.Sin(angle) * Mathf.Sin(Rotation) + Center.x;
				float y = A * Mathf.Cos(angle) * Mathf.Sin(Rotation) + B * Mathf.Sin(angle) * Mathf.Cos(Rotation) + Center.y;

				return new Vector2(x, y);
			}

			public float GetEllipseArea() {
				return Mathf.PI * A * B;
			}

			public void GizmosDrawEllipse(int points = 360) {
				float pointAngle = 360f / points;
				float angle = 0;
				while(angle < 360) {
					Gizmos.DrawLine(GetCoordinatesFromAngle(angle * Mathf.Deg2Rad), GetCoordinatesFromAngle((angle + pointAngle) * Mathf.Deg2Rad));
					angle += pointAngle;
				}
			}

			public static float GetEllipseWidth_ConfidenceRegion90(List<Vector2> data, float mainLine_slope, float mainLine_origin) {
				// https://www.researchgate.net/publication/299485027_Analysis_of_human_stability_-_statistical_and_dynamic_approaches
				return 2 * Mathf.Sqrt(4.6f * Variance(data.Select(x => DistanceToLine(x, mainLine_slope, mainLine_origin)).ToList()));
			}

			public static float GetEllipseLength_ConfidenceRegion90(List<Vector2> data, float mainLine_slope, float mainLine_origin, Vector2 pivot) {
				// line perpendicular to the other
				float perpendicularLine_slope = -1 / mainLine_slope;
				float perpendicularLine_origin = pivot.y - (perpendicularLine_slope * pivot.x);

				// https://www.researchgate.net/publication/299485027_Analysis_of_human_stability_-_statistical_and_dynamic_approaches
				return 2 * Mathf.Sqrt(4.6f * Variance(data.Select(x => DistanceToLine(x, perpendicularLine_slope, perpendicularLine_origin)).ToList()));
			}
		}
	}

	public class CenterOfGravity {
		public static void StartCalculation(List<Vector2> CoGs, RectTransform container, List<RectTransform> templates) {
			// Needs a non-empty sample count divisible by 6 and exactly six templates; otherwise
			// the container is left as it is.
			if(CoGs == null || CoGs.Count == 0 || CoGs.Count % 6 != 0 || templates == null || templates.Count != 6) return;


			int validDataCount = Mathf.RoundToInt(CoGs.Count / 6f);
			// clear all childs
			for (int childIndex = container.childCount - 1; childIndex >= 0; childIndex--) {
				GameObject.DestroyImmediate(container.GetChild(childIndex).gameObject);
			}

			// duplicate and place CoG dot
			for (int CoGsIndex = 0; CoGsIndex < validDataCount * 6; CoGsIndex++) {
				// Samples form six consecutive equal blocks, each with its own template: with 12
				// samples validDataCount is 2, so indices 0–1 use template 0 and 10–11 use
				// template 5.
				int templateIndex = Mathf.FloorToInt(CoGsIndex / (float)validDataCount);

				if(templates[templateIndex]) {
					RectTransform dot = GameObject.Instantiate(templates[templateIndex], container);
					// Equal anchors pin the dot to a point in normalized container coordinates,
					// from (0, 0) at bottom-left to (1, 1) at top-right.
					dot.anchorMin = dot.anchorMax = CoGs[CoGsIndex];
				}
			}
		}
	}

	public class ConfidenceEllipse : CalculationThread {

		MathUtilities.Ellipse ellipse;
		CallBackEllipse callback_ellipseReady;

		public static void StartCalculation(MonoBehaviour caller, List<Vector2> data, CallBackEllipse callback_ellipseReady) {
			new ConfidenceEllipse(caller, data, callback_ellipseReady);
		}

		public ConfidenceEllipse(MonoBehaviour caller, List<Vector2> data, CallBackEllipse callback_ellipseReady) {
			this.callback_ellipseReady = callback_ellipseReady;

			// Destroying caller or deactivating its GameObject stops the coroutine, and the
			// callback is then never invoked.
			caller.StartCoroutine(CoroutineEllipse(data));
		}

		IEnumerator CoroutineEllipse(List<Vector2> data) {
			// Set before the thread starts so the wait below cannot see false before the worker
			// begins.
			threadRunning = true;
			try {
				thread = new Thread(() => {
					ThreadedEllipse(data);
				});
				thread.Start();
			} catch(System.Exception e) {
				Debug.LogError("Exception catch on polar thread start : " + e.Message + ". Starting function in main thread...");
				ThreadedEllipse(data);
			}

			// Polled once per frame, so the callback runs on the main thread.
			yield return new WaitWhile(() => threadRunning);
			calculationThreads.Remove(this);
			
			// ellipse stays null when data is empty, so the callback then receives null.
			callback_ellipseReady?.Invoke(ellipse);
		}

		void ThreadedEllipse(List<Vector2> data) {
			this.threadRunning = true;

			if(data.Count == 0) {
				this.threadRunning = false;
				return;
			}

			// https://www.researchgate.net/publication/299485027_Analysis_of_human_stability_-_statistical_and_dynamic_approaches

			Vector2 ellispeCenter = MathUtilities.Average(data);
			// The center is the mean point, and the main axis is the least-squares line of y on x,
			// whose tilt becomes the ellipse Rotation.
			MathUtilities.GetLinearRegression(data, out float mainLine_slope, out float mainLine_origin);
			float mainLine_Tilt = MathUtilities.GetLineTilt(mainLine_slope);

			// is line verticaly aligned with x = 0 ?
			MathUtilities.GetLinearRegression(data.Select(x => MathUtilities.RotateToward(x, ellispeCenter, 90 * Mathf.Deg2Rad)).ToList(),
												out float rotated_slope, out float rotated_origin);
			// If the fit after a 90° turn is within 30° of horizontal, the cloud is within 30° of
			// vertical. The main slope then becomes the negative reciprocal of the rotated slope,
			// through the center; a rotated slope of 0.2 gives −5.
			if(Mathf.Abs(MathUtilities.GetLineTilt(rotated_slope)) < 30 * Mathf.Deg2Rad) {
				mainLine_slope = -1 / rotated_slope;
				mainLine_origin = ellispeCenter.y - (mainLine_slope * ellispeCenter.x);
				mainLine_Tilt = MathUtilities.GetLineTilt(mainLine_slope);
			}
			
			// Length comes from distances to the perpendicular through the center, which measure
			// spread along the main axis; width comes from distances to the main line, which
			// measure spread across it.
			float ellispeLenght = MathUtilities.Ellipse.GetEllipseLength_ConfidenceRegion90(data, mainLine_slope, mainLine_origin, ellispeCenter);
			float ellispeWidth = MathUtilities.Ellipse.GetEllipseWidth_ConfidenceRegion90(data, mainLine_slope, mainLine_origin);
			ellipse = new MathUtilities.Ellipse(ellispeCenter, ellispeLenght, ellispeWidth, mainLine_Tilt);
			
			this.threadRunning = false;
		}
	}
}
