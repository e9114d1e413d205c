/*
 * A panel tile image that, when clicked, tells the editor to select the tile named like this
 * object.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class EditorTile : MonoBehaviour, IPointerClickHandler, IPointerDownHandler {
    public void OnPointerDown(PointerEventData eventData) {
        
    }

    public void OnPointerClick(PointerEventData eventData) {
        GameController.instance.editor.selectTileFromPanel(gameObject.name);
    }
}
