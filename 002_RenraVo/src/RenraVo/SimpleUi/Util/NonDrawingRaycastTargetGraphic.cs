/*
 * A Graphic that takes UI raycasts yet draws nothing, as its mesh stays empty.
 */
namespace RenraVo.SimpleUi.Util {
	using UnityEngine.UI;
public class NonDrawingRaycastTargetGraphic : Graphic
{
	public override void SetMaterialDirty(){}
	
	public override void SetVerticesDirty(){}
	
	protected override void OnPopulateMesh(VertexHelper vh)
	{
		vh.Clear();
	}
}}
