/*
 * Shows this sprite only while the level editor is on, checked every physics step.
 */
using UnityEngine;
public class EditorStartObject : MonoBehaviour
{
    public GameObject refObject;

    SpriteRenderer sr;
    void Start()
    {
        sr = GetComponent<SpriteRenderer>();
    }

    void FixedUpdate()
    {
        if(EditorController.editorMode) {
            sr.enabled = true;
        }
        else
            sr.enabled = false;
    }
}
