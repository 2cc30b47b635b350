// Stand-in for the maker's device SDK: the StaticVR force plate replaying a CoP recording, the MotionVR platform
// keeping what it is sent, a tracker manager with no tracker, and the hosting manager's project index.
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Solvira.Device.Platform
{
    public static class StaticVR
    {
        static Vector2[] recording = { Vector2.zero };

        // The host hands a recording over: lines "x;y", both in [-1, 1], one per fixed step, looped
        public static void Load(string file)
        {
            recording = File.ReadAllLines(file).Where(l => l.Trim() != "").Select(l => l.Split(';'))
                .Select(p => new Vector2(float.Parse(p[0], CultureInfo.InvariantCulture), float.Parse(p[1], CultureInfo.InvariantCulture))).ToArray();
        }

        public static Vector2 GetCoP() => recording[Player.FixedSteps % recording.Length];

        // In mm from the centre of the plate
        public static Vector2 GetRealCoP()
        {
            Vector2 size = Internal.StaticVR_Manager.CurrentForcePlateDevice.GetSize();
            return new Vector2(GetCoP().x * size.x / 2, GetCoP().y * size.y / 2);
        }
    }

    public struct LogicalModifiers
    {
        public float Pitch;
        public float Roll;
        public float Height;

        public LogicalModifiers(float pitch, float roll, float height) { Pitch = pitch; Roll = roll; Height = height; }

        public Vector2 ToVector2() => new Vector2(Pitch, Roll);
    }

    public static class MotionVR
    {
        static LogicalModifiers modifiers;

        // Ready once activated, or while the SDK runs it in flexible mode
        public static bool IsReady() => Internal.MotionVR.MotionVR_Manager.Activated || Internal.MotionVR.MotionVR_Manager.FlexibleModeEnabled;
        public static void SendModifiers(LogicalModifiers newModifiers) => modifiers = newModifiers;
        public static LogicalModifiers GetModifiers() => modifiers;
    }
}

namespace Solvira.Device.Platform.Internal
{
    public class ForcePlateDevice
    {
        // Width and length in mm
        public Vector2 GetSize() => new Vector2(367, 238);
    }

    public static class StaticVR_Manager
    {
        public static bool UseOldCoPAverage;
        public static ForcePlateDevice CurrentForcePlateDevice = new ForcePlateDevice();
    }
}

namespace Solvira.Device.Platform.Internal.MotionVR
{
    public static class MotionVR_Manager
    {
        public static bool FlexibleModeEnabled;
        public static float FactorFront;
        public static float FactorRear;
        public static float FactorGlobal;
        public static bool Activated { get; private set; }
        public static DynamicPlatformDevice_MotionVR CurrentDynamicPlatformDevice { get; private set; } = new DynamicPlatformDevice_MotionVR();

        public static void Unsafe_Activate() => Activated = true;

        // The host powers the platform on afresh for each scene
        public static void Reset()
        {
            FlexibleModeEnabled = Activated = false;
            FactorFront = FactorRear = FactorGlobal = 0;
            Platform.MotionVR.SendModifiers(new LogicalModifiers());
            CurrentDynamicPlatformDevice = new DynamicPlatformDevice_MotionVR();
        }
    }

    public class DynamicPlatformDevice_MotionVR : Object
    {
        public float InitHeight = -1;
        public int[] LogicalValues;

        public void Unsafe_SendInitToMotionVR(float height) => InitHeight = height;
        public void Unsafe_SendLogicalValuesToMotionVR(int[] values) => LogicalValues = values;
    }
}

namespace Solvira.Device.Tracker
{
    public static class TrackerManager
    {
        public static int Count => 0;
        public static Transform GetTracker(int index) => null;
    }
}

namespace Solvira.Packages.HostingManager
{
    public static class Projects
    {
        // Set by the host: 0 hCTSIB, 1 CTSIB_VR, else SOT
        public static int ProjectIndex = 2;

        public static int GetProjectIndex() => ProjectIndex;
    }
}
