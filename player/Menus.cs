// The menu scenes (studio intro, title screen, level select, the two endings) and the "sound
// manager" prefab, built in code with blank placeholders: only the objects and fields that the
// scenes' scripts use. UI objects are named as a user types them for `tap`.
using System.Linq;
using GAF.Core;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Menus.register sets static fields that the scene builders read: popup uses popupTile for every
/// frame piece, levelSelect hands smallCube and bigCube to LevelSelect, and text gives every
/// TextComponent the shared font array.
/// </summary>
public static class Menus {

	// In SoundManager.MUSIC order; the first is "intro", as Settings' music toggle asks for it.
	static readonly string[] MUSIC = { "intro", "main 1", "main 2", "boss", "win", "fail" };

	// Every sound name the scripts play.
	static readonly string[] SOUNDS = { "beep", "boss ending die", "boss explosion", "boss glass break", "boss glass hit",
		"breakable destroy", "breakable hit", "button", "cannon", "cannon enter", "drill hit", "drill target activate",
		"drill throw", "enemy hit", "explosion", "face plant", "fire cannon", "fire hit", "flap door", "flap door close",
		"footstep1", "footstep2", "gate activate", "gate appear", "gate appear_short", "impact1", "impact2", "jingle win",
		"level bounce", "level complete", "level reveal", "ralnozo sound", "reset data", "shape impact", "shard 2",
		"shard click", "shard trail", "spike 3d", "spike 3d in", "star collect", "star popup land", "swish with extra",
		"transition", "unfold 1 1", "unfold 1 2", "unfold 2 1", "unfold 2 2", "unfold 2 3", "warning" };

	// Prefabs the menus instantiate: PopupWindow's frame pieces and the level select's cubes.
	static GameObject popupTile, smallCube, bigCube;
	/// <summary>
	/// Holds one sprite per character of the register string, in string order: 26 letters, 10
	/// digits and 7 marks, 43 in all.
	/// </summary>
	static Sprite[] font;

	public static void register() {
		// The sound manager, the popup tile and the two level select cubes go through the callback
		// passed to EngineHost.build; the font and the scene registrations below run directly in
		// register.
		EngineHost.build(() => {
			EngineHost.registerPrefab(soundManager());
			// A bare root object with no components added here; registering it as a prefab lets
			// popup reuse the same reference for all corners, edges and edge pieces.
			popupTile = Build.child(null, "popup tile");
			EngineHost.registerPrefab(popupTile);
			// Each cube is an Image registered as a prefab; LevelSelect gets its looks from its
			// own smallCubesSprites and bigCubesSprites arrays, which levelSelect sets to 10
			// frames each.
			smallCube = prefab("small cube");
			bigCube = prefab("big cube");
		});
		font = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789?/!.-_'".Select(c => Build.sprite(c.ToString())).ToArray();

		// Each scene name is paired with the method that builds that scene's objects.
		EngineHost.registerScene("intro", intro);
		EngineHost.registerScene("title_screen", titleScreen);
		EngineHost.registerScene("level_select", levelSelect);
		EngineHost.registerScene("ending", ending);
		EngineHost.registerScene("ending_all_stars", endingAllStars);
	}

	static GameObject soundManager() {
		SoundManager sm = Build.child<SoundManager>(null, "sound manager");
		// Music clips are looked up as "music " plus the name, for example "main 2" gives "music
		// main 2"; sound effects use the bare name. Both arrays keep the order of MUSIC and
		// SOUNDS.
		sm.musicNames = MUSIC.Select(n => new SoundManager.SOUND { name = n, clip = Build.clip("music " + n) }).ToArray();
		sm.soundNames = SOUNDS.Select(n => new SoundManager.SOUND { name = n, clip = Build.clip(n) }).ToArray();
		return sm.gameObject;
	}

	static GameObject prefab(string name) {
		// Parented to nothing, so the image is a root object before it is registered.
		GameObject go = Build.image(null, name).gameObject;
		EngineHost.registerPrefab(go);
		return go;
	}

	// Studio intro: the clip plays with timed sounds; a tap (mousedown) or its end fades to the title.
	static void intro() {
		// Orthographic and without the AR components; only the level select passes true.
		camera(false);
		Transform canvas = Build.child(null, "canvas").transform;
		RalnozoIntro intro = Build.child<RalnozoIntro>(canvas, "ralnozo logo");
		intro.anim = intro.gameObject.AddComponent<GAFMovieClip>();
		// The clip's length in frames; intro.transition is built after the logo, so it is the
		// later sibling on the canvas.
		intro.anim.totalFrames = 330;
		intro.transition = transition(canvas);
	}

	static void titleScreen() {
		camera(false);
		// Only the title scene creates these root objects, with the components added and no fields
		// set.
		Build.child<AdsManager>(null, "ads manager");
		Build.child<CrossPromotion>(null, "cross promotion");
		Transform canvas = Build.child(null, "canvas").transform;
		TitleScreen title = Build.child<TitleScreen>(canvas, "title");
		title.anim = title.gameObject.AddComponent<GAFMovieClip>();
		title.anim.totalFrames = 120;
		title.playButton = button(canvas, "play button");
		title.settingsButton = button(canvas, "settings button");

		// The settings popup is stored as title.credits; Settings sits on the popup object itself,
		// so its buttons are children of that closed, inactive popup.
		title.credits = popup(canvas, "settings popup");
		Settings settings = title.credits.gameObject.AddComponent<Settings>();
		Transform t = settings.transform;
		settings.titleScreen = title;
		settings.closeButton = button(t, "close button");
		// Music and sfx are the only title buttons that get the alt sprite pair.
		settings.musicButton = button(t, "music button", true);
		settings.sfxButton = button(t, "sfx button", true);
		settings.resetDataButton = button(t, "reset data button");
		settings.ralnozoButton = button(t, "more games button");

		title.resetData = popup(canvas, "reset data popup");
		ResetDataPopup reset = title.resetData.gameObject.AddComponent<ResetDataPopup>();
		reset.titleScreen = title;
		reset.yesButton = button(reset.transform, "yes button");
		reset.noButton = button(reset.transform, "no button");

		// Only the play and settings buttons are passed, so only their images are listed in the
		// transition's uiElements.
		title.transition = transition(canvas, title.playButton, title.settingsButton);
	}

	static void levelSelect() {
		camera(true);
		Transform canvas = Build.child(null, "canvas").transform;
		LevelSelect ls = Build.child<LevelSelect>(canvas, "level select");
		ls.topHeader = Build.image(canvas, "top header").gameObject;
		ls.bottomHeader = Build.image(canvas, "bottom header").gameObject;
		// The level select's buttons are split between the two headers: the pack, account and back
		// buttons on the top, and the paging and select buttons on the bottom.
		Transform top = ls.topHeader.transform, bottom = ls.bottomHeader.transform;
		ls.backButton = button(top, "back button");
		// Achievements and select are the level select buttons that get alt sprites.
		ls.achievementsButton = button(top, "achievements button", true);
		ls.googlePlayButton = button(top, "sign in button");
		ls.AR_levelPackButton = button(top, "AR levels button");
		ls.normalLevelPackButton = button(top, "normal levels button");
		ls.leftButton = button(bottom, "left button");
		ls.rightButton = button(bottom, "right button");
		ls.selectButton = button(bottom, "select button", true);

		ls.levelScroller = Build.child<RectTransform>(canvas, "level scroller").gameObject;
		// The node template is made under the canvas itself and left inactive; the field name is
		// kept as LevelSelect declares it.
		ls.levelNode_pef = levelNode(canvas);
		ls.smallCube_pref = smallCube;
		ls.bigCube_pref = bigCube;
		ls.smallCubesSprites = Build.sprites("small cube", 10);
		ls.bigCubesSprites = Build.sprites("big cube", 10);

		ls.levelName = text(canvas, "level name");
		ls.levelName.gameObject.AddComponent<TextArcadeEffect>();

		// The star flies from here to the finished level's node; it has no look until it travels.
		ls.travellingStar = Build.image(canvas, "travelling star").gameObject;
		// Build.image gives it a sprite, which is cleared here.
		ls.travellingStar.GetComponent<Image>().sprite = null;
		ls.travellingStar.transform.localPosition = new Vector3(0, -400, 0);
		ls.starRotatingSprites = Build.sprites("star rotating", 8);
		ls.starLandingSprites = Build.sprites("star landing", 6);
		ls.revealSprites = Build.sprites("reveal", 10);

		ls.watchAdSpriteUp = Build.sprite("watch ad");
		ls.watchAdSpriteDown = Build.sprite("watch ad down");
		ls.watchAdGreyedSpriteUp = Build.sprite("watch ad greyed");
		ls.watchAdGreyedSpriteDown = Build.sprite("watch ad greyed down");
		ls.unlockSpriteUp = Build.sprite("unlock");
		ls.unlockSpriteDown = Build.sprite("unlock down");
		ls.unlockGreyedSpriteUp = Build.sprite("unlock greyed");
		ls.unlockGreyedSpriteDown = Build.sprite("unlock greyed down");

		// AR is never supported here: the AR popup only answers isOpen().
		GameObject arPopup = Build.child(canvas, "AR popup");
		arPopup.SetActive(false);
		ls.ARPopup = arPopup.AddComponent<PopupWindow>();
		// Unlike the AR popup, this one is built through popup, so it has an overlay, a center and
		// frame tiles, plus a close button inside it.
		ls.unlockUnavailablePopup = popup(canvas, "unlock unavailable popup");
		ls.unlockUnavailableCloseButton = button(ls.unlockUnavailablePopup.transform, "close button");

		// Four buttons fade with the logo here: left, right, select and back.
		ls.transition = transition(canvas, ls.leftButton, ls.rightButton, ls.selectButton, ls.backButton);
	}

	// The template LevelSelect copies for every level: inactive, as the copies are activated.
	static GameObject levelNode(Transform canvas) {
		GameObject node = Build.child<RectTransform>(canvas, "level node").gameObject;
		node.SetActive(false);
		// Only the "level img" child takes presses; tick, star and reveal are plain images.
		Build.child<Image>(node.transform, "level img").gameObject.AddComponent<SimpleButton>();
		Build.image(node.transform, "tick");
		// The star sits 100 units above the node's centre; the reveal image starts inactive.
		Build.image(node.transform, "star").transform.localPosition = new Vector3(0, 100, 0);
		Build.image(node.transform, "reveal").gameObject.SetActive(false);
		return node;
	}

	// The main ending: sounds over the clip, then the star count-up.
	static void ending() {
		camera(false);
		Transform canvas = Build.child(null, "canvas").transform;
		Ending end = Build.child<Ending>(canvas, "ending");
		// No frame count is set for anim1 here, while endingAllStars sets 600 on anim2; each scene
		// fills only one of the two clip fields.
		end.anim1 = end.gameObject.AddComponent<GAFMovieClip>();
		end.star = Build.image(canvas, "star").gameObject;
		end.star.SetActive(false);
		end.starFrames = Build.sprites("star", 8);
		// The "of 30" image, the question mark and the star all start inactive, as does the star
		// magic clip below.
		end.img30 = Build.image(canvas, "of 30").gameObject;
		end.img30.SetActive(false);
		end.questionMark = Build.image(canvas, "question mark").gameObject;
		end.questionMark.SetActive(false);
		end.starCounter = text(canvas, "star counter");
		end.starMagicAnim = Build.child<GAFMovieClip>(canvas, "star magic");
		end.starMagicAnim.gameObject.SetActive(false);
		end.transition = transition(canvas);
	}

	static void endingAllStars() {
		camera(false);
		Transform canvas = Build.child(null, "canvas").transform;
		Ending end = Build.child<Ending>(canvas, "ending all stars");
		end.anim2 = end.gameObject.AddComponent<GAFMovieClip>();
		end.anim2.totalFrames = 600;
		end.transition = transition(canvas);
	}

	// Camera.main; the level select turns the AR camera parts off.
	static void camera(bool ar) {
		// No position is set, so the camera stays at the origin.
		GameObject go = Build.child(null, "main camera");
		go.tag = "MainCamera";
		go.AddComponent<Camera>().orthographic = true;
		if(ar) {
			go.AddComponent<UnityEngine.XR.iOS.UnityARVideo>();
			go.AddComponent<UnityARCameraNearFar>();
		}
	}

	// The full-screen fade with its logo clip and loading animation; uiElements fade with the logo.
	static TransitionController transition(Transform canvas, params SimpleButton[] uiElements) {
		// Every menu scene calls this after its other canvas children, so the fade is their last
		// sibling.
		Image image = Build.image(canvas, "transition");
		TransitionController t = image.gameObject.AddComponent<TransitionController>();
		t.anim = Build.child<GAFMovieClip>(t.transform, "logo");
		// 97 frames here.
		t.anim.totalFrames = 97;
		// With no buttons passed, as in the intro and both endings, uiElements is an empty array.
		t.uiElements = uiElements.Select(b => b.GetComponent<Image>()).ToArray();
		t.loadingAnim = Build.image(t.transform, "loading").gameObject;
		t.loadingAnim.SetActive(false);
		t.loadingSprites = Build.sprites("loading", 4);
		return t;
	}

	// A button whose look follows its state: up/down, and alt (the disabled look) when asked.
	static SimpleButton button(Transform parent, string name, bool alt = false) {
		Image image = Build.image(parent, name);
		SimpleButton b = image.gameObject.AddComponent<SimpleButton>();
		b.upSprite = image.sprite;
		// The down look is the name plus " down", so "play button" uses "play button down"; alt
		// adds "play button alt" and "play button alt down".
		b.downSprite = Build.sprite(name + " down");
		if(alt) {
			b.altUpSprite = Build.sprite(name + " alt");
			b.altDownSprite = Build.sprite(name + " alt down");
		}
		return b;
	}

	static TextComponent text(Transform parent, string name) {
		// A RectTransform child carrying the TextComponent; every text shares the same font array.
		TextComponent t = Build.child<RectTransform>(parent, name).gameObject.AddComponent<TextComponent>();
		t.font = font;
		return t;
	}

	// A closed popup: PopupWindow frames its center with copies of the tile when it first opens.
	static PopupWindow popup(Transform canvas, string name) {
		// The overlay is made as a separate inactive sibling before the popup, not as its child.
		GameObject overlay = Build.image(canvas, name + " overlay").gameObject;
		overlay.SetActive(false);
		GameObject go = Build.child<RectTransform>(canvas, name).gameObject;
		go.SetActive(false);
		PopupWindow p = go.AddComponent<PopupWindow>();
		p.overlay = overlay;
		p.center = Build.image(go.transform, "center").gameObject;
		// The center image is scaled 6 by 6.
		p.center.transform.localScale = new Vector3(6, 6, 1);
		p.TL_pref = p.TR_pref = p.BL_pref = p.BR_pref = popupTile;
		p.T_nextToCorner_pref = p.B_nextToCorner_pref = p.L_nextToCorner_pref = p.R_nextToCorner_pref = popupTile;
		// Each edge gets a new four-element array holding the same tile four times.
		p.T_pref = p.B_pref = p.L_pref = p.R_pref = new[] { popupTile, popupTile, popupTile, popupTile };
		return p;
	}
}
