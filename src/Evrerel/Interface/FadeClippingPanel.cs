/*
 * Renders the clipping panel's content with a shader that fades its edges. The material is built
 * on first use from fadeShader, and at that point the code records which fade property pairs the
 * shader has. Each rendered image is then passed through the material with fade lengths converted
 * to fractions of the image, or copied unchanged when no shader is set.
 */
using UnityEngine;
using Evrerel;

namespace Evrerel.Interface
{
public class FadeClippingPanel : ClippingPanel
{
	
	private RenderTexture renderTexture;
	
	public Shader fadeShader;
	public float topFade;
	public float bottomFade;
	public float leftFade;
	public float rightFade;
	
	private bool hasVertical;
	private bool hasHorizontal;
	
	protected Material material
	{
		get
		{
			// hasVertical and hasHorizontal are set only here, so the getter must run before they
			// are read, as OnRenderImage does.
			if(m_Material == null && fadeShader != null)
			{
				m_Material = new Material(fadeShader);
				m_Material.hideFlags = HideFlags.DontSave;
				hasVertical = m_Material.HasProperty("_FadeTop") && m_Material.HasProperty("_FadeBottom");
				hasHorizontal = m_Material.HasProperty("_FadeLeft") && m_Material.HasProperty("_FadeRight");
			}
			return m_Material;
		}
	}
	private Material m_Material;
	
	public FadeClippingPanel()
	{
	}
	
	void OnDestroy()
	{
		// The material is kept out of the scene, so nothing else destroys it.
		if(m_Material != null)
			DestroyImmediate(m_Material);
	}
	
	override public void Awake()
	{
		base.Awake();

		// Clears to fully transparent black so areas outside the content, and the faded edges,
		// show what lies behind.
		clippingCamera.backgroundColor = new Color(0f,0f,0f,0f);
		clippingCamera.clearFlags = CameraClearFlags.SolidColor;
	}
	
	void OnRenderImage(RenderTexture src, RenderTexture dest)
	{
		if(material != null)
		{
			if(hasVertical)
			{
				// Converts design units to a fraction of image height: topFade 20 at PixelScale 2
				// on an 800-pixel image gives 0.05.
				material.SetFloat("_FadeTop", topFade * PixelScale / src.height);
				material.SetFloat("_FadeBottom", bottomFade * PixelScale / src.height);
			}
			if(hasHorizontal)
			{
				material.SetFloat("_FadeLeft", leftFade * PixelScale / src.width);
				material.SetFloat("_FadeRight", rightFade * PixelScale / src.width);
			}
			
			Graphics.Blit(src, dest, material);
		}
		else
		{
			Graphics.Blit(src, dest);
		}
	}
}

}
