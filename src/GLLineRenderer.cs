/*
 * After its camera renders, draws the GLLine entries in Lines through a native library in three
 * steps: part1 before the loop, one part2 call per visible line, and part3 after it. A GLLine adds
 * itself to one renderer's Lines when it wakes. Nothing is drawn while ignore is set or
 * FeaturesAvailability.SupportVertexProgram is false.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;

public class GLLineRenderer : MonoBehaviour
{
	public bool ignore = false;
	
	public Material material;

	public delegate void OnLineRenderingCallback();

	private const string ExtensionLib = "linerenderer";
	
	[DllImport (ExtensionLib, EntryPoint="__DrawLinesES20_part1")]
	public static extern void __DrawLinesES20_part1();
	
	[DllImport (ExtensionLib, EntryPoint="__DrawLinesES20_part2")]
	public static extern void __DrawLinesES20_part2(ref Matrix4x4 model, IntPtr line, IntPtr colors, int first_point, int first_color, int count, ref Color color);
	
	[DllImport (ExtensionLib, EntryPoint="__DrawLinesES20_part3")]
	public static extern void __DrawLinesES20_part3();

	void Start () {
	
	}
	
	public const int GL_LINE_SMOOTH = 0x0B20;
	public const int GL_POINT_SMOOTH = 0x0B10;

	void OnPostRender() {
		if (ignore || Lines.Count == 0)
			return;
		
		if (FeaturesAvailability.SupportVertexProgram)
		{
			int renderedCount = 0;
			__DrawLinesES20_part1();
			
			material.SetPass(0);
			Matrix4x4 worldToClip = camera.projectionMatrix * camera.worldToCameraMatrix;
			foreach (var line in Lines) {
				float alpha = line.color.a;
				// Alpha eases toward TargetAlpha before the skip check, so a line faded to zero
				// can still fade back in.
				Evrerel.Lib.MathEx.go_to(ref alpha, line.TargetAlpha, Time.deltaTime);
				line.color.a = alpha;
				
				if (line.count == 0 || line.color.a == 0)
					continue;
				
				renderedCount++;
				// Clip-space transform for this line: projection times view times the line's
				// local-to-world.
				Matrix4x4 model = worldToClip * line.transform.localToWorldMatrix;
				
				// Both arrays stay pinned only for the native call, so the garbage collector
				// cannot move them while it reads them.
				var pinnedArray = GCHandle.Alloc(line.data, GCHandleType.Pinned);
				var pointer = pinnedArray.AddrOfPinnedObject();
				
				var pinnedColorArray = GCHandle.Alloc(line.colors, GCHandleType.Pinned);
				var colorPointer = pinnedColorArray.AddrOfPinnedObject();
				__DrawLinesES20_part2(ref model, pointer, colorPointer, (int)line.start, line.colors_start, (int)line.count, ref line.color);
				pinnedColorArray.Free();
				pinnedArray.Free();
			}
			__DrawLinesES20_part3();
		}
	}
	
	public System.Collections.Generic.List<GLLine> Lines = new System.Collections.Generic.List<GLLine>();
}
