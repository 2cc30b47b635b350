using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test runs in a folder of its own, where the results and the research file are written
public abstract class SceneTest
{
    protected SceneTest()
    {
        // xUnit builds a new instance for each test, so each test gets a fresh folder. The working
        // directory is process-wide, which is why parallel runs are disabled.
        Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory("assessment").FullName);
    }

    // Four-second trials: the example's CoP recording once through
    protected static AssessmentScene Assessment(int project = 2, int trials = 1, int normsChoice = 1, string language = "English")
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>
        {
            ["Trials number"] = trials, ["Trials duration"] = 4, ["Random sequence"] = false, ["MotionVR amplitude"] = 0.8,
            ["Stable between trials"] = false, ["Anterior-posterior only"] = false, ["Research"] = false, ["MotionV2Compatibility"] = false, ["normsChoice"] = normsChoice
        };
        File.WriteAllText("parameters.json", JsonSerializer.Serialize(parameters));
        // The recording is read from the build output, because the working directory now points at
        // the temporary folder.
        return new AssessmentScene("parameters.json", Path.Combine(AppContext.BaseDirectory, "cop.txt"), project, language);
    }

    protected static AssessmentScene Started(int project = 2, params string[] menu)
    {
        AssessmentScene scene = Assessment(project);
        Run(scene, "age 45", "height 175");
        Run(scene, menu);
        Run(scene, "start");
        return scene;
    }

    protected static void Run(Scene scene, params string[] commands)
    {
        foreach (string command in commands) scene.Execute(command);
    }

    // Calls the action at the end of every frame, before the coroutines started after it
    protected static IEnumerator EveryFrame(Action action)
    {
        // This never finishes on its own, so the caller has to stop the coroutine.
        while (true)
        {
            action();
            yield return new WaitForEndOfFrame();
        }
    }
}
