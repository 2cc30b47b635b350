/*
 * Loads the balance parameters and the CoP recording, resets the motion platform and sets the
 * project and language before any object exists. It then builds every manager, the camera, audio,
 * colours, icons, the end-of-trial notification, the menu and six condition panels under the
 * inactive root, with button listeners wired in order, and switches the root on for one frame.
 * Execute turns clinician commands into field edits, toggle switches and button clicks, refusing
 * hidden toggles and hidden or disabled buttons; "next" plays frames until the notification
 * appears. Show prints the menu, the panels with colours named after CustomColor fields, and the
 * notification. HeadTracking moves the camera from the CoP recording.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using I2.Loc;
using Solvira.Device.Platform;
using Solvira.Device.Platform.Internal;
using Solvira.Device.Platform.Internal.MotionVR;
using Solvira.Packages.HostingManager;
using Solvira.PatientManager;
using UnityEngine;
using UnityEngine.UI;

// The assessment scene as Unity would load it, wired as in the editor, and the clinician's commands
public class AssessmentScene : Scene
{
    public Transform MainCamera;
    public CameraEventsManager CameraEvents;
    public AudioSource Voice;
    public UIManager UI;
    public NotificationNextSequence Notification;
    public UIManagerMenu Menu;
    public Button CalibrateButton;
    public LeftPanelUIManager LeftPanel;

    public AssessmentScene(string parameters, string recording, int projectIndex, string language)
    {
        // These static settings come first, so they are already in place when the components below
        // are built and the root is activated.
        GPv3.Load(parameters);
        StaticVR.Load(recording);
        MotionVR_Manager.Reset();
        Projects.ProjectIndex = projectIndex;
        LocalizationManager.CurrentLanguage = language;

        Add<Variables>("Variables");
        Add<ApplicationManager>("ApplicationManager");
        DataInputManager input = Add<DataInputManager>("DataInputManager");
        // The camera is a child of DataInputManager and is stored both in the input manager and in
        // this scene; it starts at eye height, 1.6.
        MainCamera = input.MainCamera = Add<Camera>("MainCamera", input.transform).transform;
        MainCamera.position = new Vector3(0, HeadTracking.EyeHeight, 0);
        // Only project index 0 gets head tracking. For other projects the camera stays where it
        // was placed.
        if (projectIndex == 0) MainCamera.gameObject.AddComponent<HeadTracking>();
        Add<DataOutputManager>("DataOutputManager");
        Add<EquilibriumScore>("EquilibriumScore");
        Add<SequenceManager>("SequenceManager");
        StatokinesigramDrawer drawer = Add<StatokinesigramDrawer>("StatokinesigramDrawer");
        drawer.PositionsLineRenderer = Add<LineRenderer>("Positions", drawer.transform);
        drawer.EllipseLineRenderer = Add<LineRenderer>("Ellipse", drawer.transform);
        Add<SaveManager>("SaveManager");
        Add<ResearchManager>("ResearchManager");
        Add<RawDataSerializer>("RawDataSerializer");
        Add<MotionVREventsManager>("MotionVREventsManager");
        CameraEvents = Add<CameraEventsManager>("CameraEventsManager");
        CameraEvents.VRCamera = MainCamera;
        // Created inactive under the camera.
        CameraEvents.BlackFiler = Object("BlackFiler", MainCamera, false);
        CameraEvents.EnvironmentRoot = Object("Environment").transform;
        AudioManager audio = Add<AudioManager>("AudioManager");
        Voice = audio.VoiceAudioSource = audio.gameObject.AddComponent<AudioSource>();
        // Placeholder clips carrying only a name, one per language and eye condition.
        audio.FR_EyesOpenAudioClip = new AudioClip { name = "FR_EyesOpen" };
        audio.FR_EyesCloseAudioClip = new AudioClip { name = "FR_EyesClose" };
        audio.EN_EyesOpenAudioClip = new AudioClip { name = "EN_EyesOpen" };
        audio.EN_EyesCloseAudioClip = new AudioClip { name = "EN_EyesClose" };
        CustomColor colors = Add<CustomColor>("CustomColor");
        // ColorName in Show names colours by exact r, g, b equality with these fields, so changing
        // a value here changes what Show prints. Two fields with the same r, g, b would print the
        // one found first.
        colors.BlueVirtualis = new Color(0, 0.6f, 0.85f);
        colors.OrangeVirtualis = new Color(1, 0.6f, 0);
        colors.DarkGreyVirtualis = new Color(0.25f, 0.25f, 0.25f);
        colors.GreyVirtualis = new Color(0.5f, 0.5f, 0.5f);
        colors.LightGreyVirtualis = new Color(0.85f, 0.85f, 0.85f);
        colors.RedVirtualis = new Color(0.9f, 0.2f, 0.2f);
        colors.WhiteBackgroundUI = new Color(0.98f, 0.98f, 0.98f);
        colors.BlueHighlightedUI = new Color(0.8f, 0.9f, 1);
        colors.RedFallUI = new Color(1, 0.4f, 0.4f);
        ConditionIconsManager icons = Add<ConditionIconsManager>("ConditionIconsManager");
        // The sprite names are what Show prints in brackets after the notification texts.
        icons.VisionIcon = new[] { "Normal vision", "Closed eyes", "Sway referenced vision" }.Select(n => new Sprite { name = n }).ToArray();
        icons.SupportIcon = new[] { "Stable support", "Sway referenced support" }.Select(n => new Sprite { name = n }).ToArray();
        Add<InputManager>("InputManager");

        UI = Add<UIManager>("UIManager");
        Button fall = Add<Button>("FallButton", UI.transform);
        // The "interrupt" command clicks this button.
        fall.onClick.AddListener(() => SequenceManager.instance.InterruptTrial());
        UI.FallButton = fall.gameObject;
        // The notification starts inactive. "next" waits for it to become active, and Show prints
        // it only while it is active.
        UI.NotificationEndTrial = Object("NotificationEndTrial", UI.transform, false);
        UI.PlatformPanel = Object("PlatformPanel", UI.transform);
        UI.ResultsPanel = Object("ResultsPanel", UI.transform);
        Transform notification = UI.NotificationEndTrial.transform;
        Notification = UI.NotificationEndTrial.AddComponent<NotificationNextSequence>();
        Notification.VisionIcon = Add<Image>("VisionIcon", notification);
        Notification.SupportIcon = Add<Image>("SupportIcon", notification);
        Notification.VisionDescription = Add<Text>("VisionDescription", notification);
        Notification.SupportDescription = Add<Text>("SupportDescription", notification);
        Notification.WarningPanel = Object("WarningPanel", notification);
        Notification.WarningText = Add<Text>("WarningText", Notification.WarningPanel.transform);
        Notification.ReleaseMotionButton = Add<Button>("ReleaseMotionButton", notification);
        // Listeners run in the order added: the release button is disabled before sway-referenced
        // mode is enabled.
        Notification.ReleaseMotionButton.onClick.AddListener(() => Notification.DisableReleaseButton());
        Notification.ReleaseMotionButton.onClick.AddListener(() => MotionVREventsManager.instance.EnableSwayReferenced());
        Notification.FallButton = Add<Button>("FallButton", notification);
        Notification.FallButton.onClick.AddListener(() => Notification.ToggleFall());
        Notification.RestartButton = Add<Button>("RestartButton", notification);
        // The notification is hidden before RestartPreviousTrial runs, just as Next hides it
        // before StartTrial.
        Notification.RestartButton.onClick.AddListener(() => UI.NotificationEndTrial.SetActive(false));
        Notification.RestartButton.onClick.AddListener(() => SequenceManager.instance.RestartPreviousTrial());
        Notification.NextButton = Add<Button>("NextButton", notification);
        // Show reads this label through GetComponentInChildren to report what Next says.
        Add<Text>("Label", Notification.NextButton.transform).text = "Next";
        Notification.NextButton.onClick.AddListener(() => UI.NotificationEndTrial.SetActive(false));
        Notification.NextButton.onClick.AddListener(() => SequenceManager.instance.StartTrial());

        Menu = Add<UIManagerMenu>("Menu");
        Menu.TrialNumberGhostDropdown = Add<Dropdown>("TrialNumberGhostDropdown", Menu.transform);
        // The dropdown holds trials minus one, so a "Trials number" of 3 gives 2 and turns on the
        // third toggle below. A parameter outside 1 to 3 makes that toggle lookup throw.
        Menu.TrialNumberGhostDropdown.value = GPv3.GetParameter<int>("Trials number") - 1;
        Menu.TrialNumberTogglegroup = Add<ToggleGroup>("TrialNumber", Menu.transform);
        Menu.TrialNumberToggle = new[] { 1, 2, 3 }.Select(n => Add<Toggle>("Trials" + n, Menu.TrialNumberTogglegroup.transform)).ToArray();
        Menu.TrialNumberToggle[Menu.TrialNumberGhostDropdown.value].isOn = true;
        Menu.AgeInputfield = Add<InputField>("Age", Menu.transform);
        Menu.HeightInputfield = Add<InputField>("Height", Menu.transform);
        CalibrateButton = Add<Button>("CalibrateButton", Menu.transform);
        // The camera calibration runs before the height is read back from the field.
        CalibrateButton.onClick.AddListener(() => Menu.CalibrateHeightFromCamera());
        CalibrateButton.onClick.AddListener(() => Menu.SetHeightFromInputfield());
        Menu.ConditionDurationInputfield = Add<InputField>("ConditionDuration", Menu.transform);
        Menu.RandomSequenceToggle = Add<Toggle>("RandomSequence", Menu.transform);
        Menu.StableBetweenTrialsToggle = Add<Toggle>("StableBetweenTrials", Menu.transform);
        Menu.APSwayToggle = Add<Toggle>("APSway", Menu.transform);
        Menu.MotionVRSettings = new[] { Menu.StableBetweenTrialsToggle.gameObject, Menu.APSwayToggle.gameObject };
        Menu.ResearchToggle = Add<Toggle>("Research", Menu.transform);
        Menu.StartButton = Add<Button>("StartButton", Menu.transform);
        // The menu is closed, then initialization is announced. Scene's constructor cleared this
        // event's listeners, so only those added since then receive it.
        Menu.StartButton.onClick.AddListener(() => Menu.gameObject.SetActive(false));
        Menu.StartButton.onClick.AddListener(() => Communication.OnInitialization.Invoke());

        LeftPanel = Add<LeftPanelUIManager>("LeftPanel");
        // Six panels, Condition0 to Condition5, each with feedbacks Trial1 to Trial3. Each
        // feedback has the LED as child 0 and the Score slider as child 1, and Show depends on
        // that order.
        LeftPanel.ConditionPanels = Enumerable.Range(0, 6).Select(condition =>
        {
            ConditionUI panel = Add<ConditionUI>("Condition" + condition, LeftPanel.transform);
            panel.BackgroundImage = panel.gameObject.AddComponent<Image>();
            panel.TrialFeedbacks = Enumerable.Range(1, 3).Select(trial =>
            {
                GameObject feedback = Object("Trial" + trial, panel.transform);
                // Every LED starts light grey, which Show prints as LightGreyVirtualis.
                Add<Image>("LED", feedback.transform).color = colors.LightGreyVirtualis;
                Slider("Score", feedback.transform);
                return feedback;
            }).ToArray();
            panel.TimerFeedbackSlider = Slider("Timer", panel.transform);
            return panel;
        }).ToArray();

        root.SetActive(true);
        Frame();
    }

    /// <summary>
    /// The Fill image is the slider's fillRect, and Show reads its colour to name the score colour.
    /// </summary>
    Slider Slider(string name, Transform parent)
    {
        Slider slider = Add<Slider>(name, parent);
        slider.fillRect = (RectTransform)Add<Image>("Fill", slider.transform).transform;
        return slider;
    }

    protected override bool Execute(string[] words)
    {
        // Commands without an argument get "". For "trials" that makes int.Parse throw, and the
        // base Execute prints the exception.
        string value = words.Length > 1 ? words[1] : "";
        switch (words[0])
        {
            case "age":
                Menu.AgeInputfield.text = value;
                // The text is clamped before it is read back, so the stored age comes from the
                // clamped text.
                Menu.ClampAgeInputfield();
                Menu.SetAgeFromInputfield();
                break;
            case "height":
                Menu.HeightInputfield.text = value;
                Menu.ClampHeightInputfield();
                Menu.SetHeightFromInputfield();
                break;
            case "duration":
                Menu.ConditionDurationInputfield.text = value;
                Menu.SetDurationFromInputfield();
                break;
            case "trials":
                // "trials 2" selects toggle index 1. A value outside 1 to 3 throws. If the toggle
                // is hidden, nothing changes and SetTrialNumber is skipped.
                int trials = int.Parse(value);
                if (!Switch(Menu.TrialNumberToggle[trials - 1], true)) break;
                // Every toggle is set, so only the chosen one stays on even though the group does
                // not enforce it here.
                foreach (Toggle toggle in Menu.TrialNumberToggle) toggle.isOn = toggle == Menu.TrialNumberToggle[trials - 1];
                Menu.SetTrialNumber(trials);
                break;
            case "random":
                // Any value other than "on", including none, switches the option off.
                if (Switch(Menu.RandomSequenceToggle, value == "on")) Menu.EnableRandomSequence(value == "on");
                break;
            case "stable":
                if (Switch(Menu.StableBetweenTrialsToggle, value == "on")) Menu.EnableStableBetweenTrials(value == "on");
                break;
            case "apsway":
                if (Switch(Menu.APSwayToggle, value == "on")) Menu.ToggleAnteroPosteriorOnly(value == "on");
                break;
            case "research":
                if (Switch(Menu.ResearchToggle, value == "on")) Menu.ToggleResearch(value == "on");
                break;
            case "calibrate":
                Click(CalibrateButton);
                break;
            case "start":
                Click(Menu.StartButton);
                break;
            case "next":
                if (!Click(Notification.NextButton)) break;
                // Frames are played until the notification shows, the application quits, or the
                // time runs out. The time is the given seconds, or 3600 by default. For example,
                // "next 30" with a 0.02 s step is at most 1500 frames.
                Play(words.Length > 1 ? float.Parse(value) : 3600, () => Notification.gameObject.activeInHierarchy);
                // The extra half second is played only when the wait ended because the
                // notification appeared.
                if (Notification.gameObject.activeInHierarchy) Play(0.5f); // the score bar fills
                // A quit during the trial means the results file was produced, so it is printed.
                if (Player.HasQuit) ShowResults();
                break;
            case "interrupt":
                // UI.FallButton is stored as a GameObject, so its Button is fetched here.
                Click(UI.FallButton.GetComponent<Button>());
                break;
            case "fall":
                Click(Notification.FallButton);
                break;
            case "restart":
                Click(Notification.RestartButton);
                break;
            case "release":
                Click(Notification.ReleaseMotionButton);
                break;
            default:
                // Unknown words return false, and the base prints "Unknown command".
                return false;
        }
        return true;
    }

    // A toggle that is hidden cannot be switched
    static bool Switch(Toggle toggle, bool isOn)
    {
        // Returning false lets callers skip the menu method, so the toggle and the setting stay
        // unchanged.
        if (!toggle.gameObject.activeInHierarchy)
        {
            Console.WriteLine(toggle.gameObject.name + " cannot be switched");
            return false;
        }
        toggle.isOn = isOn;
        return true;
    }

    protected override void Show()
    {
        // The trial count is the index of the first toggle that is on, plus one; if none is on, it
        // prints 0.
        Console.WriteLine("Menu" + (Menu.gameObject.activeInHierarchy ? "" : " (closed)") + ": age '" + Menu.AgeInputfield.text + "', height '" + Menu.HeightInputfield.text + "', duration '" + Menu.ConditionDurationInputfield.text
            + "', trials " + (Array.FindIndex(Menu.TrialNumberToggle, t => t.isOn) + 1) + ", random " + OnOff(Menu.RandomSequenceToggle) + ", stable " + OnOff(Menu.StableBetweenTrialsToggle)
            + ", AP sway only " + OnOff(Menu.APSwayToggle) + ", research " + OnOff(Menu.ResearchToggle) + ", Start " + (Menu.StartButton.interactable ? "enabled" : "disabled"));
        foreach (ConditionUI panel in LeftPanel.ConditionPanels)
        {
            // Only feedbacks whose own active flag is set are listed.
            string trials = string.Join(" | ", panel.TrialFeedbacks.Where(t => t.activeSelf).Select(t =>
            {
                Slider score = t.transform.GetChild(1).GetComponent<Slider>();
                return t.name + " LED " + ColorName(t.transform.GetChild(0).GetComponent<Image>().color) + ", score " + score.value.ToString("F1") + " " + ColorName(score.fillRect.GetComponent<Image>().color);
            }));
            Console.WriteLine(panel.name + " (" + ColorName(panel.BackgroundImage.color) + "): " + trials + " | timer " + panel.TimerFeedbackSlider.value.ToString("F2"));
        }
        // Nothing more is printed while the notification is hidden.
        if (!Notification.gameObject.activeInHierarchy) return;
        Console.WriteLine("Notification: " + Notification.VisionDescription.text + " [" + Notification.VisionIcon.sprite?.name + "], "
            + Notification.SupportDescription.text + " [" + Notification.SupportIcon.sprite?.name + "]");
        if (Notification.WarningPanel.activeSelf) Console.WriteLine("  Warning: " + Notification.WarningText.text);
        Button[] buttons = { Notification.ReleaseMotionButton, Notification.FallButton, Notification.RestartButton, Notification.NextButton };
        // Only active buttons are listed, with "Button" dropped from the name; disabled ones are
        // marked. Only the fall button also gets its normal colour named.
        Console.WriteLine("  Buttons: " + string.Join(", ", buttons.Where(b => b.gameObject.activeSelf).Select(b => b.name.Replace("Button", "")
            + (b.interactable ? "" : " (disabled)") + (b == Notification.FallButton ? " " + ColorName(b.colors.normalColor) : ""))) + "; Next reads '" + Notification.NextButton.GetComponentInChildren<Text>().text + "'");
    }

    static string OnOff(Toggle toggle) => toggle.isOn ? "on" : "off";

    // The name of the CustomColor field that holds the colour, alpha aside
    static string ColorName(Color color)
    {
        // White is checked first because no CustomColor field holds it. Alpha is ignored, so (1,
        // 1, 1, 0.5) is also "white".
        if (color.r == 1 && color.g == 1 && color.b == 1) return "white";
        // Values are read from CustomColor.instance. When no field matches, FirstOrDefault gives a
        // tuple with a null Name, so "none" is printed; for example, (0.85, 0.85, 0.85) gives
        // "LightGreyVirtualis".
        return typeof(CustomColor).GetFields().Where(f => f.FieldType == typeof(Color)).Select(f => (f.Name, c: (Color)f.GetValue(CustomColor.instance)))
            .FirstOrDefault(f => f.c.r == color.r && f.c.g == color.g && f.c.b == color.b).Name ?? "none";
    }

    // What the patient manager received
    static void ShowResults()
    {
        // The file is read from the current directory. If it is missing, File.ReadAllText throws,
        // and the base Execute prints the exception.
        string file = Path.GetFullPath("GPv3_results.json");
        Console.WriteLine("Results sent to the patient manager: " + file);
        // The "data" property is skipped. Every other value is printed as raw JSON with all
        // newlines and spaces removed, including those inside strings.
        foreach (JsonProperty result in JsonDocument.Parse(File.ReadAllText(file)).RootElement.EnumerateObject().Where(r => r.Name != "data"))
            Console.WriteLine("  " + result.Name + ": " + result.Value.GetRawText().Replace("\n", "").Replace(" ", ""));
    }
}

// The headset's head tracking: the camera moves with the CoP recording, so that the centre of gravity it gives reproduces it
public class HeadTracking : MonoBehaviour
{
    /// <summary>
    /// Used both for the camera's starting height and for the height set every fixed step.
    /// </summary>
    public const float EyeHeight = 1.6f;

    void FixedUpdate()
    {
        // Half the plate size is GetSize() / 2000; a size of (400, 600) gives (0.2, 0.3).
        Vector2 half = StaticVR_Manager.CurrentForcePlateDevice.GetSize() / 2000;
        // CoP x scales by half.x and CoP y by half.y, each divided by Constant.gravityCenterRatio.
        // CoP y drives the camera's z, while its y stays at eye height.
        transform.position = new Vector3(StaticVR.GetCoP().x * half.x / Constant.gravityCenterRatio, EyeHeight, StaticVR.GetCoP().y * half.y / Constant.gravityCenterRatio);
    }
}
