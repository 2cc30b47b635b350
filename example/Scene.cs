using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using LorreNix.MathFunctions;
using Solvira.PatientManager;
using UnityEngine;
using UnityEngine.UI;

// What the host does for every scene: objects built under an inactive root, frames played, commands read
public abstract class Scene
{
    static readonly FieldInfo calculationThread = typeof(CalculationThread).GetField("thread", BindingFlags.NonPublic | BindingFlags.Instance);

    protected GameObject root;

    protected Scene()
    {
        System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
        Player.Unload();
        Communication.OnInitialization.RemoveAllListeners();
        root = new GameObject("Scene");
        root.SetActive(false);
    }

    protected GameObject Object(string name, Transform parent = null, bool active = true)
    {
        GameObject gameObject = new GameObject(name);
        gameObject.transform.SetParent(parent ?? root.transform);
        gameObject.SetActive(active);
        return gameObject;
    }

    protected T Add<T>(string name, Transform parent = null) where T : Component, new() => Object(name, parent).AddComponent<T>();

    // A frame waits for the analyses' worker threads, so that a run is the same every time
    public static void Frame()
    {
        Player.Frame(() =>
        {
            foreach (CalculationThread calculation in CalculationThread.calculationThreads.ToList())
                (calculationThread.GetValue(calculation) as Thread)?.Join();
        });
    }

    // Plays frames for the given seconds, or less when done() turns true or the application quits
    public static void Play(float seconds, Func<bool> done = null)
    {
        for (int frames = Mathf.RoundToInt(seconds / Time.fixedDeltaTime); frames > 0 && !Player.HasQuit && !(done?.Invoke() ?? false); frames--)
            Frame();
    }

    // A click on a hidden or disabled button is refused
    public static bool Click(Button button)
    {
        if (!button.gameObject.activeInHierarchy || !button.interactable)
        {
            Console.WriteLine(button.gameObject.name + " cannot be clicked");
            return false;
        }
        button.onClick.Invoke();
        return true;
    }

    public void Run(TextReader input)
    {
        for (string line = input.ReadLine(); line != null && !Player.HasQuit; line = input.ReadLine())
        {
            if (line.Trim() != "") Execute(line);
        }
    }

    // One command; an exception thrown by a handler is printed and the session goes on
    public void Execute(string line)
    {
        Console.WriteLine("> " + line);
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        try
        {
            switch (words[0])
            {
                case "wait":
                    Play(float.Parse(words[1]));
                    return;
                case "key":
                    Input.PressKey(Enum.Parse<KeyCode>(words[1]));
                    break;
                case "show":
                    Show();
                    return;
                default:
                    if (!Execute(words)) Console.WriteLine("Unknown command: " + line);
                    break;
            }
        }
        catch (Exception e)
        {
            Console.WriteLine("Exception: " + (e is TargetInvocationException ? e.InnerException : e).Message);
        }
        Frame();
    }

    protected abstract bool Execute(string[] words);
    protected abstract void Show();
}
