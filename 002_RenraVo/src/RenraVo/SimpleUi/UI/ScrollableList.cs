/*
 * Builds a grid once at Start: it instantiates itemCount copies of itemPrefab as children, sets
 * its own height to fit all rows, and places each item by offsets. Columns split the list width
 * evenly and rows keep the prefab's aspect ratio.
 */
#pragma warning disable 0618 //obsoleteness warnings

using RenraVo.SimpleUi.UI;
using UnityEngine;

namespace RenraVo.SimpleUi.UI {
[System.Obsolete("Use ListUiFactoryV2 instead", true)]
public class ScrollableList : MonoBehaviour {
	public GameObject itemPrefab;
	public int itemCount;
	public int columnCount;
	
	private void Start() {
		
		RectTransform prefabRt = itemPrefab.GetComponent<RectTransform>();
		RectTransform rt = this.gameObject.GetComponent<RectTransform>();
		
		float columnWidth = rt.rect.width/columnCount;
		
		float ratio = columnWidth/prefabRt.rect.width;
		float rowHeight = prefabRt.rect.height*ratio;
		
		// Rows round up, so 7 items in 3 columns give 3 rows; columnCount must be above zero.
		int rowCount = itemCount/columnCount;
		if ((itemCount%columnCount) > 0) {
			rowCount++;
		}
		
		float listHeight = rowHeight*rowCount;
		
		rt.offsetMin = new Vector2(rt.offsetMin.x, -listHeight/2);
		rt.offsetMax = new Vector2(rt.offsetMax.x, listHeight/2);
		
		
		int currentRow = 0;
		for (int i=0; i<itemCount; i++) {
			
			// currentRow is 1 for the first row, so each item's bottom edge lands one rowHeight
			// below its row's top.
			if ((i%columnCount) == 0) {
				currentRow++;
			}
			
			GameObject item = GameObject.Instantiate(itemPrefab);
			item.name = this.gameObject.name + " item at ("+i+","+currentRow+")";
			item.transform.parent = this.gameObject.transform;
			
			RectTransform irt = item.GetComponent<RectTransform>();
			
			float left = -rt.rect.width/2 + columnWidth *(i%columnCount);
			float top = rt.rect.height/2 - rowHeight * currentRow;
			irt.offsetMin = new Vector2(left, top);
			
			left = irt.offsetMin.x + columnWidth;
			top = irt.offsetMin.y + rowHeight;
			irt.offsetMax = new Vector2(left, top);
			
		}
		
	}
}
}
