using SimpleFileBrowser;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityVolumeRendering;



public class TimeSeries : MonoBehaviour
{

    public string TFFilePath;
    private int frameStep = 1;
    public string dataFolder;
    /// <summary>
    /// At 0.1 with frametime 1, each frame shows for about 10 seconds.
    /// </summary>
    public float PlaybackSpeed = 0.1f;
    private float frametime = 1f;
    public VolumeRenderedObject[] frames;
    public int numFrames;
    public int numSlices;

    private float TimeSinceLastFrame;

    public bool enableLighting;

    public float visibleValueRangeThreshold;
    public float visibleValueUpperRangeThreshold;
    
    public CutoutBox cutoutBox;

    // Start is called before the first frame update
    void Start()
    {
    }

	// Update is called once per frame
	void Update()
    {
        //update the playback time

        TimeSinceLastFrame += Time.deltaTime * PlaybackSpeed;

        //if the time has passed for the next frame
        if (TimeSinceLastFrame > frametime)
        {
            //move the current displayed frame to the side
            TimeSinceLastFrame = 0f;
            // Frames are hidden by zero scale. frameStep starts at 1, so the first switch hides
            // frame 0 and shows frame 1, and the modulo wraps back to 0 after the last frame.
            // numFrames must be positive and at most frames.Length.
            frames[(frameStep - 1) % numFrames].transform.localScale = Vector3.zero;
            //move the next frame infront of the player
            frames[(frameStep) % numFrames].transform.localScale = this.transform.localScale;
            frames[(frameStep) % numFrames].transform.position = this.transform.position;
            frames[(frameStep) % numFrames].transform.rotation = this.transform.rotation;

            frames[(frameStep) % numFrames].SetLightingEnabled(enableLighting);

            frames[(frameStep) % numFrames].SetVisibilityWindow(visibleValueRangeThreshold, 1f);

            frameStep++;
        }
    }

}
public class AnswerRequest {
    public List<string> answerID;
    public string questionID;
    /// <summary>
    /// Both fields start empty, never null.
    /// </summary>
    public AnswerRequest() {
        this.answerID = new List<string>();
        this.questionID = "";
    }
}
