/*
 * Runs the camera image through the given material each frame, and disables itself on Awake when
 * no material is assigned.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PostProcessExample : MonoBehaviour
{
	public Material PostProcessMat;

	// Use this for initialization
	private void Awake ()
	{
		if (PostProcessMat == null)
		{
			enabled = false;
		}
		else
		{
			PostProcessMat.mainTexture = PostProcessMat.mainTexture;
		}
	}

	private void OnRenderImage(RenderTexture src, RenderTexture dest)
	{
		Graphics.Blit(src, dest, PostProcessMat);
	}
}
