using UnityEngine;

public class OrthoCamera : MonoBehaviour
{
	/// <summary>
	/// Found on Start from this object's own Camera component.
	/// </summary>
	public Camera mCamera;
	public bool mHasMouse;

	// Start is called before the first frame update
	void Start()
	{
		mCamera = GetComponent<Camera>();
	}

	// Update is called once per frame
	void Update()
	{
		// True while the mouse pointer lies inside this camera's viewport rectangle.
		mHasMouse = mCamera.pixelRect.Contains(Input.mousePosition);
	}
}
