// Stand-in for Unity's player loop: messages, coroutines, virtual time, input, Application, Debug and Gizmos.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    // Plays frames: pending Start, FixedUpdate, WaitForFixedUpdate coroutines, Update, coroutines waiting on null
    // or WaitWhile, then WaitForEndOfFrame ones. One fixed step (0.02 s) a frame.
    public static class Player
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        public static int FixedSteps { get; private set; }
        public static bool HasQuit { get; private set; }

        internal static void Register(GameObject gameObject) => objects.Add(gameObject);
        internal static IEnumerable<GameObject> Objects() => objects.Where(o => o.activeInHierarchy).ToList();

        // settle: the host's wait for its worker threads, at the start and before the coroutines waiting on null or WaitWhile
        public static void Frame(Action settle)
        {
            settle();
            Input.BeginFrame();
            foreach (MonoBehaviour behaviour in pendingStart.ToList())
            {
                pendingStart.Remove(behaviour);
                if (!behaviour || !behaviour.state.enabled) continue;
                behaviour.state.started = true;
                if (Send(behaviour, "Start") is IEnumerator routine) StartCoroutine(behaviour, routine);
            }
            foreach (MonoBehaviour behaviour in behaviours.ToList()) if (behaviour.state.enabled) Send(behaviour, "FixedUpdate");
            Resume(c => c.wait is WaitForFixedUpdate);
            foreach (MonoBehaviour behaviour in behaviours.ToList()) if (behaviour.state.enabled) Send(behaviour, "Update");
            settle();
            Resume(c => c.wait == null || c.wait is WaitWhile w && !w.predicate());
            Resume(c => c.wait is WaitForEndOfFrame);
            FixedSteps++;
            Time.time = FixedSteps * Time.fixedDeltaTime;
        }

        // Destroys every object and starts again from time 0
        public static void Unload()
        {
            foreach (GameObject gameObject in objects.Where(o => o.transform.parent == null).ToList()) Destroy(gameObject);
            objects.Clear();
            behaviours.Clear();
            pendingStart.Clear();
            coroutines.Clear();
            FixedSteps = 0;
            Time.time = 0;
            HasQuit = false;
        }

        internal static void Quit()
        {
            foreach (MonoBehaviour behaviour in behaviours.ToList()) Send(behaviour, "OnApplicationQuit");
            HasQuit = true;
        }

        internal static void Activate(GameObject gameObject)
        {
            foreach (Component component in gameObject.components.ToList()) Enable(component);
            foreach (Transform child in gameObject.transform.children.ToList())
                if (child.gameObject.activeSelf) Activate(child.gameObject);
        }

        internal static void Deactivate(GameObject gameObject)
        {
            foreach (MonoBehaviour behaviour in gameObject.components.OfType<MonoBehaviour>().ToList())
            {
                coroutines.RemoveAll(c => c.owner == behaviour || !c.owner);
                if (!behaviour.state.enabled) continue;
                behaviour.state.enabled = false;
                behaviours.Remove(behaviour);
                Send(behaviour, "OnDisable");
            }
            foreach (Transform child in gameObject.transform.children.ToList())
                if (child.gameObject.activeSelf) Deactivate(child.gameObject);
        }

        internal static void Enable(Component component)
        {
            if (!(component is MonoBehaviour behaviour) || behaviour.state.enabled) return;
            if (!behaviour.state.awoken)
            {
                behaviour.state.awoken = true;
                Send(behaviour, "Awake");
                if (!behaviour || !behaviour.gameObject.activeInHierarchy) return;
            }
            behaviour.state.enabled = true;
            behaviours.Add(behaviour);
            Send(behaviour, "OnEnable");
            if (!behaviour.state.started && !pendingStart.Contains(behaviour)) pendingStart.Add(behaviour);
        }

        internal static void Destroy(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject gameObject)
            {
                if (gameObject.activeInHierarchy) Deactivate(gameObject);
                foreach (Transform child in gameObject.transform.children.ToList()) Destroy(child.gameObject);
                gameObject.transform.parent?.children.Remove(gameObject.transform);
                foreach (Component component in gameObject.components) component.destroyed = true;
                objects.Remove(gameObject);
            }
            else if (obj is Component component)
            {
                if (component is MonoBehaviour behaviour && behaviour.state.enabled)
                {
                    behaviour.state.enabled = false;
                    behaviours.Remove(behaviour);
                    Send(behaviour, "OnDisable");
                }
                component.gameObject.components.Remove(component);
                coroutines.RemoveAll(c => c.owner == component);
            }
            obj.destroyed = true;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine { owner = owner, routine = routine };
            Step(coroutine);
            if (!coroutine.done) coroutines.Add(coroutine);
            return coroutine;
        }

        internal static void StopCoroutine(IEnumerator routine) => coroutines.RemoveAll(c => c.routine == routine);

        static void Resume(Func<Coroutine, bool> ready)
        {
            foreach (Coroutine coroutine in coroutines.ToList())
            {
                if (coroutines.Contains(coroutine) && ready(coroutine)) Step(coroutine);
                if (coroutine.done) coroutines.Remove(coroutine);
            }
        }

        static void Step(Coroutine coroutine)
        {
            try
            {
                if (coroutine.routine.MoveNext()) coroutine.wait = coroutine.routine.Current;
                else coroutine.done = true;
            }
            catch (Exception e)
            {
                coroutine.done = true;
                Debug.LogException(e);
            }
        }

        // Calls a message (Awake, Start, Update...) declared by the behaviour's class or one of its bases; an exception is logged
        static object Send(MonoBehaviour behaviour, string message)
        {
            Type type = behaviour.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[(type, message)] = method;
            }
            try
            {
                return method?.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object wait;
        internal bool done;
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class WaitWhile
    {
        internal readonly Func<bool> predicate;

        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
    }

    public static class Time
    {
        /// <summary>
        /// Fixed at 0.02 s every frame, unlike Unity, where deltaTime is the measured time since
        /// the last frame.
        /// </summary>
        public static float deltaTime => fixedDeltaTime;
        public static float fixedDeltaTime => 0.02f;
        public static float time { get; internal set; }
    }

    public enum KeyCode { A, C, E, F, G, O, P, S, T, Return, Backspace }

    // The host presses keys for one frame and sets the mouse position
    public static class Input
    {
        static HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        static HashSet<KeyCode> down = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; set; }

        public static void PressKey(KeyCode key) => pressed.Add(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        /// <summary>
        /// True only in the frame after PressKey, just like GetKeyDown, unlike Unity, where GetKey
        /// stays true for as long as the key is held.
        /// </summary>
        public static bool GetKey(KeyCode key) => down.Contains(key);

        internal static void BeginFrame()
        {
            down = pressed;
            pressed = new HashSet<KeyCode>();
        }
    }

    public static class Application
    {
        /// <summary>
        /// The current working directory, unlike Unity, which gives the project's Assets folder in
        /// the editor or the player's data folder in a build.
        /// </summary>
        public static string dataPath => System.IO.Directory.GetCurrentDirectory();

        // Ends the player loop once the current frame is over
        public static void Quit() => Player.Quit();
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);
    }

    public static class Gizmos
    {
        public static Color color;

        /// <summary>
        /// Nothing is drawn in this stub, where Unity draws gizmos in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
    }
}
