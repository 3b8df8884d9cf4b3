/*
 * Composites blurred rectangles over a screen texture after this camera renders, writing into the
 * camera's target texture. The bluredRects setter opens and closes a blur session through the
 * begin flag and the begin and end events. OnPostRender draws nothing while begin is false. While
 * a session is open, it copies screenTexture to the target and then, for each rect, either blurs
 * that region again or reuses the blur kept from the previous frame. A single temporary buffer is
 * shared between frames: Blur fills it, BlurLast reads it, and it is released once the session
 * ends.
 */
using System;
using UnityEngine;
using Evrerel.Interface;
public class BlurManager : MonoBehaviour {
	public enum BlurType
	{
		StandardGauss = 0,
		SgxGauss = 1,
		SimpleBlur = 2,
	}
	/// <summary>
	/// Selects between the four-tap cone loop and the two-pass Gaussian loops in Blur.
	/// </summary>
	public BlurType blurType = BlurType.SgxGauss;
	
	[Range(0, 10)]
	public int blurIterations = 3;
	
	/// <summary>
	/// The lower bound of 1 keeps the divisions by downsample in Blur and BlurLast away from zero.
	/// </summary>
	[Range(1, 8)]
	public int downsample = 2;
	
	/// <summary>
	/// Besides scaling the shader offsets, twice this value is the margin added on each side of a
	/// rect before blurring, so that blur from outside the rect reaches its edges.
	/// </summary>
	public float blurSize = 3.0f;
	public float blurSpread = 0.6f;


	public bool needRedraw=true;
	public delegate void BlurManagerDelegate(BlurManager who);
	public event BlurManagerDelegate onBeginBlur;
	public event BlurManagerDelegate onEndBlur;

	public Shader blurShader = null;
	public Shader screenShader=null;
	private Material m_BlurMaterial = null;

	RectInfo[] lastBluredRects=null;
	RenderTexture buffer;
	/// <summary>
	/// Built from blurShader on first use, then reused on later calls.
	/// </summary>
	protected Material blurMaterial {
		get {
			if (m_BlurMaterial == null) {
				m_BlurMaterial = new Material (blurShader);
			}
			return m_BlurMaterial;
		}
	}

	private Material m_ScreenMaterial = null;
	protected Material screenMaterial {
		get {
			if(m_ScreenMaterial==null){
				m_ScreenMaterial = new Material(screenShader);
			}
			return m_ScreenMaterial;
		}
	}

	private RectInfo[] m_bluredRects;
	public RectInfo[] bluredRects{
		get{
			return m_bluredRects;
		}
		// While busy, the assignment is dropped entirely. When a handler is subscribed to the
		// matching event, begin is left unchanged here, so it flips only if that handler or other
		// code sets it.
		set{
			if(busy) return;
			m_bluredRects=value;
			if(m_bluredRects!=null && m_bluredRects.Length>0 && !begin){
					if(this.onBeginBlur!=null){
						this.onBeginBlur(this);
					}
					else{
						begin=true;
					}
			}
			if(m_bluredRects==null ||m_bluredRects.Length==0){
				if(begin){
					if(this.onEndBlur!=null){
						this.onEndBlur(this);
					}
					else{
						begin=false;
					}
				}
			}
		}
	}
	public RenderTexture screenTexture;
	public bool begin=false;

	void Start () {
	}

	/// <summary>
	/// Draws four samples placed diagonally at ±off. With blurSpread 0.6 on iteration 2, off = 0.5
	/// + 2·0.6 = 1.7, so the cone widens each pass.
	/// </summary>
	public void FourTapCone (RenderTexture source, RenderTexture dest, int iteration)
	{
		float off = 0.5f + iteration * blurSpread;
		Graphics.BlitMultiTap (source, dest, blurMaterial,
		                       new Vector2(-off, -off),
		                       new Vector2(-off,  off),
		                       new Vector2( off,  off),
		                       new Vector2( off, -off)
		                       );
	}
	public bool busy=false;
	void OnPostRender(){
		// Once the session ends, the kept buffer is freed and a full redraw is forced for the next
		// session.
		if(!this.begin){
			if(buffer!=null){
				RenderTexture.ReleaseTemporary(buffer);
				buffer=null;
				lastBluredRects=null;
				needRedraw=true;
			}
			return;
		}
		if(busy)  return;
		if(this.m_bluredRects==null || this.m_bluredRects.Length==0) return;

		
		// The kept blur is reused only when the new rects equal the last ones element by element
		// and in the same order, and only for a single rect: the one kept buffer holds the blur of
		// the last rect drawn.
		if(!needRedraw && CheckLastBlur(this.m_bluredRects)){
			DrawLastBlur();
		}
		else{
			DrawBlur();
		}
	}
	void DrawLastBlur(){
		// The target is first filled with the unblurred screen, and each rect is then drawn over
		// it.
		var destination = this.gameObject.camera.targetTexture;
		Graphics.Blit(screenTexture,destination);
		foreach(var rect in this.m_bluredRects){
			this.BlurLast (screenTexture,destination,rect,rect.intensity);
		}
	}

	void DrawBlur(){

		var destination = this.gameObject.camera.targetTexture;
		Graphics.Blit(screenTexture,destination);
		foreach(var rect in this.m_bluredRects){
			this.Blur (screenTexture,destination,rect,rect.intensity);
		}
		// Each Blur call replaces the buffer, so after several rects it holds only the last one's
		// blur.
		lastBluredRects = this.m_bluredRects;
	}

	bool CheckLastBlur(RectInfo[] rects){
		if(lastBluredRects==null || lastBluredRects.Length!=rects.Length || rects.Length!=1){
			return false;
		}
		for(int i=0;i!=rects.Length;i++){
			if(!rects[i].Equals(lastBluredRects[i])){
				return false;
			}
		}
		return true;
	}
	/// <summary>
	/// Redraws from the kept buffer without rendering it again. It depends on buffer still having
	/// the W×H size that Blur gave it for this same rect.
	/// </summary>
	void BlurLast (RenderTexture source, RenderTexture destination, Rect blurRect,float intensity)
	{
		float sourceW=source.width;
		float sourceH=source.height;


		blurRect.x=Mathf.Round(blurRect.x);
		blurRect.y=Mathf.Round(blurRect.y);
		blurRect.width=Mathf.Round(blurRect.width);
		blurRect.height=Mathf.Round(blurRect.height);
		float blurShadow = blurSize*2;
		// Example: blurSize 3 gives a margin of 6; a 100×50 rect grows to 112×62, and with
		// downsample 2 the buffer becomes 56×31.
		Rect r2 = new Rect(blurRect.x-blurShadow,blurRect.y-blurShadow,blurRect.width+2*blurShadow,blurRect.height+2*blurShadow);
		float AW = r2.width/this.downsample;
		float AH = r2.height/this.downsample;
		int W = (int)Mathf.Ceil(AW);
		int H = (int)Mathf.Ceil(AH);
		
		float border = blurShadow/this.downsample;
		RenderTexture.active = destination;
		
		GL.PushMatrix();
		GL.LoadPixelMatrix(0f,sourceW,sourceH,0f);
		screenMaterial.color = new Color (1, 1, 1, intensity);
		// The UV rect trims the border (6/2 = 3 pixels in the example) from each side, so only the
		// rect's own area lands on screen.
		Graphics.DrawTexture(blurRect,buffer,new Rect(border/W,border/H,1-2*border/W,1-2*border/H),0,0,0,0,screenMaterial);
		GL.PopMatrix();


		RenderTexture.active = null;
		
	}
	void Blur (RenderTexture source, RenderTexture destination, Rect blurRect,float intensity)
	{
		float fdown = 1.0f*downsample;
		float off = 1.0f/fdown;

		float sourceW=source.width;
		float sourceH=source.height;

		float blurShadow = blurSize*2;

		blurRect.x=Mathf.Round(blurRect.x);
		blurRect.y=Mathf.Round(blurRect.y);
		blurRect.width=Mathf.Round(blurRect.width);
		blurRect.height=Mathf.Round(blurRect.height);
		Rect r2 = new Rect(blurRect.x-blurShadow,blurRect.y-blurShadow,blurRect.width+2*blurShadow,blurRect.height+2*blurShadow);
		float AW = r2.width/this.downsample;
		float AH = r2.height/this.downsample;
		int W = (int)Mathf.Ceil(AW);
		int H = (int)Mathf.Ceil(AH);



		// Any earlier buffer is released before a new one is taken, so at most one is held between
		// frames.
		RenderTextureFormat format=RenderTextureFormat.Default;
		if(buffer!=null)
			RenderTexture.ReleaseTemporary(buffer);
		buffer = RenderTexture.GetTemporary (W, H, 0, format);
		
		buffer.filterMode = FilterMode.Bilinear;
		RenderTexture.active = buffer;

		GL.PushMatrix();
		GL.LoadPixelMatrix(0f,W,H,0f);

		// Pixel rects count y from the top, but texture UVs count from the bottom, so the y origin
		// is flipped before r2 is mapped into the 0–1 range.
		var r=new Rect(r2.x/sourceW,(sourceH-r2.y-r2.height)/sourceH,
		               r2.width/sourceW,r2.height/sourceH);
		Graphics.DrawTexture (new Rect (0, 0, W, H), source, r, 0, 0, 0, 0, blurMaterial);
		GL.PopMatrix();
		RenderTexture.active = null;
		



		if(this.blurType==BlurType.SimpleBlur){
			for(int i=0;i<blurIterations;i++){
				float iterationOffs = (i*1.0f);
				// The offset grows by one pixel each iteration. Its base is blurSize in
				// downsampled units, for example 3/2 = 1.5.
				blurMaterial.SetVector ("_Parameter", new Vector4 (blurSize * off + iterationOffs, -blurSize * off - iterationOffs, 0.0f, 0.0f));
				
				var tempBuffer = RenderTexture.GetTemporary(W, H, 0, format);

				FourTapCone(buffer,tempBuffer, i);
				
				RenderTexture.ReleaseTemporary(buffer);
				
				buffer = tempBuffer;
			}
		}
		else{
			

			// StandardGauss uses shader passes 1 and 2, and the other types use passes 3 and 4,
			// one pass for each blur direction.
			int pass = this.blurType!=BlurType.StandardGauss? 2: 0;

			for(int i=0;i<blurIterations;i++){
				float iterationOffs = (i*1.0f);
				blurMaterial.SetVector ("_Parameter", new Vector4 (blurSize * off + iterationOffs, -blurSize * off - iterationOffs, 0.0f, 0.0f));
				
				var tempBuffer = RenderTexture.GetTemporary(W, H, 0, format);
				tempBuffer.filterMode = FilterMode.Bilinear;
				// Each pass renders into a fresh temporary and releases the one it read from, so
				// only the newest result stays in buffer.
				Graphics.Blit(buffer,tempBuffer,blurMaterial,1+pass);
				RenderTexture.ReleaseTemporary(buffer);
				buffer = tempBuffer;
				
				tempBuffer = RenderTexture.GetTemporary(W, H, 0, format);
				tempBuffer.filterMode = FilterMode.Bilinear;
				Graphics.Blit(buffer,tempBuffer,blurMaterial,2+pass);
				RenderTexture.ReleaseTemporary(buffer);
				buffer = tempBuffer;
			}
		}

		RenderTexture.active = destination;
		
		GL.PushMatrix();
		GL.LoadPixelMatrix(0f,sourceW,sourceH,0f);
		// Intensity becomes the alpha of the screenMaterial color, which sets how strongly the
		// blur covers the unblurred copy.
		screenMaterial.color = new Color (1, 1, 1, intensity);

		var border = blurShadow/this.downsample;
		Graphics.DrawTexture(blurRect,buffer,new Rect(border/W,border/H,1-2*border/W,1-2*border/H),0,0,0,0,screenMaterial);
		GL.PopMatrix();
		RenderTexture.active = null;


	}

}
