/*
 * Switches the UICanvas to render through the UICamera while this component is enabled, and back
 * to overlay with the camera off when it is disabled.
 */
using UnityEngine;

public class ParticleCamera : MonoBehaviour {

	Canvas canvas;
	Camera camera;

	void Awake()
	{
		canvas = GameObject.FindWithTag("UICanvas").GetComponent<Canvas>();
		camera = GameObject.FindWithTag("UICamera").GetComponent<Camera>();
	}

	void OnEnable () {
		canvas.renderMode = RenderMode.ScreenSpaceCamera;
		canvas.worldCamera = camera;
		camera.enabled = true;
	}
	
	void OnDisable () {
		// The null checks cover teardown, when the canvas or camera may already be destroyed.
		if(canvas != null) { canvas.renderMode = RenderMode.ScreenSpaceOverlay;}
		if(camera != null) { camera.enabled = false; }
	}
}
