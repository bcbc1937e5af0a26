using UnityEngine;

/* 	<BlobShadow>

	This is a the blobby shadows used under characters
	We need to use a projector and a special shader on all the charcaters 
	to have them show up across transitions. 

	This is set only to pull the shadow for the character mesh so it will not capture objects/structures
	We could just as easily pull it for everything if all shadow casters are on the correct layers

	This scripts creates its own projector material and child object -*/

[AddComponentMenu("+Character/BlobShadowLOD")]
public class BlobShadow : MonoBehaviour 
{       
	public Material m_ProjectorMaterial;	
	
	static string m_projectorMatString =
	"	Shader \"Projector/Multiply\" {\n" +
	"	   Properties {\n" +
	"	      _ShadowTex (\"Cookie\", 2D) = \"gray\" { TexGen ObjectLinear }\n" +
	"	      _FalloffTex (\"FallOff\", 2D) = \"white\" { TexGen ObjectLinear   }\n" +
	"	   }\n" +
	"	\n" +
	"	   Subshader {\n" +
	"	      Tags { \"RenderType\"=\"Transparent-1\" }\n" +
	"	      Pass {\n" +
	"	         ZWrite Off\n" +
	"	         Fog { Color (1, 1, 1) }\n" +
	"	         AlphaTest Greater 0\n" +
	"	         ColorMask RGB\n" +
	"	         Blend DstColor Zero\n" +
	"\t\t\t Offset -1, -1\n" +
	"	         SetTexture [_ShadowTex] {\n" +
	"	            combine texture, ONE - texture\n" +
	"	            Matrix [_Projector]\n" +
	"	         }\n" +
	"	         SetTexture [_FalloffTex] {\n" +
	"	            constantColor (1,1,1,0)\n" +
	"	            combine previous lerp (texture) constant\n" +
	"	            Matrix [_ProjectorClip]\n" +
	"	         }\n" +
	"	      }\n" +
	"	   }\n" +
	"	}";
	
	private GameObject m_child;
	
	private Material projectorMaterial 
	{	
		get 
		{
			if(m_ProjectorMaterial == null)
			{
				// The material is built from the inline shader once and hidden from the scene and
				// from saving.
				m_ProjectorMaterial = new Material(m_projectorMatString);
				m_ProjectorMaterial.shader.hideFlags = HideFlags.HideAndDontSave;
				m_ProjectorMaterial.hideFlags = HideFlags.HideAndDontSave;
			}
			
			return m_ProjectorMaterial;
		}
	}
	
	void Awake()
	{
		// The projector is created only when no object named MainGame exists.
		if(GameObject.Find("MainGame") == null)
		{
			m_child = new GameObject("ShadowProjector", new System.Type[]{ typeof(Projector) } );
	
			float colliderHeight;
	
			Projector proj = (Projector)m_child.GetComponent( typeof(Projector) );
			proj.isOrthoGraphic= true;
			proj.material = projectorMaterial; 
			// Projects onto every layer except these four, so the shadow does not fall on
			// characters, default, transparent effects or water.
			proj.ignoreLayers =  (1 << LayerMask.NameToLayer ("Characters") ) | (1 << LayerMask.NameToLayer ("Default") ) | (1 << LayerMask.NameToLayer ("TransparentFX") ) | (1 << LayerMask.NameToLayer ("Water"));
			
			m_child.transform.parent = this.transform;
			m_child.transform.localPosition = Vector3.zero;//-z in up direction
			m_child.transform.localRotation = Quaternion.identity;
			// Turns the projector to face down and backs it 3 units along its own axis so the
			// shadow reaches the ground.
			m_child.transform.Rotate(90,0,0);
			m_child.transform.Translate(0,0,-3);	
				
			BoxCollider childCollider = this.gameObject.GetComponentInChildren<BoxCollider>();
			if(childCollider==null)
			{
				colliderHeight = 1.0f;
			}
			else
			{	
				colliderHeight = childCollider.bounds.size.y;
			}
			// Sized to a third of the child box collider's height, or 1/3 with none.
			proj.orthographicSize= colliderHeight / 3;
		}
	}
}
