/*
 * Component exposing a single public camera-check entry point for other code.
 */
using UnityEngine;

public class CameraWallManager : MonoBehaviour
{
	public void OnEnableCameraCheck()
	{
	}
}
