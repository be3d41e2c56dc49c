/*
 * Drives GameController through Scene.Build and Engine.Frame, pressing keys, running 0.05 s frames
 * and launching pool balls by hand, then checks pieces, colours, scores, balls, sounds and saved
 * prefs. Each test's constructor deletes the prefs file, so the best score starts at 0, then
 * rebuilds the scene and runs one frame so Awake and Start have run. Play keeps only the straight
 * piece, so the shapes and colours each test checks are known.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// One class, so that the tests take the engine stand-in's static state one at a time.
public class GameTests {

	readonly GameController gc;

	public GameTests() {
		File.Delete("PlayerPrefs.txt");
		gc = Scene.Build();
		Engine.Frame();
	}

	BlockController Piece => gc._CurrentBlockController;

	/// <summary>
	/// R for red and G for any other colour, skipping the first entry of _Blocks; for the straight
	/// piece, three letters remain, one per cell.
	/// </summary>
	string Colours => string.Concat(Piece._Blocks.Skip(1).Select(t => t.renderer.material.color.Equals(Color.red) ? "R" : "G"));

	static void Run(float seconds) {
		// For example, 5.2 s gives 104 frames and 0.05 s gives one.
		for (int i = 0; i < Mathf.RoundToInt(seconds / Engine.FrameTime); i++) Engine.Frame();
	}

	static void Press(KeyCode key) {
		Input.Press(key);
		Engine.Frame();
	}

	// Starts a round with the straight piece only, and waits for the first piece's first check.
	void Play() {
		gc._BlockControllers.RemoveAt(1);
		gc.PlayGame();
		Run(0.1f);
	}

	[Fact]
	public void StartUpFillsThePoolWithIdleBallsAndShowsTheBestScore() {
		Assert.Equal(15, gc._Balls.Count);
		Assert.All(gc._Balls, b => Assert.False(b.activeSelf));
		Assert.Equal("0", gc._MenuScoreText.text);
	}

	[Fact]
	public void PlayPlacesTheLayoutThenAPieceAndAPreviewThatTheNextSpawnReplaces() {
		gc.PlayGame();
		Assert.Equal("0", gc._GameScoreText.text);
		Assert.Equal("Idle", gc._KnightController.animation.playing);
		Assert.Equal(1.5f, gc._KnightController.transform.localScale.x);
		Engine.Frame();
		Assert.Equal(4, Scene.PlacedCells());
		// The first piece starts at (7, 0.1, 0), 0.1 above the height at which a dropped piece
		// sits.
		Assert.Equal(new Vector3(7, 0.1f, 0), Piece.transform.position);
		var preview = gc._NextBlockController;
		Assert.Same(gc._NextBlock.transform, preview.transform.parent);
		Assert.Equal(50, preview.transform.localScale.x);
		Assert.All(preview.GetComponentsInChildren<Transform>(true), t => Assert.Equal(5, t.gameObject.layer));
		Run(0.05f);
		// After one more frame, a drop spawns the next piece, which replaces this preview with a
		// new one.
		Press(KeyCode.DownArrow);
		Assert.True(preview == null);
		Assert.True(gc._NextBlockController);
	}

	[Fact]
	public void KeysMoveOneUnitWithinTheBoardAndTurnAQuarter() {
		Play();
		Press(KeyCode.A);
		Press(KeyCode.S);
		Assert.Equal(new Vector3(6, 0.1f, -1), Piece.transform.position);
		for (int i = 0; i < 8; i++) Press(KeyCode.D);
		for (int i = 0; i < 15; i++) Press(KeyCode.W);
		// From (6, -1), eight presses right and fifteen up would reach 14 on both axes; the piece
		// stops at 13.
		Assert.Equal(new Vector3(13, 0.1f, 13), Piece.transform.position);

		var cell = Piece._Blocks[3];
		// _Blocks[3] is the cell two units along x, at (15, 13): a right turn brings it to (13,
		// 11), two units along -z, and a left turn brings it back.
		Press(KeyCode.RightArrow);
		Assert.Equal(13, cell.position.x, 3);
		Assert.Equal(11, cell.position.z, 3);
		Press(KeyCode.LeftArrow);
		Assert.Equal(15, cell.position.x, 3);
		Assert.Equal(13, cell.position.z, 3);
	}

	[Fact]
	public void DownDropsAGreenPieceAndRefusesARedOne() {
		Play();
		var dropped = Piece;
		Assert.Equal("GGG", Colours);
		Press(KeyCode.DownArrow);
		Assert.Equal(0, dropped.transform.position.y);
		Assert.All(dropped._Blocks.Skip(1), t => Assert.True(t.collider.enabled && t.renderer.material.color.Equals(Color.white)));
		Assert.True(gc._PlaceBlock.isPlaying);
		Assert.Equal(new Vector3(7, 0.1f, 0), Piece.transform.position);

		Run(0.05f);
		// The new piece spawns on top of the dropped one at (7, 0), so it shows red until W moves
		// it to z = 1.
		Assert.Equal("RRR", Colours);
		Press(KeyCode.W);
		Assert.Equal("GGG", Colours);
		Press(KeyCode.S);
		Assert.Equal("RRR", Colours);
		var refused = Piece;
		Press(KeyCode.DownArrow);
		Assert.Same(refused, Piece);
		Assert.Equal(0.1f, refused.transform.position.y);
	}

	[Fact]
	public void WhenTheTimerRunsOutTheScoreRisesAndABallFliesFromACannon() {
		Play();
		// The first 5 s timer runs out within the 104 frames; the next maximum is 5 × 0.99 = 4.95.
		Run(5.2f);
		Assert.Equal("1", gc._GameScoreText.text);
		var ball = gc._Balls.Single(b => b.activeSelf).transform;
		// The ball is within 3 units of a cannon and nearer the centre than that cannon, so it has
		// left it heading inwards.
		Assert.Contains(gc._Cannons, c => Distance(c.position, ball.position) < 3 && Distance(c.position, new Vector3(0, 0)) > Distance(ball.position, new Vector3(0, 0)));
		Assert.Equal(5 * 0.99f, gc._SpawnTimerMax);

		// With every ball in flight the timer still restarts, so the score rises once, not every frame.
		foreach (var b in gc._Balls) { b.SetActive(true); b.transform.position = new Vector3(50, 0, 50); }
		gc._SpawnTimer = 0;
		Run(1);
		Assert.Equal("2", gc._GameScoreText.text);
	}

	static float Distance(Vector3 a, Vector3 b) {
		var d = a - b;
		return System.MathF.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
	}

	[Fact]
	public void PauseStopsKeysAndCannonsUntilPausedAgain() {
		Play();
		gc.Pause();
		Press(KeyCode.D);
		Run(6);
		Assert.Equal(7, Piece.transform.position.x);
		Assert.All(gc._Balls, b => Assert.False(b.activeSelf));
		gc.Pause();
		Press(KeyCode.D);
		Assert.Equal(8, Piece.transform.position.x);
	}

	[Fact]
	public void MenuRemovesEveryPieceAndStartsANewRound() {
		Play();
		Press(KeyCode.DownArrow);
		gc.GameOver();
		var old = Object.FindObjectsOfType<BlockController>();
		gc.MainMenu();
		Engine.Frame();
		Assert.All(old, b => Assert.True(b == null));
		Assert.False(gc._GameOver.activeSelf);
		Assert.Equal(4, Scene.PlacedCells());
		Assert.True(Piece);
		// The old round's delayed block kill does not reach the new round's pieces.
		Run(1.5f);
		Assert.Equal(4, Scene.PlacedCells());
		Assert.All(Piece._Blocks, t => Assert.True(t));
	}

	[Fact]
	public void ABallThatHitsAPlacedBlockDestroysItAndIsIdleAgain() {
		Play();
		for (int i = 0; i < 5; i++) Press(KeyCode.A);
		Assert.Equal("RGG", Colours);
		// Five A presses bring the piece to x = 2, so its first cell sits over the layout cell at
		// (2, 0) and shows red. The ball moves 0.4 along -z per frame from z = 3 and first touches
		// that cell on the sixth frame, at z = 0.6, below 0.5 + 0.25.
		var ball = Shoot(new Vector3(2, 0, 3), new Vector3(0, 0, -8));
		Run(0.5f);
		Assert.Equal(3, Scene.PlacedCells());
		Assert.Single(Object.FindObjectsOfType<Transform>(), t => t.gameObject.name == "Explosion(Clone)");
		Assert.True(gc.audio.isPlaying);
		Assert.False(ball.activeSelf);
		Assert.Equal("GGG", Colours);
	}

	GameObject Shoot(Vector3 from, Vector3 velocity) {
		var ball = gc._Balls.First(b => !b.activeSelf);
		ball.SetActive(true);
		ball.transform.position = from;
		ball.rigidbody.velocity = velocity;
		return ball;
	}

	[Fact]
	public void ABallThatHitsTheKnightEndsTheRoundOnceAndKeepsTheBestScore() {
		var output = new StringWriter();
		System.Console.SetOut(output);
		Play();
		// Zeroing the timer and running a frame scores 1 before the knight is hit, so the
		// game-over text reads 1.
		gc._SpawnTimer = 0;
		Engine.Frame();
		// From y = 3 at 0.4 per frame, the ball first touches the knight's box, 0.75 half-wide at
		// scale 1.5, on the sixth frame, at y = 0.6.
		Shoot(new Vector3(0, 3, 0), new Vector3(0, -8, 0));
		Run(0.5f);
		Assert.True(gc._GameOver.activeSelf && gc._GameOver.GetComponent<TweenTransform>().played);
		Assert.Equal("Die", gc._KnightController.animation.playing);
		Assert.Equal("1", gc._GameOverText.text);
		Assert.True(gc._Music.isPlaying);
		Assert.Equal(1, PlayerPrefs.GetFloat("_BestScoreValue"));

		// A second hit after game over does not end the round again: the interstitial is asked for
		// only once.
		Shoot(new Vector3(0, 3, 0), new Vector3(0, -8, 0));
		Run(1.5f);
		Assert.Empty(Object.FindObjectsOfType<Block>());
		Assert.Single(output.ToString().Split('\n'), l => l.Contains("interstitial"));

		var next = Scene.Build();
		Engine.Frame();
		Assert.Equal("1", next._MenuScoreText.text);
	}

	[Fact]
	public void ALowerScoreLeavesTheBestScore() {
		PlayerPrefs.SetFloat("_BestScoreValue", 5);
		var game = Scene.Build();
		Engine.Frame();
		Assert.Equal("5", game._MenuScoreText.text);
		game.PlayGame();
		game.GameOver();
		Assert.Equal(5, PlayerPrefs.GetFloat("_BestScoreValue"));
	}

	[Fact]
	public void ShopOpensTheLinkOfTheStoreChosenAndSiteAsksForMoreGames() {
		var output = new StringWriter();
		System.Console.SetOut(output);
		var buttons = Object.FindObjectsOfType<Mgamesbtn>()[0];
		buttons.GoToShop();
		buttons.GoToSite();
		var amazon = new GameObject().AddComponent<Mgamesbtn>();
		amazon.Store = Store.Amazon;
		Engine.Frame();
		amazon.GoToShop();
		// The first button, left at its default store, opens the Googleplay link; the second, set
		// to Amazon, opens the Amazon link after a frame for its Awake and Start.
		Assert.Equal(new[] { "OpenURL: " + buttons.Googleplay, "FOG: more-games page asked for", "OpenURL: " + amazon.Amazon }, output.ToString().Trim().Split('\n'));
	}

	[Fact]
	public void AlphaFadesTheGameplayWidget() {
		var fade = Object.FindObjectsOfType<TrailelAlpha>()[0];
		fade.SetAlpha();
		Assert.Equal(0.01f, fade.gameplay.alpha);
	}
}
