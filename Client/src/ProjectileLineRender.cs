/*
 * Each frame, draws a line from a projectile's origin to its current position and stretches the
 * texture tiling with the line's length. The line is straight, jittered at two midpoints, or
 * swayed with a sine wave. Awake fixes the vertex count at two or four from Wavering, so that flag
 * must be set before Awake. When there is no projectile, the first two points are put at the world
 * origin.
 */
using UnityEngine;

// Remember to set your line to
// Use World Space true for battle gid, so the LR does not rotate

public class ProjectileLineRender : MonoBehaviour
{
	public LineRenderer lineRender;
	public bool Wavering = false;
	public bool PingPong = false;
	public float WaveringAmount = 1.0f;
	public float TileMultiplier = 2.0f;
	public bool MultiplyDivide = true;
	public Projectile projectile;
	
	/// <summary>
	/// Straight-line distance between the two ends, recomputed each frame for texture tiling.
	/// </summary>
	private float distance;
	/// <summary>
	/// Stays zero and serves as the collapse point when there is no projectile.
	/// </summary>
	private Vector3 pos = new Vector3(0.0f,0.0f,0.0f);
	private Vector3 OriginTransform = new Vector3(0.0f,0.0f,0.0f);
	private Vector3 ProjectileTransform = new Vector3(0.0f,0.0f,0.0f);
	private Vector3 Mid1Transform = new Vector3(0.0f,0.0f,0.0f);
	private Vector3 Mid2Transform = new Vector3(0.0f,0.0f,0.0f);
	
	void Awake () 
	{
		if(!Wavering)
		{
			lineRender.SetVertexCount(2);
		}
		else
		{
			lineRender.SetVertexCount(4);
		}
	}
	
	void Update()
	{
		if (projectile != null)
		{
			OriginTransform = projectile.OriginTransform.position; 
			ProjectileTransform = projectile.transform.position;
		}
		
		if ( lineRender != null && projectile != null )
		{
			// For straight
			if(!Wavering && !PingPong)
			{
				lineRender.SetPosition(0, OriginTransform);
				lineRender.SetPosition(1, ProjectileTransform);
			}
			else if(!PingPong) 
			{
				// Midpoints sit at 35% and 65% along the line. Each axis then gets its own random
				// offset in [-WaveringAmount, WaveringAmount], re-rolled every frame, so the line
				// flickers.
				Mid1Transform = Vector3.Lerp(OriginTransform, ProjectileTransform, 0.35f);
				Mid2Transform = Vector3.Lerp(OriginTransform, ProjectileTransform, 0.65f);
				
				lineRender.SetPosition(0, OriginTransform);
				lineRender.SetPosition(1, new Vector3(Mid1Transform.x + Random.Range(WaveringAmount * -1, WaveringAmount), Mid1Transform.y  + Random.Range(WaveringAmount * -1, WaveringAmount), Mid1Transform.z  + Random.Range(WaveringAmount * -1, WaveringAmount)));
				lineRender.SetPosition(2, new Vector3(Mid2Transform.x + Random.Range(WaveringAmount * -1, WaveringAmount), Mid2Transform.y  + Random.Range(WaveringAmount * -1, WaveringAmount), Mid2Transform.z  + Random.Range(WaveringAmount * -1, WaveringAmount)));
				lineRender.SetPosition(3, ProjectileTransform);
			}
			else if(PingPong)
			{
				Mid1Transform = Vector3.Lerp(OriginTransform, ProjectileTransform, 0.35f);
				Mid2Transform = Vector3.Lerp(OriginTransform, ProjectileTransform, 0.65f);
				
				lineRender.SetPosition(0, OriginTransform);
				// Offsets only x and z, by sin(WaveringAmount² × time). The second midpoint uses
				// the negated angle, so the two sway in opposite directions; for example,
				// WaveringAmount 2 gives an angular speed of 4 rad/s.
				lineRender.SetPosition(1, new Vector3(Mid1Transform.x + Mathf.Sin(WaveringAmount * (Time.time * WaveringAmount)), Mid1Transform.y, Mid1Transform.z  + Mathf.Sin(WaveringAmount * (Time.time * WaveringAmount))));
				lineRender.SetPosition(2, new Vector3(Mid2Transform.x + Mathf.Sin(WaveringAmount * -1 * (Time.time * WaveringAmount)), Mid2Transform.y, Mid2Transform.z  + Mathf.Sin(WaveringAmount * -1 * (Time.time * WaveringAmount))));
				lineRender.SetPosition(3, ProjectileTransform);
			}
			
			distance = Vector3.Distance(OriginTransform, ProjectileTransform);
			
			if ( this.lineRender.material.HasProperty("_MainTex") )
			{
				// Texture repeats scale with length. With MultiplyDivide, a 10-unit line and
				// TileMultiplier 2 tiles 5 times; otherwise it tiles 20 times.
				if (MultiplyDivide)
				{
					this.lineRender.material.mainTextureScale = new Vector2(distance/TileMultiplier, 1.0f);	
				}
				else
				{
					this.lineRender.material.mainTextureScale = new Vector2(distance*TileMultiplier, 1.0f);	
				}
				
			}
			// A second texture slot, if the shader has one, gets the same tiling.
			if ( this.lineRender.material.HasProperty("_Texture2") )
			{
				if (MultiplyDivide)
				{
					this.lineRender.material.SetTextureScale("_Texture2", new Vector2(distance/TileMultiplier, 1.0f));		
				}
				else
				{
					this.lineRender.material.SetTextureScale("_Texture2", new Vector2(distance*TileMultiplier, 1.0f));	
				}
			}
		}
		else if (lineRender != null)
		{
			lineRender.SetPosition(0, pos);
			lineRender.SetPosition(1, pos);
		}
		
	}
}
