/*
 * Encodes a Texture2D to PNG and picks its folder by whether a gp.lock file sits beside the
 * application's data folder. If it does, the file goes to a fixed images folder under the user's
 * local application data. Otherwise it goes to an exercise-named folder under the user's Pictures
 * folder. File names join the exercise name, a timestamp to the second, and imageName.
 */
using System;
using UnityEngine;

public class TextureExporter : MonoBehaviour
{
    string ImagePrefixe;

    private void ToPNG(Texture2D texture, string imageName)
    {
        // Unity's bool conversion treats a null or destroyed texture as false, which leads to the
        // error branch.
        if (texture)
        {
            // Names are unique only to the second, so two exports with the same imageName within
            // one second overwrite each other.
            ImagePrefixe = DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-");

            if (System.IO.File.Exists(Application.dataPath + "/../gp.lock"))
            {
                string path = "C:/Users/" + System.Environment.UserName + "/AppData/LocalLow/Solvira/GPData/Images/";

                // If creating the directory throws an IOException, it is logged and the write
                // below is still attempted.
                try
                {
                    if (!System.IO.Directory.Exists(path))
                    {
                        System.IO.Directory.CreateDirectory(path);
                    }
                }
                catch (System.IO.IOException myException)
                {
                    Debug.LogError(myException.Message);
                }

                System.IO.File.WriteAllBytes(path + "/" + Variables.Instance.CurrentExercise.ToString() + ImagePrefixe + imageName, texture.EncodeToPNG());
            }
            else
            {
                string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures);
                path += "/Solvira/Images " + Variables.Instance.CurrentExercise.ToString();

                try
                {
                    if (!System.IO.Directory.Exists(path))
                    {
                        System.IO.Directory.CreateDirectory(path);
                    }
                }
                catch (System.IO.IOException myException)
                {
                    Debug.LogError("Could not save PNG image to the path " + path);
                    Debug.LogError(myException.Message);
                }
                System.IO.File.WriteAllBytes(path + "/" + Variables.Instance.CurrentExercise.ToString() + ImagePrefixe + imageName, texture.EncodeToPNG());
            }

        }
        else
        {
            Debug.LogError("Trying to export an empty texture as PNG.");
        }
    }
}
