/*
 * Keeps one TextMesh child per id, cloned from TemplateText on first use and reused afterwards.
 * DrawText marks a child as active, and the next Update destroys every non-template child not
 * drawn since the previous Update, then clears the marks, so text must be redrawn every frame to
 * stay visible.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class DebugText : MonoBehaviour
{
	private static DebugText m_instance;
	public GameObject TemplateText;
	private List<GameObject> m_active;

	// N.B. Using TextMesh is not a good idea for the performance since
	// TextMesh is default to high resolution font.
	// https://docs.unity3d.com/ScriptReference/TextMesh-htmlText.html
	// If you really want to change this to Text, try canvas + world space setting.


	public void Start()
	{
		m_instance = this;
		m_active = new List<GameObject>();
	}

	public static void DrawText(string id, string text, Vector3 center, Color color, float height)
	{
		GameObject go;
		// Children are found by name, so ids must be unique and must not contain '/', which Find
		// reads as a path.
		Transform child = m_instance.transform.Find(id);
		if(child != null)
		{
			go = child.gameObject;
		}
		else
		{
			go = Instantiate(m_instance.TemplateText, center, Quaternion.identity, m_instance.transform);
			go.SetActive(true);
			go.name = id;

			child = go.transform;
		}

        TextMesh t = go.GetComponent<TextMesh>();


		go.transform.position = center;
		t.text = text;
		t.color = color;
		// fontSize and characterSize together keep the world height fixed: height 0.05 gives font
		// size 100 and character size 0.006.
		t.fontSize = Mathf.RoundToInt(height * 2000f);
		t.characterSize = height * 10f * 1.2f / t.fontSize;
		go.transform.localScale = Vector3.one;

		Vector3 forward = Camera.main.transform.forward;
		// Flattening forward keeps the text upright, so it turns only about the vertical axis to
		// match the camera's heading.
		forward.y = 0;
		forward.Normalize();
		go.transform.rotation = Quaternion.LookRotation(forward, Vector3.up);

		m_instance.m_active.Add(go);
	}

	public void Update()
	{
		// Let's say this function is really slow... because we're calling
		// this function inside Update()
		// But this seems fine, since we're using debug method.
		// If you (later generation) see this code in any of released build(non-debug) 
		// you should mark this code as critical.
		for (int i = 0; i < transform.childCount; ++i)
		{
			Transform child = transform.GetChild(i);
			GameObject go = child.gameObject;
			
			if(go == TemplateText)
			{
				continue;
			}

			if(!m_active.Contains(go))
			{
				Destroy(go);
			}
		}

		m_active.Clear();
	}
}
