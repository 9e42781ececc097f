/*
 * On enable, copies the sprite's inner UV rect into _CustomUVS on the shared material, so all its
 * users see it.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SpriteMaskController : MonoBehaviour
{
	private SpriteRenderer m_spriteRenderer;

	private Vector4 m_uvs;

	private void OnEnable()
	{
		m_spriteRenderer = GetComponent<SpriteRenderer>();
		m_uvs = UnityEngine.Sprites.DataUtility.GetInnerUV(m_spriteRenderer.sprite);
		m_spriteRenderer.sharedMaterial.SetVector("_CustomUVS", m_uvs);
	}
}
