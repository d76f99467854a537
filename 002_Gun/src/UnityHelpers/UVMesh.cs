/*
 * Holds mesh, text asset and frame references; it defines no behaviour.
 */
using UnityEngine;


namespace UnityHelpers
{
	[ExecuteInEditMode]
	public class UVMesh : MonoBehaviour {

		public Mesh sourceMesh;
		public Mesh originalMesh;
		public TextAsset text;
		public string frame;
	}
}
