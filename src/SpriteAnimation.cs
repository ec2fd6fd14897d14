/*
 * Serializable animation data: frame rectangles, a duration and a loop flag; AnimationStrand also
 * carries a name.
 */
using System;
using UnityEngine;

[Serializable]
public class SpriteAnim {
	public Rect[] frames;
	public float duration;
	public bool loop;
}

[Serializable]
public class AnimationStrand {
	public string name;
	public Rect[] frames;
	public float duration;
	public bool loop;
}
