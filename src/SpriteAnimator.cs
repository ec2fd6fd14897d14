/*
 * Plays frame-based sprite animations by rewriting the UVs of this object's mesh, and of an
 * optional "Shadow" child mesh, so they show one pixel rectangle of the material's main texture.
 * SetAnimation picks a named strand and shows its first frame. Update then advances one frame each
 * time the strand's per-frame interval passes, looping or holding on the last frame, unless paused
 * or the node is inactive. SetFrame runs Start itself, so animations can be set before Unity calls
 * Start.
 */
using UnityEngine;

public class SpriteAnimator : MonoBehaviour
{
	public AnimationStrand[] m_animations;
	protected Mesh m_mesh;
	protected MeshRenderer m_meshRenderer;
	protected Mesh m_shadowMesh;
	protected ObjectNode m_node;
	protected AnimationStrand m_currentStrand;
	protected int m_animFrame;
	protected float m_animFrameTime;
	protected bool m_flipHorizontal;
	protected bool m_hasStarted;
	protected bool m_isPaused;
	
	void Awake()
	{
		useGUILayout = false;
	}

	void Start()
	{
		// SetFrame may already have run Start; the flag stops the components being fetched twice.
		if (m_hasStarted) return;
		// MeshFilter.mesh gives this object its own mesh instance, so UV edits don't change other
		// objects sharing the mesh.
		m_mesh = ((MeshFilter)GetComponent(typeof(MeshFilter))).mesh;
		m_meshRenderer = (MeshRenderer)GetComponent(typeof(MeshRenderer));
		m_node = (ObjectNode)GetComponent(typeof(ObjectNode));
		Transform shadow = transform.Find("Shadow");
		if (shadow != null) m_shadowMesh = ((MeshFilter)shadow.GetComponent( typeof(MeshFilter) )).mesh;
		m_hasStarted = true;
	}
	
	// Update is called once per frame
	void Update()
	{
		if (m_isPaused || !m_node.isActive) return;
		// Each frame lasts duration divided by the frame count, so a 1-second strand with 4 frames
		// switches every 0.25 s; at most one frame advances per Update.
		if (m_currentStrand != null && (Time.time - m_animFrameTime) >= (m_currentStrand.duration / m_currentStrand.frames.Length))
		{
			if (m_currentStrand.loop)
			{
				// Wraps past the end: with 4 frames, frame 3 goes back to 0.
				SetFrame((m_animFrame >= m_currentStrand.frames.Length - 1) ? 0 : (m_animFrame + 1));
			}
			else
			{
				// A non-looping strand stays on its last frame, which is reapplied each interval.
				SetFrame(Mathf.Min(m_animFrame + 1, m_currentStrand.frames.Length - 1));
			}
		}
	}

	public AnimationStrand GetCurrentAnimation()
	{
		return m_currentStrand;
	}

	public string GetCurrentAnimationName()
	{
		return (m_currentStrand == null) ? string.Empty : m_currentStrand.name;
	}
	
	public Rect GetCurrentFrameRect()
	{
		// Returns the frame's rectangle in texture pixels, as stored in the strand.
		return (m_currentStrand == null) ? new Rect(0,0,0,0) : m_currentStrand.frames[m_animFrame];
	}
	
	public Rect GetFrameTextureRect(string strandName, int frame)
	{
		int index = 0;
		for (; index < m_animations.Length; index++)
		{
			if (m_animations[index].name == strandName) break;
		}
		if (index >= m_animations.Length)
		{
			Debug.LogWarning(name + " couldn't find requested animation '" + strandName + "'");
			return new Rect(0,0,0,0);
		}
		if (m_animations[index].frames.Length < 1)
		{
			Debug.LogError(name + "'s requested animation has zero frames");
			return new Rect(0,0,0,0);
		}
		if (m_meshRenderer == null) m_meshRenderer = (MeshRenderer)GetComponent(typeof(MeshRenderer));
		Texture tex = m_meshRenderer.sharedMaterial.mainTexture;
		// Converts to normalized UVs with the origin at the bottom, so v is measured from the
		// frame's lower edge: y 32 and height 64 in a 256-pixel-high texture give v = 1 - 96/256 =
		// 0.625.
		Vector2 pos = new Vector2(m_animations[index].frames[frame].x / tex.width, 1.0f - (m_animations[index].frames[frame].y + m_animations[index].frames[frame].height) / tex.height);
		Vector2 wh = new Vector2(m_animations[index].frames[frame].width / tex.width, m_animations[index].frames[frame].height / tex.height);
		return new Rect(pos.x, pos.y, wh.x, wh.y);
	}

	public void Pause(bool tf)
	{
		m_isPaused = tf;
	}
	
	public void SetAnimation(string strandName)
	{
		int index = 0;
		for (; index < m_animations.Length; index++)
		{
			if (m_animations[index].name == strandName) break;
		}
		if (index >= m_animations.Length)
		{
			Debug.LogWarning(name + " couldn't find requested animation '" + strandName + "'");
			return;
		}
		// Asking for the strand already playing leaves its frame and timer untouched.
		if (m_currentStrand != null && m_currentStrand.name == strandName) return;
		if (m_animations[index].frames.Length <= 0)
		{
			Debug.LogWarning(name + " couldn't set animation '" + strandName + "' because it contains zero frames");
			return;
		}
		m_currentStrand = m_animations[index];
		SetFrame(0);
	}
	
	public void SetFlipHorizontal(bool tf)
	{
		m_flipHorizontal = tf;
		// Reapplies the current frame so the flip shows at once, which also restarts that frame's
		// timer; with no strand set yet, the next SetAnimation applies it.
		if (m_currentStrand != null) SetFrame(m_animFrame);
	}

	public void SetFrame(int index)
	{
		if (!m_hasStarted) Start();
		if (m_currentStrand.frames.Length < 1)
		{
			Debug.LogError(name + "'s current animation doesn't have any frames defined!");
			return;
		}
		m_animFrame = index;
		m_animFrameTime = Time.time;
		if (m_mesh == null) m_mesh = ((MeshFilter)GetComponent(typeof(MeshFilter))).mesh;
		if (m_meshRenderer == null) m_meshRenderer = (MeshRenderer)GetComponent(typeof(MeshRenderer));
		Vector2[] uv = new Vector2[m_mesh.uv.Length];
		Texture tex = m_meshRenderer.sharedMaterial.mainTexture;
		// pos is the frame's top-left corner in UV space; wh.y is negative, so adding it moves
		// down to the bottom edge.
		Vector2 pos = new Vector2(m_currentStrand.frames[m_animFrame].x / tex.width, 1.0f - m_currentStrand.frames[m_animFrame].y / tex.height);
		Vector2 wh = new Vector2(m_currentStrand.frames[m_animFrame].width / tex.width, -(m_currentStrand.frames[m_animFrame].height / tex.height));
		if (m_flipHorizontal)
		{
			// Flipping swaps the left and right u values across the four vertices; the rest of the
			// layout is unchanged.
			uv[0] = pos + new Vector2(wh.x * 1.0f, wh.y * 1.0f);
			uv[1] = pos + new Vector2(wh.x * 0.0f, wh.y * 1.0f);
			uv[2] = pos + new Vector2(wh.x * 1.0f, wh.y * 0.0f);
			uv[3] = pos + new Vector2(wh.x * 0.0f, wh.y * 0.0f);
		}
		else
		{
			uv[0] = pos + new Vector2(wh.x * 0.0f, wh.y * 1.0f);
			uv[1] = pos + new Vector2(wh.x * 1.0f, wh.y * 1.0f);
			uv[2] = pos + new Vector2(wh.x * 0.0f, wh.y * 0.0f);
			uv[3] = pos + new Vector2(wh.x * 1.0f, wh.y * 0.0f);
		}
		m_mesh.uv = uv;
		// The shadow shares the sprite's UVs, so it always shows the same frame.
		if (m_shadowMesh) m_shadowMesh.uv = uv;
	}
}
