using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Text drawn with one Image child per character, centred on this object. Each character shows
/// the font sprite named after it; a character without one (a space) leaves a gap.
/// </summary>
public class TextComponent : MonoBehaviour {

	public Sprite[] font;
	public float spacing = 30f;

	public string text = "";

	public void setStringValue(string value) {
		text = value;

		// Letter objects are kept and reused, so only missing ones are created.
		for(int i = transform.childCount; i < text.Length; i ++)
		{
			GameObject letter = new GameObject();
			letter.AddComponent<Image>();
			letter.transform.SetParent(transform);
			letter.transform.localScale = new Vector3(1, 1, 1);
		}

		for(int i = 0; i < transform.childCount; i ++)
		{
			GameObject letter = transform.GetChild(i).gameObject;
			if(i >= text.Length)
			{
				letter.SetActive(false);
				continue;
			}
			letter.name = text[i].ToString();
			letter.SetActive(true);

			// For example 3 letters with a spacing of 30 sit at -30, 0 and 30.
			letter.transform.localPosition = new Vector3((i - (text.Length - 1) / 2f) * spacing, 0, 0);

			Sprite s = findSprite(letter.name);
			letter.GetComponent<Image>().sprite = s;
			letter.GetComponent<Image>().enabled = (s != null);
		}
	}

	public void setVisible(bool visible) {
		gameObject.SetActive(visible);
	}

	Sprite findSprite(string c) {
		for(int i = 0; i < font.Length; i ++)
		{
			if(font[i].name == c)return font[i];
		}
		return null;
	}
}
