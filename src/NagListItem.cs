/*
 * Splits the width among three parts from left to right: Part1 gets half, Part2 and Part3 a
 * quarter each, so width 400 gives 200, 100 and 100.
 */
using Evrerel.Interface;
using UnityEngine;


public class NagListItem : Control {
	public Control Part1;
	public Control Part2;
	public Control Part3;

	public override void OnLayout() {
		Part2.DesignSize.x = size.x / 4;
		Part3.DesignSize.x = size.x / 4;
		Part1.DesignSize.x = size.x - Part2.DesignSize.x - Part3.DesignSize.x;
		
		Part2.BorderMin.x = Part1.DesignSize.x;
		Part3.BorderMin.x = Part1.DesignSize.x + Part2.DesignSize.x;
	}	
}
