/*
 * Runs the assessment scene through its menu, trials, notification and results, across the three
 * exercises. It then checks the state left in the managers, in the stubbed MotionVR platform and
 * in the files written. Each test builds its scene with Assessment or Started and moves time on
 * with commands such as wait and next, issued through Run. After a next, the condition the
 * notification described is the one that runs. Trial feedback is addressed in two ways: these
 * helpers and HasFallen count trials from 1, while GetEquilibrium and GetPositions count them from
 * 0.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using Solvira.Device.Platform;
using Solvira.Device.Platform.Internal.MotionVR;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class AssessmentTests : SceneTest
{
    /// <summary>
    /// Trial numbers start at 1 here. Child 1 of a trial feedback holds the score slider and child
    /// 0 holds the LED image.
    /// </summary>
    static Slider ScoreBar(AssessmentScene scene, int condition, int trial) => scene.LeftPanel.ConditionPanels[condition].TrialFeedbacks[trial - 1].transform.GetChild(1).GetComponent<Slider>();
    static Color BarColor(AssessmentScene scene, int condition, int trial) => ScoreBar(scene, condition, trial).fillRect.GetComponent<Image>().color;
    static Color LED(AssessmentScene scene, int condition, int trial) => scene.LeftPanel.ConditionPanels[condition].TrialFeedbacks[trial - 1].transform.GetChild(0).GetComponent<Image>().color;

    [Theory]
    [InlineData(0, Variables.Exercises.hCTSIB)]
    [InlineData(1, Variables.Exercises.CTSIB_VR)]
    [InlineData(2, Variables.Exercises.SOT)]
    public void LaunchSetsTheExerciseFromTheProjectIndex(int project, Variables.Exercises exercise)
    {
        Assessment(project);
        Assert.Equal(exercise, Variables.Instance.CurrentExercise);
    }

    [Fact]
    public void MenuClampsItsFieldsAndStartsOnlyWithAgeAndHeight()
    {
        AssessmentScene scene = Assessment();
        UIManagerMenu menu = scene.Menu;
        // An age of 5 is raised to the minimum of 10. Start is refused while no height has been
        // given, so the menu stays open.
        Run(scene, "age 5", "start");
        Assert.Equal("10", menu.AgeInputfield.text);
        Assert.False(menu.StartButton.interactable);
        Assert.True(menu.gameObject.activeSelf);

        // The age of 200 is lowered to 130. The size then reads 170 after height 300, and 80 after
        // height 50.
        Run(scene, "age 200", "height 300", "calibrate");
        Assert.Equal(130, Variables.Instance.Age);
        Assert.Equal(170, Variables.Instance.Size);
        // A duration given with no value sets a condition duration of 20. Trials 2 selects
        // dropdown entry 1 and the second toggle, and condition 5 then shows two of its three
        // trial feedbacks.
        Run(scene, "height 50", "duration", "trials 2", "start");
        Assert.Equal(80, Variables.Instance.Size);
        Assert.Equal(20, Variables.Instance.ConditionDuration);
        Assert.Equal(1, menu.TrialNumberGhostDropdown.value);
        Assert.Equal(new[] { false, true, false }, menu.TrialNumberToggle.Select(t => t.isOn));
        Assert.False(menu.gameObject.activeSelf);
        Assert.Equal(new[] { true, true, false }, scene.LeftPanel.ConditionPanels[5].TrialFeedbacks.Select(t => t.activeSelf));
        Assert.True(scene.Notification.gameObject.activeInHierarchy);

        // An empty age field leaves the age as it was, at 130.
        menu.AgeInputfield.text = "";
        menu.SetAgeFromInputfield();
        Assert.Equal(130, Variables.Instance.Age);
    }

    [Fact]
    public void ATrialDrawsItsTraceThenScoresAndShowsIt()
    {
        AssessmentScene scene = Started();
        // Threads counted before the trial must be back to the same count afterwards, so the
        // trial's calculations leave none registered.
        int calculations = LorreNix.MathFunctions.CalculationThread.calculationThreads.Count;
        StatokinesigramDrawer drawer = StatokinesigramDrawer.instance;
        List<int> trace = new List<int>(), ellipse = new List<int>();
        // The coroutine samples both line renderers' position counts each frame. This lets the
        // test check that the trace only grows and that the ellipse peaks at 100 points.
        drawer.StartCoroutine(EveryFrame(() => { trace.Add(drawer.PositionsLineRenderer.positionCount); ellipse.Add(drawer.EllipseLineRenderer.positionCount); }));
        Run(scene, "next 1");
        Assert.Equal(0.25f, scene.LeftPanel.ConditionPanels[0].TimerFeedbackSlider.value, 2);
        Assert.True(trace.Last() > 10 && trace.Zip(trace.Skip(1)).All(p => p.First <= p.Second));
        Run(scene, "wait 4", "next");

        Assert.Equal(100, ellipse.Max());
        Assert.Equal(calculations, LorreNix.MathFunctions.CalculationThread.calculationThreads.Count);
        // Both lines are emptied once the trial has ended and been scored.
        Assert.Equal(0, trace.Last() + ellipse.Last());
        Assert.Equal(1, scene.LeftPanel.ConditionPanels[0].TimerFeedbackSlider.value, 1);
        float score = DataOutputManager.instance.GetEquilibrium(0, 0);
        // A score from 80 up to 89.9 gets an orange bar. Condition 1's first bar, with no trial
        // run yet, stays blue.
        Assert.InRange(score, 80, 89.9f);
        Assert.InRange(DataOutputManager.instance.GetTrialVelocity(0, 0), 0.5f, 2);
        Assert.Equal(CustomColor.instance.BlueVirtualis, LED(scene, 0, 1));
        Assert.Equal(score, ScoreBar(scene, 0, 1).value);
        Assert.Equal(CustomColor.instance.OrangeVirtualis, BarColor(scene, 0, 1));
        Assert.Equal(CustomColor.instance.BlueVirtualis, BarColor(scene, 1, 1));
    }

    [Fact]
    public void HCTSIBTakesTheCoPFromTheHeadset()
    {
        AssessmentScene scene = Started(0);
        // HeadTracking is removed so that the camera keeps the position set next, which hCTSIB
        // reads as the CoP.
        UnityEngine.Object.Destroy(scene.MainCamera.GetComponent<HeadTracking>());
        scene.MainCamera.position = new Vector3(0.1f, 1.6f, -0.05f);
        Run(scene, "next 1");
        Vector2 cop = DataOutputManager.instance.GetLastValue(0, 1);
        // Each offset is scaled by Constant.gravityCenterRatio and divided by half the stub's
        // plate size in metres. The plate's 367 mm and 238 mm give 0.1835 and 0.119, so x is 0.1 ×
        // ratio / 0.1835.
        Assert.Equal(0.1f * Constant.gravityCenterRatio / 0.1835f, cop.x, 4);
        Assert.Equal(-0.05f * Constant.gravityCenterRatio / 0.119f, cop.y, 4);
    }

    [Fact]
    public void VisionConditionsBlindOrMoveTheViewAndSpeakInTheLanguage()
    {
        AssessmentScene scene = Assessment(2, language: "French");
        // The first next runs condition 0. Next 1 is one second into condition 1, eyes closed, so
        // the black filter is on and the French clip FR_EyesClose has played.
        Run(scene, "age 45", "height 175", "start", "next", "next 1");
        Assert.True(scene.CameraEvents.BlackFiler.activeSelf);
        Assert.Equal("FR_EyesClose", scene.Voice.Played.Last().name);
        // Condition 2, with sway-referenced vision, lifts the filter and parents the environment
        // to the camera until that trial ends.
        Run(scene, "wait 4", "next 1");
        Assert.False(scene.CameraEvents.BlackFiler.activeSelf);
        Assert.Equal("FR_EyesOpen", scene.Voice.Played.Last().name);
        Assert.Equal(scene.MainCamera, scene.CameraEvents.EnvironmentRoot.parent);
        // While the environment follows the camera, key C sets its local height to -1.75.
        Run(scene, "key C");
        Assert.Equal(-1.75f, scene.CameraEvents.EnvironmentRoot.localPosition.y, 4);
        Run(scene, "wait 4");
        Assert.Null(scene.CameraEvents.EnvironmentRoot.parent);
        // Only these two clips play over conditions 0 to 2.
        Assert.Equal(new[] { "FR_EyesClose", "FR_EyesOpen" }, scene.Voice.Played.Select(c => c.name));
    }

    [Theory]
    [InlineData("off", 0.8f)]
    [InlineData("on", 0)]
    public void SupportConditionsRampMotionVRInSOTAndParkItAtTheEnd(string apSwayOnly, float global)
    {
        // Apsway decides whether the global factor follows the front and rear ones: off gives 0.8,
        // while on keeps it at 0.
        AssessmentScene scene = Started(2, "apsway " + apSwayOnly);
        // Three nexts run conditions 0 to 2, and next 1 is one second into condition 3, the first
        // with sway-referenced support. The front factor is still ramping there, between 0.3 and
        // 0.5, and reaches 0.8 by 2.5 s.
        Run(scene, "next", "next", "next", "next 1");
        Assert.InRange(MotionVR_Manager.FactorFront, 0.3f, 0.5f);
        Run(scene, "wait 1.5");
        Assert.Equal(new[] { 0.8f, 0.8f, global }, new[] { MotionVR_Manager.FactorFront, MotionVR_Manager.FactorRear, MotionVR_Manager.FactorGlobal }.Select(f => (float)Math.Round(f, 3)));
        // After conditions 4 and 5 the front factor is back at 0. InitHeight still holds the
        // stub's starting value of -1 until the final next, which sends a height of 0.02 and four
        // zero logical values.
        Run(scene, "wait 2", "next", "next", "wait 2");
        Assert.Equal(0f, MotionVR_Manager.FactorFront);
        Assert.Equal(-1, MotionVR_Manager.CurrentDynamicPlatformDevice.InitHeight);
        Run(scene, "next");
        Assert.Equal(0.02f, MotionVR_Manager.CurrentDynamicPlatformDevice.InitHeight);
        Assert.Equal(new int[4], MotionVR_Manager.CurrentDynamicPlatformDevice.LogicalValues);
    }

    [Fact]
    public void CTSIBActivatesMotionVRAndHoldsItStill()
    {
        AssessmentScene scene = Started(1);
        Assert.True(MotionVR_Manager.Activated);
        // Modifiers sent before the sway conditions must give way to zero pitch and roll, with the
        // front and global factors kept at 0, so the platform holds still.
        MotionVR.SendModifiers(new LogicalModifiers(3, 2, 1));
        Run(scene, "next", "next", "next", "next 1");
        Assert.Equal(Vector2.zero, MotionVR.GetModifiers().ToVector2());
        Assert.Equal(0, MotionVR_Manager.FactorFront + MotionVR_Manager.FactorGlobal);
    }

    [Fact]
    public void NotificationDescribesTheNextConditionAndEndsOnResults()
    {
        AssessmentScene scene = Started();
        NotificationNextSequence notification = scene.Notification;
        List<string> seen = new List<string>();
        for (int trial = 0; trial < 6; trial++)
        {
            // Each entry is vision text / support sprite name, followed by ! for the warning
            // panel, R for the release button and F for the fall button. The first entry has no F
            // because no trial has run yet.
            seen.Add(notification.VisionDescription.text + "/" + notification.SupportIcon.sprite.name + (notification.WarningPanel.activeSelf ? "!" : "")
                + (notification.ReleaseMotionButton.gameObject.activeSelf ? "R" : "") + (notification.FallButton.gameObject.activeSelf ? "F" : ""));
            Run(scene, "next");
        }
        Assert.Equal(new[] { "Normal vision/Stable support", "Closed eyes/Stable supportF", "Sway referenced vision/Stable supportF", "Normal vision/Sway referenced support!RF",
            "Closed eyes/Sway referenced support!RF", "Sway referenced vision/Sway referenced support!RF" }, seen);
        Assert.Equal("Warning: the MotionVR platform will move during the next conditions.", notification.WarningText.text);
        // After the sixth condition, the next button leads to the results.
        Assert.Equal("Results", notification.NextButton.GetComponentInChildren<Text>().text);
        Run(scene, "release");
        Assert.False(notification.ReleaseMotionButton.gameObject.activeSelf);
    }

    [Fact]
    public void FallButtonTogglesTheLastTrialsFall()
    {
        AssessmentScene scene = Started();
        // Fall toggles the fall flag of the last trial. Once set, the score bar drops to 0 and
        // both the bar and the fall button turn red; once cleared, the bar returns to the stored
        // equilibrium score. HasFallen(0, 1) and GetEquilibrium(0, 0) address the same trial.
        Run(scene, "next", "fall", "wait 0.5");
        Assert.True(DataOutputManager.instance.HasFallen(0, 1));
        Assert.Equal(0, ScoreBar(scene, 0, 1).value);
        Assert.Equal(CustomColor.instance.RedVirtualis, BarColor(scene, 0, 1));
        Assert.Equal(CustomColor.instance.RedFallUI, scene.Notification.FallButton.colors.normalColor);

        Run(scene, "fall", "wait 0.5");
        Assert.False(DataOutputManager.instance.HasFallen(0, 1));
        Assert.Equal(DataOutputManager.instance.GetEquilibrium(0, 0), ScoreBar(scene, 0, 1).value);
        Assert.True(ScoreBar(scene, 0, 1).value > 0);
    }

    [Fact]
    public void RestartRunsTheLastTrialAgain()
    {
        AssessmentScene scene = Started();
        // Restart hides the notification and sets the sequence back to condition 0, trial 1. One
        // second in, the bar is back at 0 and only 45 to 55 positions are held, so the first run's
        // data were replaced. Once the rerun ends, the notification moves on to condition 1.
        Run(scene, "next", "restart");
        Assert.False(scene.Notification.gameObject.activeInHierarchy);
        Assert.Equal(new[] { 0, 1 }, new[] { SequenceManager.instance.GetCurrentCondition(), SequenceManager.instance.GetCurrentTrialNumber() });
        Run(scene, "wait 1");
        Assert.Equal(0, ScoreBar(scene, 0, 1).value);
        Assert.InRange(DataOutputManager.instance.GetPositions(0, 0).Count, 45, 55);
        Run(scene, "wait 4");
        Assert.Equal(CustomColor.instance.BlueVirtualis, LED(scene, 0, 1));
        Assert.Equal("Closed eyes", scene.Notification.VisionDescription.text);
    }

    [Fact]
    public void InterruptEndsTheTrialAtOnceAsAFall()
    {
        AssessmentScene scene = Started();
        // Interrupt ends the trial one second in. It counts as a fall with a score of 0, keeps the
        // positions recorded so far and leaves the fall button hidden.
        Run(scene, "next 1", "interrupt", "wait 0.5");
        Assert.True(scene.Notification.gameObject.activeInHierarchy);
        Assert.True(DataOutputManager.instance.HasFallen(0, 1));
        Assert.InRange(DataOutputManager.instance.GetPositions(0, 0).Count, 45, 55);
        Assert.Equal(0, DataOutputManager.instance.GetEquilibrium(0, 0));
        Assert.Equal(CustomColor.instance.RedVirtualis, BarColor(scene, 0, 1));
        Assert.False(scene.Notification.FallButton.gameObject.activeSelf);
    }

    [Fact]
    public void RandomOrderKeepsTheFirstTwoConditionsFirstAndNotifiesTheOneThatRunsNext()
    {
        // Two trials per condition give twelve runs. Before each run, the described vision and
        // support must match the condition that then runs.
        AssessmentScene scene = Assessment(trials: 2);
        Run(scene, "age 45", "height 175", "random on", "start");
        List<int> order = new List<int>();
        for (int trial = 0; trial < 12; trial++)
        {
            string described = scene.Notification.VisionDescription.text + "/" + scene.Notification.SupportDescription.text;
            Run(scene, "next");
            int condition = SequenceManager.instance.GetCurrentCondition();
            order.Add(condition);
            Assert.Equal(ConditionIconsManager.instance.GetVisionTextFromCondition(condition) + "/" + ConditionIconsManager.instance.GetSupportTextFromCondition(condition), described);
        }
        Assert.Equal(new[] { 0, 1 }, order.Take(2));
        Assert.All(Enumerable.Range(0, 6), condition => Assert.Equal(2, order.Count(c => c == condition)));
        Assert.True(SequenceManager.instance.AssessmentIsOver());

        // RandomizeSequence is private and static, so it is reached by reflection. Over 500
        // shuffles of 0 to 5 the test expects exactly 24 distinct orders, which is 4!, the orders
        // of four conditions with the first two kept in place.
        MethodInfo randomize = typeof(SequenceManager).GetMethod("RandomizeSequence", BindingFlags.NonPublic | BindingFlags.Static);
        HashSet<string> orders = new HashSet<string>();
        for (int shuffle = 0; shuffle < 500; shuffle++)
        {
            int[] sequence = { 0, 1, 2, 3, 4, 5 };
            randomize.Invoke(null, new object[] { sequence });
            orders.Add(string.Join("", sequence));
        }
        Assert.Equal(24, orders.Count);
    }

    [Fact]
    public void EndSendsTheResultsCorrectedByTheNormsChoiceThenQuits()
    {
        JsonElement[] results = new JsonElement[2];
        foreach (int normsChoice in new[] { 0, 1 })
        {
            AssessmentScene scene = Assessment(normsChoice: normsChoice);
            // Condition 0 is marked as a fall, and the remaining nexts run the other five
            // conditions and then the results. The scene quits after writing GPv3_results.json
            // into the working folder.
            Run(scene, "age 45", "height 175", "start", "next", "fall", "next", "next", "next", "next", "next", "next");
            Assert.True(Player.HasQuit);
            results[normsChoice] = JsonDocument.Parse(File.ReadAllText("GPv3_results.json")).RootElement;
        }
        Assert.Equal(new[] { "equilibrium", "equilibrium_normes", "composite", "composite_norme", "velocities", "results", "results_normes", "data" }, results[1].EnumerateObject().Select(p => p.Name));
        int[] plain = results[0].GetProperty("equilibrium").EnumerateArray().Select(e => e.GetInt32()).ToArray();
        float[] slopes = { 1.1f, 1.05f, 1.05f, 1.2f, 1.1f, 1.05f };
        Assert.Equal(0, plain[0]);
        // With norms choice 1, each score is multiplied by its condition's slope, rounded and
        // capped at 100. For example, a plain 85 in condition 3 gives 1.2 × 85 = 102, which is
        // kept at 100.
        Assert.Equal(plain.Select((score, i) => Math.Min(100, (int)Math.Round(slopes[i] * score))), results[1].GetProperty("equilibrium").EnumerateArray().Select(e => e.GetInt32()));
        // Composite is the mean of the plain scores cut down to an integer.
        Assert.Equal((int)plain.Average(), results[0].GetProperty("composite").GetInt32());
        Assert.Equal(new[] { 201, 201, 201, 201, 201, 201 }, results[0].GetProperty("data").EnumerateArray().Select(trial => trial.GetArrayLength()));
        Assert.Equal(new[] { 97, 87, 73, 98 }, results[0].GetProperty("results_normes").EnumerateArray().Select(e => e.GetInt32()));
        // The last value is 97 × 0.875 = 84.875, which rounds to 85.
        Assert.Equal(new[] { 94, 77, 57, (int)Math.Round(97 * 0.875) }, results[1].GetProperty("results_normes").EnumerateArray().Select(e => e.GetInt32()));
        Assert.Equal(new[] { 90, 85, 86, 70, 52, 48 }, results[1].GetProperty("equilibrium_normes").EnumerateArray().Select(e => e.GetInt32()));
    }

    [Fact]
    public void ResearchWritesTheRawDataResampledAt90HzUpToAFall()
    {
        AssessmentScene scene = Started(0, "research on", "duration 10");
        // Euler angles of 350 are expected in the file as -10, that is 350 − 360. The check on row
        // 98 covers the three angle columns, with column 9 at 1.6.
        scene.MainCamera.eulerAngles = new Vector3(350, 350, 10);
        // The second condition, numbered 2 in the file, is interrupted one second in, while the
        // others run their full 10 s.
        Run(scene, "next", "next 1", "interrupt", "next", "next", "next", "next", "next");
        string prefix = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\RawData_";
        // The file is picked as the one under the desktop with the RawData_ prefix written within
        // the last minute, and it is deleted once read.
        string file = Directory.GetFiles(Path.GetDirectoryName(Path.GetFullPath(prefix + "x"))).Single(f => f.StartsWith(Path.GetFullPath(prefix)) && File.GetLastWriteTime(f) > DateTime.Now.AddMinutes(-1));
        string[] lines = File.ReadAllLines(file);
        File.Delete(file);
        Assert.StartsWith("(tick);(ms)", lines[0]);
        Assert.StartsWith("Global time;Elapsed time", lines[1]);
        List<string[]> rows = lines.Skip(2).Select(l => l.Split(';')).ToList();
        // At 90 rows a second, a full 10 s condition gives 10 × 90 − 1 = 899 rows. The interrupted
        // one gives 85 to 90, and no two of them share an elapsed time.
        Assert.All(new[] { 1, 3, 4, 5, 6 }, condition => Assert.Equal(10 * 90 - 1, rows.Count(r => r[2] == condition.ToString())));
        List<float> fallen = rows.Where(r => r[2] == "2").Select(r => float.Parse(r[1])).ToList();
        Assert.InRange(fallen.Count, 85, 90);
        Assert.Equal(fallen.Count, fallen.Distinct().Count());
        Assert.Equal(20, rows[98].Length);
        Assert.Equal(new[] { "1.6", "-10", "-10", "10" }, new[] { rows[98][9], rows[98][11], rows[98][12], rows[98][13] });
    }
}
