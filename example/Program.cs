// The host's part, as Unity and the scene file would do it: builds the scene in code, then reads one command a line,
// runs frames and prints one status line after each.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Build first wipes the engine's objects, timers, routines and keys, so each call starts an empty
/// world; Status reads that world back as one line.
/// </summary>
public static class Scene {

	/// <summary>
	/// Build makes the mask _CheckLayer from it, 1 &lt;&lt; 8 = 256, which covers the cells and the
	/// knight put on this layer.
	/// </summary>
	public const int CellLayer = 8;

	/// <summary>
	/// The parent is set first because a parent change keeps localPosition; the position given is
	/// then relative to the parent, or the world position when parent is null.
	/// </summary>
	static GameObject Make(string name, Transform parent, Vector3 position) {
		var g = new GameObject(name);
		g.transform.parent = parent;
		g.transform.localPosition = position;
		return g;
	}

	// A piece: a root with a BlockController and a cell at each (x, z) given; each shape has a cell at (0, 0).
	static GameObject Piece(Transform parent, params float[] cells) {
		var piece = Make("Piece", parent, new Vector3(0, 0));
		piece.AddComponent<BlockController>();
		// cells is read in (x, z) pairs and needs an even count: 0, 0, 1, 0, 2, 0 makes three
		// cells in a row at x = 0, 1 and 2.
		for (int i = 0; i < cells.Length; i += 2) {
			var cell = Make("Cell", piece.transform, new Vector3(cells[i], 0, cells[i + 1]));
			cell.layer = CellLayer;
			cell.AddComponent<Block>();
			cell.AddComponent<Collider>();
			cell.AddComponent<Renderer>();
		}
		return piece;
	}

	static UILabel Label(string name) {
		return new GameObject(name).AddComponent<UILabel>();
	}

	public static GameController Build() {
		Engine.Clear();
		// Templates, as prefabs: never active in the hierarchy.
		var prefabs = new GameObject("Prefabs");
		// Under this inactive root, no template shows in FindObjectsOfType or gets Awake or Start;
		// a copy made at root level comes out active, as its own flag is on.
		prefabs.SetActive(false);

		var game = new GameObject("GameController");
		game.AddComponent<AudioSource>();
		var gc = game.AddComponent<GameController>();
		gc._BlockControllers = new List<GameObject> { Piece(prefabs.transform, 0, 0, 1, 0, 2, 0), Piece(prefabs.transform, 0, 0, 0, 1, 1, 0) };
		// Four cells, each two units out from the centre on one axis; the tests find these four
		// placed once a round starts.
		gc.Blocks = Piece(prefabs.transform, 0, 2, 2, 0, -2, 0, 0, -2);
		gc._Explosion = Make("Explosion", prefabs.transform, new Vector3(0, 0));
		gc._CheckLayer = 1 << CellLayer;
		gc._MenuScoreText = Label("MenuScore");
		gc._GameScoreText = Label("GameScore");
		gc._GameOverText = Label("GameOverScore");
		gc._GameOver = new GameObject("GameOver");
		gc._GameOver.AddComponent<TweenTransform>();
		gc._GameOver.SetActive(false);
		gc._NextBlock = Make("NextBlock", null, new Vector3(1000, 0, 0));
		gc._CameraTransform = new GameObject("Camera").transform;
		gc._Music = new GameObject("Music").AddComponent<AudioSource>();
		gc._PlaceBlock = new GameObject("PlaceSound").AddComponent<AudioSource>();
		gc._GameOverMusic = new AudioClip();

		// Four cannons round the board, each facing the knight at the centre.
		gc._Cannons = new Transform[4];
		for (int i = 0; i < 4; i++) {
			var cannon = new GameObject("Cannon").transform;
			cannon.rotation = Quaternion.Euler(0, i * 90, 0);
			// For i = 1 the 90° turn about y takes (0, 0, -16) to about (-16, 0, 0); each cannon
			// sits 16 units out on an axis, with its forward, (1, 0, 0) for i = 1, pointing at the
			// origin.
			cannon.position = cannon.rotation * new Vector3(0, 0, -16);
			cannon.gameObject.AddComponent<AudioSource>();
			gc._Cannons[i] = cannon;
		}

		var knight = new GameObject("Knight");
		knight.layer = CellLayer;
		// The knight stays at the origin with a collider but no rigidbody, so only a moving ball
		// can start a contact with it.
		knight.AddComponent<Collider>();
		knight.AddComponent<Animation>();
		gc._KnightController = knight.AddComponent<KnightController>();

		var ball = new GameObject("Ball");
		ball.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
		ball.AddComponent<Rigidbody>();
		ball.AddComponent<Collider>();
		gc._Balls = new List<GameObject> { ball };
		gc._BallSpeed = 8;

		var buttons = new GameObject("Buttons");
		buttons.AddComponent<Mgamesbtn>();
		buttons.AddComponent<TrailelAlpha>().gameplay = new GameObject("Gameplay").AddComponent<UIWidget>();
		return gc;
	}

	static string Colour(Transform cell) {
		var c = cell.renderer.material.color;
		return c.Equals(Color.red) ? "R" : c.Equals(Color.green) ? "G" : "W";
	}

	public static int PlacedCells() {
		// Only live blocks with the collider on and the layer still CellLayer count, which leaves
		// out the templates and the preview, whose cells the tests find on layer 5.
		return Object.FindObjectsOfType<Block>().Count(b => b.collider.enabled && b.gameObject.layer == CellLayer);
	}

	public static string Status(GameController gc, TrailelAlpha fade) {
		var piece = gc._CurrentBlockController;
		return string.Format(System.Globalization.CultureInfo.InvariantCulture,
			"menu {0} | score {1} | game over {2} ({3}) | knight {4} | piece {5} {6} | placed {7} | balls {8} | time scale {9} | alpha {10}",
			gc._MenuScoreText.text, gc._GameScoreText.text, gc._GameOverText.text, gc._GameOver.activeSelf ? "shown" : "hidden",
			gc._KnightController.animation.playing ?? "-", piece ? piece.transform.position.ToString() : "-",
			piece ? string.Concat(piece._Blocks.Where(t => t && t.renderer).Select(Colour)) : "", PlacedCells(),
			gc._Balls.Count(b => b.activeSelf), Time.timeScale, fade.gameplay.alpha);
	}
}

public static class Program {

	static readonly Dictionary<string, KeyCode> Keys = new Dictionary<string, KeyCode> {
		{ "w", KeyCode.W }, { "a", KeyCode.A }, { "s", KeyCode.S }, { "d", KeyCode.D },
		{ "left", KeyCode.LeftArrow }, { "right", KeyCode.RightArrow }, { "down", KeyCode.DownArrow } };

	public static void Main() {
		var gc = Scene.Build();
		// FindObjectsOfType sees only objects active in the hierarchy; [0] throws when none is
		// found.
		var buttons = Object.FindObjectsOfType<Mgamesbtn>()[0];
		var fade = Object.FindObjectsOfType<TrailelAlpha>()[0];
		Engine.Frame();
		System.Console.WriteLine("commands: w a s d left right down | play pause menu | shop site alpha | wait N");
		System.Console.WriteLine(Scene.Status(gc, fade));
		string line;
		while ((line = System.Console.ReadLine()) != null) {
			var word = line.Trim().Split(' ');
			if (Keys.ContainsKey(word[0])) {
				// The key is down for this frame only, as the frame clears it.
				Input.Press(Keys[word[0]]);
				Engine.Frame();
			}
			else if (word[0] == "wait" && word.Length > 1 && float.TryParse(word[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var seconds)) {
				// At 0.05 s a frame, wait 1 runs 20 frames and wait 0.01 runs none.
				for (int i = 0; i < Mathf.RoundToInt(seconds / Engine.FrameTime); i++) Engine.Frame();
			}
			else if (word[0] == "play") gc.PlayGame();
			else if (word[0] == "pause") gc.Pause();
			else if (word[0] == "menu") gc.MainMenu();
			else if (word[0] == "shop") buttons.GoToShop();
			else if (word[0] == "site") buttons.GoToSite();
			else if (word[0] == "alpha") fade.SetAlpha();
			else System.Console.WriteLine("unknown command: " + line);
			// Printed after every line, unknown ones too; play, pause and menu run no frame first.
			System.Console.WriteLine(Scene.Status(gc, fade));
		}
	}
}
