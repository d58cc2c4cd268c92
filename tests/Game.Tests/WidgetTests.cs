/*
 * Checks menu and HUD widgets in isolation. Each test builds a minimal object hierarchy by hand,
 * drives it with EngineLoop frames, scripted button presses or direct StepUpdate calls, and
 * asserts on labels, colors, alpha, sprites and callbacks. Several objects are created inactive so
 * their fields are wired before the components first enable. The constructor resets EngineLoop,
 * and xUnit builds a new instance per test, so no objects or input leak between tests.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class WidgetTests
{
	public WidgetTests() { EngineLoop.Reset(); }

	static T Add<T>(string name, Component parent = null) where T : Component
	{
		var go = new GameObject(name);
		// Passing false keeps the child's local transform instead of its world position.
		if (parent != null) go.transform.SetParent(parent.transform, false);
		return go.AddComponent<T>();
	}

	static LocalizedText Label(string name, Component parent = null)
	{
		return Add<Text>(name, parent).gameObject.AddComponent<LocalizedText>();
	}

	static void Frames(int n) { for (int i = 0; i < n; i++) EngineLoop.Frame(); }

	/// <summary>
	/// Releases for one frame and then presses for one, so each call makes a fresh press edge even
	/// if the button was already held.
	/// </summary>
	static void Press(string button) { Input.SetButton(button, false); EngineLoop.Frame(); Input.SetButton(button, true); EngineLoop.Frame(); }

	static PlayerListItem Item(string name, Component parent = null)
	{
		var item = Add<PlayerListItem>(name, parent);
		// The item needs an ExtendedButton on its own object; tests reach it through buttonComp.
		item.gameObject.AddComponent<ExtendedButton>();
		item.playerName = Add<Text>("Name", item);
		item.kitNumber = Add<Text>("Kit", item);
		item.subMarker = Add<CanvasGroup>("Sub", item);
		item.injuredMarker = Add<CanvasGroup>("Injured", item);
		return item;
	}

	[Fact]
	public void ReadyButtonCountsDownThreeTwoOneAndCallsBackOnce()
	{
		var go = new GameObject("Ready");
		// Inactive until both labels are assigned, so the button sees them when it is enabled.
		go.SetActive(false);
		var button = go.AddComponent<ReadyButton>();
		button.label = Add<Text>("Label", button);
		button.countDownLabel = Add<Text>("Count", button);
		go.SetActive(true);
		button.OnSubmit(null);
		Assert.True(button.ready);
		int calls = 0;
		var shown = new List<string>();
		// The loop below runs in real time with a 5 s cap, recording the label only when it
		// changes, so each digit appears once.
		button.StartCountDown(3f, () => calls++);
		var clock = Stopwatch.StartNew();
		while (calls == 0 && clock.Elapsed.TotalSeconds < 5)
		{
			if (shown.Count == 0 || shown[shown.Count - 1] != button.countDownLabel.text) shown.Add(button.countDownLabel.text);
			EngineLoop.Frame();
			Thread.Sleep(5);
		}
		// Extra frames after the callback would catch a second call.
		Frames(10);
		Assert.Equal(new[] { "3", "2", "1" }, shown.GetRange(0, 3));
		Assert.Equal(1, calls);
		Assert.False(button.counting);
	}

	[Fact]
	public void NavButtonShortcutRunsOnlyForTheAllowedPlayerAndNotWhileLocked()
	{
		Add<UInput>("Input");
		var nav = Add<NavButton>("Nav");
		var target = nav.gameObject.AddComponent<KOCursorTarget>();
		nav.icon = nav.gameObject.AddComponent<Image>();
		nav.label = Label("Label", nav);
		nav.label.textComponent = nav.label.GetComponent<Text>();
		nav.Init(NavButtonType.Primary, new NavButtonData { button = nav, shortcut = InputActions.Primary });
		var by = new List<InputSource>();
		nav.Set("Play", p => by.Add(p));
		// Only Player2 may use this target, so the Player1 press below must not call back.
		target.allowed = InputSource.Player2;

		Press("P1_Primary");
		nav.StepUpdate();
		Press("P2_Primary");
		nav.StepUpdate();
		Assert.Equal(new[] { InputSource.Player2 }, by);
		// Set also writes the label text.
		Assert.Equal("Play", nav.label.textComponent.text);

		// A locked button ignores the shortcut even from the allowed player.
		nav.locked = true;
		Press("P2_Primary");
		nav.StepUpdate();
		Assert.Single(by);
	}

	[Fact]
	public void ModalTargetKeepsTheCursorOnItsChildUntilCancelAndValidatesOnTheSecondSubmit()
	{
		Add<UInput>("Input");
		var modal = Add<ModalTarget>("Modal");
		var child = Add<KOCursorTarget>("Child", modal);
		var cursor = Add<KOCursor>("Cursor");
		cursor.input = UInput._.GetMenuController(0);
		int validated = 0, canceled = 0;
		modal.onValidated = m => validated++;
		modal.onCanceled = m => canceled++;
		EngineLoop.Frame();
		cursor.Select(modal);
		// The first submit focuses the modal and moves the cursor onto its child.
		cursor.Submit();
		Assert.True(modal.focused);
		Assert.Same(child, cursor.target);

		Frames(10);
		// Cancel unfocuses the modal, counts one cancel and puts the cursor back on the modal
		// itself.
		Press("P1_Cancel");
		modal.StepUpdate();
		Assert.False(modal.focused);
		Assert.Equal(1, canceled);
		Assert.Same(modal, cursor.target);

		// After this submit refocuses the modal, a Submit press validates it rather than
		// refocusing.
		cursor.Submit();
		Frames(10);
		Press("P1_Submit");
		modal.StepUpdate();
		Assert.False(modal.focused);
		Assert.Equal(1, validated);
	}

	[Fact]
	public void ModalWindowMovesItsCursorAmongItsChildrenAndClosesOnCancel()
	{
		Add<UInput>("Input");
		var window = Add<ModalWindow>("Window");
		var first = Add<ExtendedButton>("First", window);
		var second = Add<ExtendedButton>("Second", window);
		first.gameObject.AddComponent<KOCursorTarget>();
		second.gameObject.AddComponent<KOCursorTarget>();
		// Placed one unit below the first button, so Down moves the cursor from first to second.
		second.transform.localPosition = new Vector3(0, -1, 0);
		int clicks = 0, canceled = 0;
		second.onClick.AddListener(() => clicks++);
		window.onCanceled = w => canceled++;
		var cursor = Add<KOCursor>("Cursor");
		cursor.input = UInput._.GetMenuController(0);
		EngineLoop.Frame();

		cursor.Select(window);
		cursor.Submit();
		Assert.True(window.focused);
		Assert.Equal(first.gameObject, cursor.target.gameObject);
		Frames(10);
		Press("P1_Down");
		window.StepUpdate();
		Assert.Equal(second.gameObject, cursor.target.gameObject);
		Frames(10);
		Press("P1_Submit");
		window.StepUpdate();
		Assert.Equal(1, clicks);
		// Clicking a child keeps the window focused; only Cancel closes it.
		Assert.True(window.focused);

		Press("P1_Cancel");
		window.StepUpdate();
		Assert.False(window.focused);
		Assert.Equal(1, canceled);
		Assert.Equal(window, cursor.target);
	}

	[Fact]
	public void PlayerListFillTrimsFiveItemsToThreeAndCallsBack()
	{
		var list = Add<PlayerList>("List");
		list.playerButtonPrefab = Item("Prefab");
		PlayerListItem picked = null;
		// Item i shows default random data i, so item 4's name matches GetDefaultRandomData(4).
		list.Fill(5, item => picked = item, false, true);
		Assert.Equal(5, list.GetComponentsInChildren<PlayerListItem>(true).Length);
		Assert.Equal(PlayerData.GetDefaultRandomData(4).fullName, list[4].playerName.text);

		list.Fill(3);
		// Removal of the two surplus items finishes only after a frame, so the count is checked
		// after it.
		EngineLoop.Frame();
		Assert.Equal(3, list.GetComponentsInChildren<PlayerListItem>(true).Length);
		list[2].buttonComp.OnSubmit(null);
		// The callback from the first Fill still applies after the second Fill.
		Assert.Equal(list[2], picked);
	}

	[Fact]
	public void PlayerListItemShowsItsDataAndSwitchSwapsPlayersKeepingThePitchMarker()
	{
		var left = Item("Left");
		var right = Item("Right");
		var pos = Add<PitchPosition>("Pos");
		pos.numberLabel = Add<Text>("Number", pos);
		PlayerData a = PlayerData.GetDefaultRandomData(0), b = PlayerData.GetDefaultRandomData(6);
		// Slot 0's kit number 1 shows on the pitch marker. The bool sets the sub marker's alpha:
		// false gives 0 and true gives 1.
		left.SetData(a, false, pos);
		right.SetData(b, true, null);
		Assert.Equal(a.fullName, left.playerName.text);
		Assert.Equal("1", pos.numberLabel.text);
		Assert.True(left.isOnPitch);
		Assert.Equal((0f, 1f), (left.subMarker.alpha, right.subMarker.alpha));

		// The players' data trade places while the pitch marker stays with the left item and now
		// shows 7, slot 6's kit number.
		PlayerListItem.Switch(left, right);
		Assert.Equal(b.fullName, left.playerName.text);
		Assert.Equal("7", left.kitNumber.text);
		Assert.Equal("7", pos.numberLabel.text);
		Assert.Equal("1", right.kitNumber.text);

		left.selected = true;
		EngineLoop.Frame();
		// A selected item draws its kit number in the button's locked normal color.
		Assert.Equal(left.buttonComp.lockedLabelColors.normalColor, left.kitNumber.color);
	}

	[Fact]
	public void PlayerStatGraphBuildsItsBarsAndShowsAPlayersStats()
	{
		var bar = Add<PlayerStatBarMini>("BarPrefab");
		bar.label = Add<Text>("Label", bar);
		bar.bar = Add<Image>("Bar", bar);
		bar.bar.gameObject.AddComponent<Slider>();
		bar.tip = Add<Image>("Tip", bar);
		var go = new GameObject("Graph");
		// Inactive until barPrefab and barsCount are set, so the six bars are built from them.
		go.SetActive(false);
		var graph = go.AddComponent<PlayerStatGraph>();
		graph.barPrefab = bar;
		graph.barsCount = 6;
		graph.playerLabel = Item("Player");
		go.SetActive(true);
		EngineLoop.Frame();
		var bars = graph.GetComponentsInChildren<PlayerStatBar>(true);
		Assert.Equal(6, bars.Length);
		// Before any player is set, each bar label shows a placeholder dot.
		Assert.Equal(".", bars[0].label.text);

		PlayerData data = PlayerData.GetDefaultRandomData(3);
		graph.SetForPlayer(data, false);
		for (int i = 0; i < 6; i++)
		{
			float v = data.stats[i].value;
			Assert.Equal(data.stats[i].title, bars[i].name);
			// Stat values are rounded into three steps: below 0.33 gives 0, below 0.66 gives 0.5,
			// otherwise 1. For example, 0.5 shows as 0.5.
			Assert.Equal(v < 0.33f ? 0f : v < 0.66f ? 0.5f : 1f, bars[i].bar.GetComponent<Slider>().value);
			Assert.Equal(Color.white, bars[i].bar.color);
		}
		Assert.Equal(data.fullName, graph.playerLabel.playerName.text);

		// A copy of a built graph, as from a prefab, rebuilds its bars and fills the new ones.
		var copy = Object.Instantiate(graph);
		EngineLoop.Frame();
		copy.SetForPlayer(data, false);
		bars = copy.GetComponentsInChildren<PlayerStatBar>(true);
		Assert.Equal(6, bars.Length);
		Assert.Equal(data.stats[5].title, bars[5].name);
	}

	[Fact]
	public void OptionItemSwitchesLoadsAppliesAndItsHintOpensTheDialogBox()
	{
		var dialog = Add<DialogBox>("Dialog");
		dialog.content = Label("Content", dialog);
		var row = Add<OptionItem>("Row");
		row.label = Label("Label", row);
		row.switcher = Add<Switcher>("Switcher", row);
		row.switcher.valueLabel = Label("Value", row.switcher);
		row.hint = Add<OptionHint>("Hint", row);
		int applied = -1;
		var changes = new List<int>();
		// Index 1 starts on Normal, the load callback returns 2, and the apply callback receives
		// the chosen index.
		row.Set("Difficulty", new[] { "Easy", "Normal", "Hard" }, false, 1, "DifficultyHint", changes.Add, () => 2, v => applied = v);
		Assert.Equal("Normal", row.switcher.valueLabel.text);
		row.Load();
		Assert.Equal("Hard", row.switcher.valueLabel.text);
		// Stepping forward from Hard, the last of three options, wraps to index 0, so both the
		// change list and the applied value are 0.
		row.switcher.Step(1);
		row.Apply();
		Assert.Equal(new[] { 0 }, changes);
		Assert.Equal(0, applied);

		Assert.False(dialog.gameObject.activeSelf);
		// The hint's button is wired to ShowHint by hand; the dialog must open as a simple box
		// showing the hint key.
		row.hint.buttonComp.onClick.AddListener(row.hint.ShowHint);
		row.hint.buttonComp.OnSubmit(null);
		Assert.True(dialog.gameObject.activeSelf);
		Assert.Equal("DifficultyHint", dialog.content.text);
		Assert.Equal(DialogBox.BoxType.Simple, dialog.boxType);
	}

	[Fact]
	public void SaveIconFadesInOnTheFirstShowAndOutOnlyAfterTheMatchingHide()
	{
		var go = new GameObject("SaveIcon");
		go.SetActive(false);
		var icon = go.AddComponent<SaveIcon>();
		icon.canvasGroup = go.GetComponent<CanvasGroup>();
		icon.spinningBall = Add<AnimatedImage>("Ball", icon);
		icon.spinningCircle = Add<SpinningCircle>("Circle", icon);
		go.SetActive(true);
		Assert.Equal(0f, icon.canvasGroup.alpha);

		SaveIcon.Show();
		// Shows are counted, so two Shows need two Hides before the icon fades.
		SaveIcon.Show();
		Frames(30);
		Assert.Equal(1f, icon.canvasGroup.alpha);
		// The circle spins while the icon is shown.
		Assert.NotEqual(0f, icon.spinningCircle.transform.localRotation.z);
		SaveIcon.Hide();
		Frames(30);
		Assert.Equal(1f, icon.canvasGroup.alpha);
		SaveIcon.Hide();
		Frames(30);
		Assert.Equal(0f, icon.canvasGroup.alpha);
		// After the last Hide's fade reaches 0, the object is deactivated.
		Assert.False(go.activeSelf);

		// A Show during the fade-out of the last Hide fades back in and stays.
		SaveIcon.Show();
		Frames(30);
		SaveIcon.Hide();
		// Five frames into the fade-out, a new Show reverses it.
		Frames(5);
		SaveIcon.Show();
		Frames(30);
		Assert.True(go.activeSelf);
		Assert.Equal(1f, icon.canvasGroup.alpha);
	}

	[Fact]
	public void OverlayStartsHiddenAndFadesIn()
	{
		var go = new GameObject("Overlay");
		go.SetActive(false);
		var overlay = go.AddComponent<OverlayBehaviour>();
		overlay.canvasGroup = go.AddComponent<CanvasGroup>();
		go.SetActive(true);
		Assert.Equal(0f, overlay.canvasGroup.alpha);
		overlay.Show();
		Frames(10);
		// Ten frames into the fade, alpha must be partway, and full after 25.
		Assert.InRange(overlay.canvasGroup.alpha, 0.1f, 0.9f);
		Frames(15);
		Assert.Equal(1f, overlay.canvasGroup.alpha);
		Assert.True(overlay.shown);

		// Without a canvas group the overlay starts inactive, and Show activates it directly.
		var bare = Add<OverlayBehaviour>("Bare");
		Assert.False(bare.gameObject.activeSelf);
		bare.Show();
		Assert.True(bare.gameObject.activeSelf);
	}

	[Fact]
	public void AnimatedImageStepsThroughAFourFrameSheetAtItsSpeed()
	{
		var image = Add<Image>("Ball");
		var anim = image.gameObject.AddComponent<AnimatedImage>();
		// A 64 by 16 sheet split into four columns gives 16-pixel cells.
		anim.SetAnimationSheet(new Texture2D(64, 16, TextureFormat.RGBA32, false, false), 4, 1, 15f);
		anim.Play();
		var xs = new List<float>();
		for (int n = 1; n <= 18; n++)
		{
			EngineLoop.Frame();
			// Sampling every fourth frame starting at frame 2 must land on successive cells,
			// wrapping after the fourth: x goes 0, 16, 32, 48, 0.
			if (n % 4 == 2) xs.Add(image.sprite.rect.x);
		}
		Assert.Equal(new[] { 0f, 16f, 32f, 48f, 0f }, xs);
		anim.Stop();
		Frames(8);
		// Stop returns to the first cell.
		Assert.Equal(0f, image.sprite.rect.x);

		var sliced = new Texture2D(32, 16, TextureFormat.RGBA32, false, false);
		// Three 8-pixel sprites are registered under one resource name for the sprite-sheet path.
		for (int i = 0; i < 3; i++) Resources.Add("Spinner", Sprite.Create(sliced, new Rect(i * 8, 0, 8, 16), new Vector2(0.5f, 0.5f)));
		anim.SetAnimationSpriteSheet("Spinner", 2);
		anim.Play();
		Frames(6);
		Assert.Equal(8f, image.sprite.rect.x);
		Frames(4);
		Assert.Equal(0f, image.sprite.rect.x);
	}

	[Fact]
	public void AnimatedSpriteCutsItsSheetFromTheTopLeft()
	{
		var sprite = Add<SpriteRenderer>("Sprite");
		var anim = sprite.gameObject.AddComponent<AnimatedSprite>();
		anim.sheet = new Texture2D(32, 32, TextureFormat.RGBA32, false, false);
		// A 32 by 32 sheet in two by two gives 16-pixel cells.
		anim.cols = anim.rows = 2;
		anim.speed = 30f;
		var cells = new List<Rect>();
		for (int n = 1; n <= 8; n++)
		{
			EngineLoop.Frame();
			if (n % 2 == 1) cells.Add(sprite.sprite.rect);
		}
		Assert.Equal(new[] { 0f, 16f, 0f, 16f }, cells.ConvertAll(r => r.x));
		// Cells go left to right from the top row. Texture y starts at the bottom, so the top row
		// has y = 16: the order is (0,16), (16,16), (0,0), (16,0).
		Assert.Equal(new[] { 16f, 16f, 0f, 0f }, cells.ConvertAll(r => r.y));
	}

	[Fact]
	public void AnimatedAtlasTextureOffsetsItsMaterialFrameByFrame()
	{
		var go = new GameObject("Atlas");
		go.SetActive(false);
		go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Unlit/Texture"));
		var atlas = go.AddComponent<AnimatedAtlasTexture>();
		atlas.framesPerSecond = 50;
		atlas.playOnEnable = true;
		// A new material instance means the atlas animates its own copy, not the shared material.
		atlas.useNewMaterialInstance = true;
		go.SetActive(true);
		// The expected scale is one cell of a four-column, two-row grid.
		Assert.Equal(new Vector2(0.25f, 0.5f), atlas.material.mainTextureScale);

		var renderer = go.GetComponent<MeshRenderer>();
		List<float> Columns(System.Func<List<float>, bool> more)
		{
			var xs = new List<float>();
			var clock = Stopwatch.StartNew();
			// Steps in real time, recording only distinct x offsets, with a 2 s cap so a stalled
			// animation ends.
			while (more(xs) && clock.Elapsed.TotalSeconds < 2)
			{
				atlas.StepUpdate();
				float x = atlas.material.mainTextureOffset.x;
				if (xs.Count == 0 || xs[xs.Count - 1] != x) xs.Add(x);
				Thread.Sleep(1);
			}
			return xs;
		}
		Assert.Equal(new[] { 0f, 0.25f, 0.5f, 0.75f, 0f }, Columns(xs => xs.Count < 5));

		atlas.playOnce = atlas.disableUponCompletion = true;
		atlas.Play(1);
		// With playOnce the row plays once, and disableUponCompletion then turns the renderer off.
		Assert.Equal(new[] { 0f, 0.25f, 0.5f, 0.75f }, Columns(xs => renderer.enabled));
		Assert.False(renderer.enabled);

		// Back to a shared material: the copy is freed and the shared one outlives the object.
		Material instance = atlas.material, shared = new Material(Shader.Find("Unlit/Texture"));
		atlas.ChangeMaterial(shared);
		Assert.Same(shared, atlas.material);
		Object.Destroy(go);
		EngineLoop.Frame();
		// Unity's overloaded == reports a destroyed object as null: the instance copy is freed,
		// and the shared material is not.
		Assert.True(instance == null);
		Assert.False(shared == null);
	}

	[Fact]
	public void RecordIconKeepsOneInstanceAndShowsThroughTheFastHud()
	{
		var hud = Add<FastHud>("FastHud");
		var icon = Add<RecordIcon>("Rec");
		var copy = Add<RecordIcon>("Rec2");
		EngineLoop.Frame();
		// A second RecordIcon destroys itself within a frame, leaving the first as RecordIcon._.
		Assert.True(copy == null);
		Assert.Equal(icon, RecordIcon._);
		RecordIcon._.Show();
		// Show and Hide only take effect through the FastHud's flag.
		Assert.True(hud.recordIconShown);
		RecordIcon._.Hide();
		Assert.False(hud.recordIconShown);
	}

	[Fact]
	public void LagTestSquareIsWhiteWhileTheScriptedButtonIsHeld()
	{
		// The object name LagTester is how this square is found.
		var square = Add<Image>("LagTester");
		Add<LagTest>("LagTest");
		string script = Path.GetTempFileName();
		// The script sets a value on frame 2 and another on frame 4; the square is expected white
		// only on frames 2 and 3.
		File.WriteAllText(script, "2 C0B0=1\n4 C0B0=0\n");
		Input.LoadScript(script);
		var colors = new List<Color>();
		for (int i = 0; i < 4; i++)
		{
			EngineLoop.Frame();
			colors.Add(square.color);
		}
		// The temp script is deleted before asserting so a failure does not leave it behind.
		File.Delete(script);
		Assert.Equal(new[] { Color.black, Color.white, Color.white, Color.black }, colors);
	}
}
