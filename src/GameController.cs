/*
 * Runs a block-placing round in which the player moves, rotates and drops one block at a time
 * while cannons fire pooled balls on a shrinking timer. Start builds a pool of 15 balls and loads
 * the stored best score. PlayGame opens a round, and Update then either spawns the next block with
 * a scaled preview of the one after it, or counts down the timer that raises the score and fires a
 * ball. Keyboard input goes through UseControls into PlaceBlock. GameOver ends the round once and
 * saves the best score, and MainMenu clears the blocks and calls PlayGame to start again.
 */
using UnityEngine;
using System.Collections.Generic;

    public class GameController : MonoBehaviour
    {

        /// <summary>
        /// Assigned in Awake, so it refers to whichever controller awoke last.
        /// </summary>
        public static GameController Instance;
        /// <summary>
        /// Prefabs for both the current block and the preview, picked by the random index _next.
        /// </summary>
        public List<GameObject> _BlockControllers;
        public BlockController _CurrentBlockController;
        public BlockController _NextBlockController;
        public LayerMask _CheckLayer;
        /// <summary>
        /// Element 0 is the template that Start clones. A ball is fired by reactivating an inactive
        /// pool entry, never by instantiating a new one.
        /// </summary>
        public List<GameObject> _Balls;
        public UILabel _MenuScoreText, _GameScoreText, _GameOverText;

        /// <summary>
        /// Held as a float but shown rounded in the labels. Each expiry of the spawn timer adds 1.
        /// </summary>
        private float _ScoreValue;
        private float _BestScoreValue;

        public GameObject _GameOver;
        public GameObject _NextBlock;

        /// <summary>
        /// _IsPlay gates all of Update, and _IsGameOver lets GameOver run only once per round.
        /// </summary>
        private bool _IsPlay;
        private bool _IsGameOver;

        public Transform _CameraTransform;
        public GameObject _Explosion;

        /// <summary>
        /// Update only picks indices 0 to 3, so at least four cannons must be assigned.
        /// </summary>
        public Transform[] _Cannons;

        /// <summary>
        /// Seconds left before the next shot. After each expiry it restarts from _SpawnTimerMax,
        /// which is multiplied by _SpawnAdjust every time a ball is actually fired.
        /// </summary>
        public float _SpawnTimer = 5;
        public float _SpawnTimerMax = 5;
        public float _BallSpeed = 1;
        public float _BallSpread = 3;
        public float _StartTimer = 2;
        private AudioSource _AudioSource;

        public KnightController _KnightController;

        public AudioClip _GameOverMusic;
        public AudioSource _Music;
        public AudioSource _PlaceBlock;
        /// <summary>
        /// Update switches this between 0.99 and 1.03, so the interval swings back and forth.
        /// Starting from 5, about 321 shots at 0.99 bring it below 0.2. About 86 more shots at 1.03
        /// then bring it back to at least half of _SpawnTimerMaxInit, here 2.5.
        /// </summary>
        public float _SpawnAdjust = 0.99f;
        public float _SpawnTimerMaxInit = 5;

        /// <summary>
        /// Spawn point for each new block. PlaceBlock overwrites it before lowering y, so the next
        /// block appears over the last drop at its hover height.
        /// </summary>
        private Vector3 _LastPosition = new Vector3(7, 0.1f, 0);

        void Awake()
        {
            Instance = this;
        }

        // Use this for initialization
        void Start()
        {
            var ball = _Balls[0];
            // Adds 14 clones to the template, which gives 15 balls.
            for (int i = 1; i < 15; i++)
            {
                _Balls.Add(Instantiate(ball) as GameObject);
            }

            foreach (var bs in _Balls)
            {
                bs.SetActive(false);
            }

            // Legacy shorthand for this object's AudioSource, played by Explode.
            _AudioSource = audio;


            if (PlayerPrefs.HasKey("_BestScoreValue"))
            {
                _BestScoreValue = PlayerPrefs.GetFloat("_BestScoreValue");
            }
            else
            {
                // On the first run the key is written as 0, so the best score starts at zero.
                PlayerPrefs.SetFloat("_BestScoreValue", 0);
            }

            _MenuScoreText.text = "" + Mathf.RoundToInt(_BestScoreValue);
            // Chooses the first preview index, which becomes the first current block.
            _next = Random.Range(0, _BlockControllers.Count);
            _SpawnTimerMax = _SpawnTimerMaxInit;
        }

        // Update is called once per frame
        void Update()
        {

            if (!_IsPlay)
            {
                return;
            }

            UseControls();

            // A block is spawned only on frames where none is held. On all other frames the timer
            // branch runs instead.
            if (_CurrentBlockController == null & _BlockControllers.Count > 0)
            {
                int currBlock = Random.Range(0, _BlockControllers.Count);

                // The current block is built from _next, the index the preview was showing, so the
                // previewed shape is the one that arrives.
                _CurrentBlockController = (Instantiate(_BlockControllers[_next]) as GameObject).GetComponent<BlockController>();
                _CurrentBlockController.gameObject.SetActive(true);
                _CurrentBlockController.transform.position = _LastPosition;
                _CurrentBlockController.Reset();
                _CurrentBlockController.CheckBlocks();

                // The old preview is deleted only after its replacement exists.
                var oldNext = _NextBlockController;

                _next = Random.Range(0, _BlockControllers.Count);

                _NextBlockController = (Instantiate(_BlockControllers[_next]) as GameObject).GetComponent<BlockController>();
                _NextBlockController.gameObject.SetActive(true);
                // The preview is moved under the _NextBlock object, enlarged 50 times, tipped -90
                // degrees about x, and put on layer 5, Unity's built-in UI layer.
                _NextBlockController.transform.parent = _NextBlock.transform;
                _NextBlockController.transform.localPosition = new Vector3(0, -100);
                _NextBlockController.transform.localScale = new Vector3(50, 50, 50);
                _NextBlockController.transform.localRotation = Quaternion.AngleAxis(-90f, new Vector3(1, 0));

                SetLayerRecursively(_NextBlockController.gameObject, 5);

                // The first spawn of a session has no earlier preview. The return also ends this
                // frame's Update.
                if (oldNext == null) return;
                oldNext.Delete();
            }
            else
            {
                // Time.deltaTime is 0 while Pause has time stopped, so the countdown freezes then.
                _SpawnTimer -= Time.deltaTime;
                if (_SpawnTimer <= 0)
                {
                    // The score rises and the timer restarts whenever the timer has run out, even
                    // when no inactive ball is free to fire.
                    _ScoreValue++;
                    _SpawnTimer = _SpawnTimerMax;

                    _GameScoreText.text = "" + Mathf.RoundToInt(_ScoreValue);

                    // Fires the first inactive ball. If all 15 are active, nothing fires this
                    // time.
                    foreach (GameObject ball in _Balls)
                    {
                        if (!ball.activeSelf)
                        {

                            ball.SetActive(true);
                            _SpawnTimerMax = _SpawnTimerMax * _SpawnAdjust;
                            Transform cannon = _Cannons[Random.Range(0, 4)];
                            Transform ballTransform = ball.transform;
                            ballTransform.position = cannon.position;
                            ballTransform.rotation = cannon.rotation;
                            // Adds a random yaw of up to _BallSpread degrees either way to the
                            // cannon's own facing.
                            ballTransform.Rotate(0, Random.Range(-_BallSpread, _BallSpread), 0);
                            ball.rigidbody.velocity = ballTransform.forward * _BallSpeed;
                            cannon.audio.Play();

                        // Below 0.2 seconds the interval starts growing again. Once it is back at
                        // half the initial value or more, it starts shrinking again.
                        if (_SpawnTimerMax < 0.2)
                        {
                            _SpawnAdjust = 1.03f;
                        } else if (_SpawnTimerMax >= _SpawnTimerMaxInit / 2) {
                            _SpawnAdjust = 0.99f;
                        }
                         
                            break;
                        }
                    }
                }
            }

        }

        public void GameOver()
        {
            if (_IsGameOver) return;

            // Blocks are cleared one second later, and MainMenu runs this call early if it is
            // still pending.
            Invoke("KillBlocks", 1);
            _IsPlay = false;
            _IsGameOver = true;
            _GameOver.GetComponent<TweenTransform>().PlayForward();
            _GameOver.SetActive(true);
            _KnightController.Die();
            // Shows the raw float, unlike the rounded labels elsewhere.
            _GameOverText.text = _ScoreValue.ToString();

            // Only a strictly higher score replaces the stored best.
            if (_ScoreValue > _BestScoreValue)
            {
                _BestScoreValue = _ScoreValue;
                PlayerPrefs.SetFloat("_BestScoreValue", _ScoreValue);
            }

            _Music.PlayOneShot(_GameOverMusic);
        }

        private void KillBlocks()
        {
            // Calls KillBlock on every Block in the scene, then shows an interstitial ad.
            Block[] blocks = FindObjectsOfType<Block>();
            foreach (Block b in blocks)
            {
                b.KillBlock();
            }

           AdmobAd.Instance().ShowInterstitialAd();
        }

        public void Explode(Vector3 position)
        {
            Instantiate(_Explosion, position, Quaternion.identity);

            _AudioSource.Play();

            if (_CurrentBlockController == null) return;
            // After an explosion the held block runs CheckBlocks again, since the scene around it
            // has changed.
            _CurrentBlockController.CheckBlocks();
        }

        public void PlayGame()
        {

            // Instantiates a fresh copy of the Blocks prefab for the new round.
            Instantiate(Blocks);

            _ScoreValue = 0;

            _CameraTransform.position = new Vector3(0, 20, -10);
            _CameraTransform.rotation = Quaternion.Euler(70, 0, 0);
            _KnightController.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
            _KnightController.Idle();
            _Music.Stop();

            _GameScoreText.text = "0";
            _IsPlay = true;
            _IsGameOver = false;
            _next = Random.Range(0, _BlockControllers.Count);
            // Resets the shot interval to its initial value so each round begins at the slow rate.
            _SpawnTimerMax = _SpawnTimerMaxInit;
            _SpawnTimer = _SpawnTimerMax;

        }

        public void Pause()
        {
            // Toggles between stopped and normal speed. Any other scale is set back to 1.
            if (Time.timeScale == 1)
            {
                Time.timeScale = 0;
            }
            else
            {
                Time.timeScale = 1;
            }

        }

        public void MainMenu()
        {
            // A game over's delayed KillBlocks runs now, so that it cannot reach the new round.
            if (IsInvoking("KillBlocks"))
            {
                CancelInvoke("KillBlocks");
                KillBlocks();
            }

            // Destroys every BlockController, including the held block and the preview. Unity's
            // equality treats destroyed objects as null, so Update spawns fresh ones.
            BlockController[] blocks = FindObjectsOfType<BlockController>();
            foreach (BlockController b in blocks)
            {
                Destroy(b.gameObject);
            }

            _GameOver.SetActive(false);
            PlayGame();

        }

        public GameObject Blocks;

        /// <summary>
        /// Applies one command to the held block. A move shifts it one unit and stays within -13 to
        /// 13 in x and z; for example, MoveLeft at x = -13 leaves it in place. A rotation turns it
        /// 90 degrees about y. Both are followed by CheckBlocks, and Place drops the block only
        /// when _CanDrop allows it.
        /// </summary>
        public void PlaceBlock(Controls control)
        {

            if (_CurrentBlockController == null) return;

            Vector3 newPos = _CurrentBlockController.transform.position;
            bool doCheckBlocks = false;

            // No command has any effect while the game is paused.
            if (Time.timeScale == 0)
            {
                return;
            }

            if (newPos.x > -13f && control == Controls.MoveLeft)
            {
                newPos -= Vector3.right;
                doCheckBlocks = true;
            }
            else if (newPos.x < 13f && control == Controls.MoveRight)
            {
                newPos += Vector3.right;
                doCheckBlocks = true;
            }
            else if (newPos.z < 13f && control == Controls.MoveUp)
            {
                newPos += Vector3.forward;
                doCheckBlocks = true;
            }
            else if (newPos.z > -13f && control == Controls.MoveDown)
            {
                newPos -= Vector3.forward;
                doCheckBlocks = true;
            }

            _CurrentBlockController.transform.position = newPos;

            if (doCheckBlocks)
            {
                _CurrentBlockController.CheckBlocks();
            }

            if (control == Controls.RotateLeft)
            {
                _CurrentBlockController.transform.Rotate(0, -90, 0);
                doCheckBlocks = true;
            }
            else if (control == Controls.RotateRight)
            {
                _CurrentBlockController.transform.Rotate(0, 90, 0);
                doCheckBlocks = true;
            }

            if (doCheckBlocks)
            {
                _CurrentBlockController.CheckBlocks();
            }

            if (control == Controls.Place && _CurrentBlockController._CanDrop)
            {
                _LastPosition = newPos;
                newPos.y = 0f;
                _CurrentBlockController.transform.position = newPos;
                _CurrentBlockController.DropBlock();
                // Clearing the reference makes the next Update spawn the following block.
                _CurrentBlockController = null;

                _PlaceBlock.Play();

            }

        }
        private int _next;

        /// <summary>
        /// W, A, S and D give at most one move per frame, checked in that order, and the arrow keys
        /// are tested separately. One frame can therefore carry both a move and a rotation or drop.
        /// </summary>
        private void UseControls()
        {

            if (Input.GetKeyDown(KeyCode.W))
            {
                PlaceBlock(Controls.MoveUp);
                Debug.Log(Controls.MoveUp);
            }
            else if (Input.GetKeyDown(KeyCode.A))
            {
                PlaceBlock(Controls.MoveLeft);
                Debug.Log(Controls.MoveLeft);
            }
            else if (Input.GetKeyDown(KeyCode.S))
            {
                PlaceBlock(Controls.MoveDown);
                Debug.Log(Controls.MoveDown);
            }
            else if (Input.GetKeyDown(KeyCode.D))
            {
                PlaceBlock(Controls.MoveRight);
                Debug.Log(Controls.MoveRight);
            }

            if (Input.GetKeyDown(KeyCode.LeftArrow))
            {
                PlaceBlock(Controls.RotateLeft);
            }
            else if (Input.GetKeyDown(KeyCode.RightArrow))
            {
                PlaceBlock(Controls.RotateRight);
            }
            else if (Input.GetKeyDown(KeyCode.DownArrow))
            {
                PlaceBlock(Controls.Place);
            }

        }

        public static void SetLayerRecursively(GameObject go, int layerNumber)
        {
            // Passing true includes inactive children, so the whole hierarchy moves to the new
            // layer.
            foreach (Transform trans in go.GetComponentsInChildren<Transform>(true))
            {
                trans.gameObject.layer = layerNumber;
            }
        }


    }
