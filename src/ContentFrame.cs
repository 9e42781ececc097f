/*
 * Each frame until an AR camera holds a content-frame cube, it looks up the camera, registers this
 * object as that cube if the slot is empty, and hides its own mesh.
 */
using UnityEngine;

public class ContentFrame : MonoBehaviour {

    public ARCameraTransform cam;

	void Update () {
        if (!cam || !cam.ContentFrameCube) {
            cam = FindObjectOfType<ARCameraTransform>();

            if (cam != null && cam.ContentFrameCube == null) {
                cam.ContentFrameCube = gameObject;

                Debug.Log("ContentFrame " + gameObject.name + " set itself on " + cam.gameObject.name + ".");
            }

            var meshR = GetComponent<MeshRenderer>();
            meshR.enabled = false;
        }
    }
}
