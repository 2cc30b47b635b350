/*
 * Defines one raw sensor sample row and writes all samples to a semicolon-separated CSV file.
 * ResearchManager builds RawData rows while recording. On export, the serializer asks it for the
 * resampled list, turns each row into one line by reflecting over the public fields, and writes
 * the header plus those lines to a timestamped file on the desktop.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class RawData
{
    /// <summary>
    /// Vector fields expand to one column per component, so the row has 20 values, matching the 20
    /// unit labels in the header.
    /// </summary>
    public long Tick;
    public float Time;
    
    public int Condition;
    public int Trial;

    public Vector2 StaticVRInputUA;
    public Vector2 StaticVRInputMM;

    public Vector3 HeadsetRotation;
    public Vector3 HeadsetPosition;

    public Vector3 TrackerPosition;
    public Vector3 MotionVRRotation;

    public RawData() { }

    public RawData(long tick, int condition, int trial, float time, Vector2 staticVRInputUA, Vector2 staticVRInputMM, Vector3 headsetRotation, Vector3 headsetPosition, Vector3 trackerPosition, Vector3 motionVRRotation)
    {
        this.Tick = tick;
        this.Condition = condition;
        this.Trial = trial;
        this.Time = time;
        this.StaticVRInputUA = staticVRInputUA;
        this.StaticVRInputMM = staticVRInputMM;
        // Each euler angle above 180 is shifted down by 360, so 350 becomes -10 while 180 stays
        // 180.
        this.HeadsetRotation = new Vector3(headsetRotation.x > 180.0f ? headsetRotation.x - 360 : headsetRotation.x, headsetRotation.y > 180.0f ? headsetRotation.y - 360 : headsetRotation.y, headsetRotation.z > 180.0f ? headsetRotation.z - 360 : headsetRotation.z);
        this.HeadsetPosition = headsetPosition;
        this.TrackerPosition = trackerPosition;
        this.MotionVRRotation = motionVRRotation;
    }

    /// <summary>
    /// Takes the headset transform's world euler angles and position, then delegates to the main
    /// constructor.
    /// </summary>
    public RawData(long tick, int condition, int trial, float time, Vector2 staticVRInputUA, Vector2 staticVRInputMM, Transform headset, Vector3 hipPosition, Vector3 motionVRRotation) : this(tick, condition, trial, time, staticVRInputUA, staticVRInputMM, headset.eulerAngles, headset.position, hipPosition, motionVRRotation)
    {

    }

    public static RawData Lerp(RawData min, RawData max, float delta)
    {
        // Condition and trial are copied from min. Every other field is interpolated by delta.
        return new RawData(
            (int)Mathf.Lerp(min.Tick, max.Tick, delta),
            min.Condition,
            min.Trial,
            Mathf.Lerp(min.Time, max.Time, delta),
            Vector2.Lerp(min.StaticVRInputUA, max.StaticVRInputUA, delta),
            Vector2.Lerp(min.StaticVRInputMM, max.StaticVRInputMM, delta),
            Vector3.Lerp(min.HeadsetPosition, max.HeadsetPosition, delta),
            Vector3.Lerp(min.HeadsetRotation, max.HeadsetRotation, delta),
            Vector3.Lerp(min.TrackerPosition, max.TrackerPosition, delta),
            Vector3.Lerp(min.MotionVRRotation, max.MotionVRRotation, delta)
        );
    }
}

public class RawDataSerializer : MonoBehaviour
{
    [SerializeField] private string savePath = "C:\\";
    [SerializeField] private string separator = ";";

    public static RawDataSerializer instance;
    
    /// <summary>
    /// The most recently enabled instance wins, and the component of any previous instance is
    /// destroyed.
    /// </summary>
    private void OnEnable()
    {
        if (instance != null && instance != this)
            GameObject.Destroy(RawDataSerializer.instance);

        RawDataSerializer.instance = this;
    }
    
    private void Start()
    {
        // Start replaces the serialized default path with the user's desktop folder plus a
        // trailing backslash.
        this.savePath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\";
    }

    public void ExportFile()
    {
        // The name is stamped to the second, so two exports within the same second write to the
        // same file.
        string file = this.savePath + "RawData_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".csv";
        Debug.Log("SERIALIZE FILE: " + file);
        
        string header = this.GenerateHeader();
        string content = this.GenerateContent();
        this.SaveFile(file, header + Environment.NewLine + content);
    }

    private string GenerateHeader()
    {
        return  "(tick);(ms);(number);(number);([-1, 1]);([-1, 1]);(mm);(mm);(mm);(mm);(mm);(deg);(deg);(deg);(mm);(mm);(mm);(deg);(deg);(deg)\n" +
                "Global time;Elapsed time;Condition;Trial;CoP.AP;CoP.ML;CoP.AP(mm);CoP.ML(mm);HeadPosition.x;HeadPosition.y;HeadPosition.z;HeadTilt.x;HeadTilt.y;HeadTilt.z;HipPosition.x;HipPosition.y;HipPosition.z;MotionVR.pitch;MotionVR.yaw;MotionVR.roll";
    }

    private string GenerateContent()
    {
        string content = "";

        foreach (RawData data in ResearchManager.GetSampledData())
        {
            if (content != "")
                content += Environment.NewLine;
            
            content += GenerateLine(data);
        }
        
        return content;
    }

    private string GenerateLine(RawData data)
    {
        // Columns follow the order in which GetFields returns RawData's public fields.
        List<System.Reflection.FieldInfo> fields = new List<System.Reflection.FieldInfo>(typeof(RawData).GetFields());
        string content = "";
        
        foreach (System.Reflection.FieldInfo field in fields)
        {
            string propertyType = field.FieldType.Name;

            if (content != "")
                content += separator;
            
            // Vector3 values become three cells and Vector2 values two. Every other type uses
            // ToString.
            if (propertyType == "Vector3")
            {
                Vector3 value = (Vector3)field.GetValue(data);
                content += $"{value.x}{separator}{value.y}{separator}{value.z}";
            }
            else if (propertyType == "Vector2")
            {
                Vector2 value = (Vector2)field.GetValue(data);
                content += $"{value.x}{separator}{value.y}";
            }
            else
            {
                content += field.GetValue(data).ToString();
            }
        }
        
        return content;
    }

    private void SaveFile(string file, string content)
    {
        Debug.Log("* WRITE IN FILE " + file + "\n" + content);
        
        // With append set to false, an existing file of the same name is overwritten.
        StreamWriter streamWriter = new StreamWriter(file, false);
        streamWriter.Write(content);
        streamWriter.Close();
    }
}
