using UnityEngine;

/// <summary>
/// Arcade style effects on the letters of the TextComponent beside it: letters pop in one after
/// the other, shrink away the same way, and can bob in a wave. Timers count frames.
/// </summary>
public class TextArcadeEffect : MonoBehaviour {

	float[] popScales = new float[] {0.3f, 0.6f, 0.9f, 1.2f, 1.35f, 1.3f, 1.2f, 1.1f, 1.0f};

	const int LETTER_DELAY = 2;
	const float WAVE_HEIGHT = 6f;

	bool appearing;
	int appearTimer;
	int disappearTimer;
	int waveTimer;

	// Update is called once per frame
	void Update () {
		if(appearTimer > 0) appearTimer++;
		if(disappearTimer > 0) disappearTimer++;
		if(waveTimer > 0) waveTimer++;

		updateLetters();
	}

	/// <summary>
	/// Restarts the pop in from the first letter, even while the text is already shown.
	/// </summary>
	public void appear() {
		appearing = true;
		appearTimer = 1;
		disappearTimer = 0;
		waveTimer = 0;
		updateLetters();
	}

	/// <summary>
	/// Ignored unless the text is shown, so calling it every frame does not restart the shrink.
	/// </summary>
	public void disappear() {
		if(!appearing)return;
		appearing = false;
		disappearTimer = 1;
	}

	public void startWave() {
		waveTimer = 1;
	}

	/// <summary>
	/// True from appear() until disappear().
	/// </summary>
	public bool isAppearing() {
		return appearing;
	}

	void updateLetters() {
		// Before the first appear() the letters are left as the TextComponent laid them out.
		if(appearTimer == 0 && disappearTimer == 0)return;

		for(int i = 0; i < transform.childCount; i ++)
		{
			Transform letter = transform.GetChild(i);

			float s;
			if(disappearTimer > 0)
			{
				// Each letter shrinks over 4 frames, one frame after the letter before it.
				s = Mathf.Clamp(1 - (disappearTimer - i) / 4f, 0, 1);
			}else{
				// Letter i starts popping LETTER_DELAY frames after letter i-1 and rests at 1.
				int k = appearTimer - 1 - i * LETTER_DELAY;
				if(k < 0) s = 0;
				else if(k < popScales.Length) s = popScales[k];
				else s = 1;
			}
			letter.localScale = new Vector3(s, s, s);

			float y = 0;
			if(waveTimer > 0)
			{
				y = Mathf.Sin((waveTimer - i * 3) / 4f) * WAVE_HEIGHT;
			}
			letter.localPosition = new Vector3(letter.localPosition.x, y, 0);
		}
	}
}
