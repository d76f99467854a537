using UnityHelpers;
using UnityEngine;

namespace UnityHelpers
{
[ExecuteInEditMode]
public class UICameraController : MonoSingleton<UICameraController> {
	public enum inches {
		width,
		height,
		diagonal
	}
	public enum mode {
		pixelsSpace,
		screenSpace,
		inchesSpace
	}
	public enum sizes {
		width,
		height,
		diagonal,
		lowerDifference,
		higherDifference
	}

	public bool simulateInEditMode = false;

	public bool curveEnabled = false;
	public float scale = 1;
	public AnimationCurve curve = new AnimationCurve( defaultCurveKeyframes );
	public inches inchesAlong = inches.diagonal;
	public mode fitTo = mode.inchesSpace;
	public Vector2 targetedSize = new Vector2( 800, 480 );
	public sizes fitToScreenSpace = sizes.lowerDifference;
	public float targetedDpi = 252;
	public float editorDpiForPreview = 121;

	Vector3 scale3f = new Vector3( 1,1,1 );

	public float targetScale = 1;

	static Keyframe[] defaultCurveKeyframes = new Keyframe[] {
		new Keyframe( 1.5f   , 0.8f) , 
		new Keyframe( 2      , 0.8f) , 
		new Keyframe( 3.5f   , 1.0f) , 
		new Keyframe( 3.7f   , 1.0f) , 
		new Keyframe( 4      , 1.0f) , 
		new Keyframe( 7.9f   , 1.3f) ,
		new Keyframe( 9.7f   , 1.4f) ,
		new Keyframe( 11     , 1.5f)
	};




	void Start(){
		ComputeScale();
		UpdateScale();
	}


	void Update(){
		UpdateScale();
	}


	public void ComputeScale(){

		targetScale = 1;
		float x = Screen.width;
		float y = Screen.height;

#if UNITY_EDITOR
		float dpi = (Screen.dpi > 0) ? Screen.dpi : editorDpiForPreview;
#else
		float dpi = (Screen.dpi >0)? Screen.dpi : 160;
#endif

		switch( fitTo ){
			case mode.pixelsSpace:
				break;
			case mode.screenSpace:
				switch (fitToScreenSpace)
				{
				case sizes.width:
					targetScale = x / targetedSize.x;
					break;
				case sizes.height:
					targetScale = y / targetedSize.y;
					break;
				case sizes.diagonal:
					targetScale = Mathf.Sqrt( ( x*x + y*y ) / (targetedSize.x * targetedSize.x + targetedSize.y * targetedSize.y) );
					break;
				case sizes.lowerDifference:
					float deltaW = Mathf.Abs (targetedSize.x - x);
					float deltaH = Mathf.Abs (targetedSize.y - y);
					if (deltaW > deltaH)
						targetScale = y / targetedSize.y;
					else
						targetScale = x / targetedSize.x;
					break;
				case sizes.higherDifference:
					float deltaW1 = Mathf.Abs (targetedSize.x - x);
					float deltaH1 = Mathf.Abs (targetedSize.y - y);
					if (deltaW1 > deltaH1)
						targetScale = x / targetedSize.x;
					else
						targetScale = y / targetedSize.y;
					break;

				}
				break;
			case mode.inchesSpace:
				targetScale = dpi / targetedDpi;
				break;
		}

		targetScale *= scale;


		if( curveEnabled ){
			float inchesToPass = 2;
			switch( inchesAlong ){
				case inches.width:
					inchesToPass = x/dpi;
					break;
				case inches.height:
					inchesToPass = y/dpi;
					break;
				case inches.diagonal:
					inchesToPass = Mathf.Sqrt(x*x + y*y) / dpi;
					break;
			}
			targetScale *= curve.Evaluate( inchesToPass );
		}
		scale3f = new Vector3( targetScale, targetScale, targetScale );
	}


	void UpdateScale(){
		if( enabled )
			transform.localScale = scale3f;
	}

	public override void OnDestroy() {
		base.OnDestroy();
	}

}
}
