/*
 * Runs the game's menus and overlays. It tracks one current dfPanel screen and switches screens
 * through a single routine that also picks which decorative radial octagons, logo and score
 * display are visible. Play is started, paused, resumed and ended by toggling the player, the
 * octagon level, the lens particles, the strip style, gyro rotation, audio and Everyplay recording
 * together. Update routes keyboard shortcuts per screen and turns mouse drags into a spin of the
 * menu octagon, which FixedUpdate converts into a chosen game mode or level. Update also counts a
 * 24-hour timer saved in PlayerPrefs that, for non-premium players, cuts level progress. Awake
 * sets the static Instance, and Start must run before any screen switch because it sets the first
 * current screen and creates the octagon sprites.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GUIManager: MonoBehaviour {
    /// <summary>
    /// Sampled with a time that loops through 0..1 every two seconds; each sample adds up to 0.2
    /// times its value to the store buttons' default scale.
    /// </summary>
    public AnimationCurve appStoreButtonAnimationCurve;

    public GameObject radialOctagonPrefab;

	public Camera mainCamera;

    /// <summary>
    /// Root of the in-game score digits; ShowGameScore switches it on only while the game screen is
    /// current or the controls help has been dismissed.
    /// </summary>
    public GameObject gameScore;
    /// <summary>
    /// Digit slots of the score display. UpdateScoreLabel writes text into slots 1, 3, 4, 6, 7 and
    /// 8; slots 2 and 5 are only shown, hidden and moved.
    /// </summary>
    public TextMesh scoreText1;
    public TextMesh scoreText2;
    public TextMesh scoreText3;
    public TextMesh scoreText4;
    public TextMesh scoreText5;
    public TextMesh scoreText6;
    public TextMesh scoreText7;
    public TextMesh scoreText8;

	public OctagonManager octagonManager;
	public Player player;
	public dfGUIManager dfUIRootManager;
	public GyroController gyroController;

    public dfPanel premiumCorner;

	public dfPanel pauseScreen;
	public dfRichTextLabel pauseScreenHeaderLabel;

	public dfPanel gameScreen;
	
	public dfPanel gameOverScreen;
	public dfRichTextLabel gameOverScreenHeaderLabel;
	public dfRichTextLabel gameOverScreenFooterLabel;
	public dfRichTextLabel gameOverScreenResultsBestLabel;
	public dfRichTextLabel gameOverScreenResultsLastLabel;
	public dfRichTextLabel gameOverScreenResultsNewBestLabel;
	public dfButton gameOverScreenEveryplayButtom;
	public dfButton gameOverScreenRegenerateButton;
	public dfPanel gameOverScreenRegenerateButtonHelp;
	/// <summary>
	/// Each side-panel array is filtered to its visible buttons and then restacked by
	/// UpdatePositionForSidePanelButtons whenever its screen opens.
	/// </summary>
	public dfButton[] gameOverScreenSidePanelButtons;

	public dfPanel finishScreen;
	public dfRichTextLabel finishScreenHeaderLabel;
	public dfRichTextLabel finishScreenFooterLabel;
	public dfRichTextLabel finishScreenCongratzLabel;
	public dfRichTextLabel finishScreenTopPlayerLabel;
	public dfRichTextLabel finishScreenWarningLabel;
	public dfButton finishScreenEveryplayButtom;
	public dfButton[] finishScreenSidePanelButtons;

	public dfPanel startGameScreen;
	public dfRichTextLabel startGameScreenHeaderLabel;
	public dfRichTextLabel startGameScreenHeaderPracticeLabel;
	public dfPanel startGameScreenClassicSidePanel;
	public dfPanel startGameScreenEndlessSidePanel;
	public dfButton startGameScreenClassicEveryplayButtom;
	public dfButton startGameScreenEndlessEveryplayButtom;
	public dfButton[] startGameScreenClassicSidePanelButtons;
	public dfButton[] startGameScreenEndlessSidePanelButtons;
	public GameObject startGameScreenMiniOctagons;
    public dfButton startGameScreenAppStoreButton;
    public dfButton startGameScreenGooglePlayButton;

	public dfPanel mainMenuScreen;
	public dfPanel mainMenuScreenEndlessPanel;
	public dfPanel mainMenuScreenClassicPanel;
	public dfPanel mainMenuScreenWarningPanel;
    public dfRichTextLabel mainMenuScreenWarningTimeLabel;
	public dfButton mainMenuScreenEveryplayButtom;
	public dfButton mainMenuScreenSoundButton;
	public dfButton[] mainMenuScreenSidePanelButtons;
	
	public dfPanel creditsScreen;
	public dfButton creditsScreenSwipeControlsButtom;
	public dfButton creditsScreenTapControlsButtom;
	public dfRichTextLabel versionLabel;
	public GameObject creditsScreenMiniOctagons;
	public dfButton[] creditsScreenSidePanelButtons;

	public dfPanel selectLevelScreen;
	public dfRichTextLabel selectLevelScreenHeaderLabel;
	public dfLabel selectLevelScreenLevelLabel;

	public dfPanel premiumScreen;
	public dfRichTextLabel premiumScreenBuyLabel; 

	public dfPanel modalScreen;

	public dfPanel alertViewScreen;
	public dfButton alertViewLeftButton;
	public dfButton alertViewRightButton;
    public dfRichTextLabel alertViewTitleLabel;
    public dfRichTextLabel alertViewMessageLabel;

    public dfPanel octagonLogo;

	public dfPanel tapControlsScreen;
	public dfPanel swipeControlsScreen;
	public dfPanel standaloneControlsScreen;
	
	/// <summary>
	/// Start hides everything in the desktop and web lists; the mobile list is not used by this
	/// class.
	/// </summary>
	public dfControl[] hiddenControlsOnDesktop;
	public dfControl[] hiddenControlsOnMobile;
	public dfControl[] hiddenControlsOnWeb;
	
	/// <summary>
	/// Shown on the credits screen and appended to the feedback mail body.
	/// </summary>
	private string bundleVersion = "1.2.3";
	
	/// <summary>
	/// The single active screen. Start assigns it, and SetAndShowCurrentScreen hides and
	/// deactivates it before switching, so it must never be null when a switch happens.
	/// </summary>
	private dfPanel currentScreen;
	/// <summary>
	/// The screen that was current when the premium screen opened; HidePremium returns to it.
	/// </summary>
	private dfPanel prePremiumScreen;
	/// <summary>
	/// The screen that was current when the mouse went down. A release only counts as a tap when
	/// the same screen is still current.
	/// </summary>
	private dfPanel mouseDownScreen;
	
	private LensManager lensManager;
	private StripsManager stripsManager;
	
	/// <summary>
	/// Degrees added to octagonAngle on each FixedUpdate step after a fling. It is clamped to ±180
	/// on release and decays by 1% per step.
	/// </summary>
	private float octagonSpinVelocity;
	
	/// <summary>
	/// X rotation of the black octagon in degrees. Each 180 degrees is one slot: a game mode on the
	/// main menu, or a level on the select-level screen.
	/// </summary>
	private float octagonAngle;
	
	private Vector3 mouseStartPos;
	private Vector3 mouseLastPos;
	/// <summary>
	/// The last per-frame mouse movement whose y part was at least 0.01. This keeps a still final
	/// frame from zeroing the fling speed.
	/// </summary>
	private Vector3 mouseDeltaPos;
	
	private Vector2 touchStartPos;
	private Vector2 touchDeltaPos;
	
	/// <summary>
	/// Level index under the wheel's centre, written by FixedUpdate and applied by
	/// StartSelectedLevel.
	/// </summary>
	private int selectedLevelIndex;
	
	/// <summary>
	/// Latest elapsed time passed to UpdateScoreLabel, shown in the pause header in endless mode.
	/// </summary>
	private float lastElapsedTime;
	
	private bool everyplayReadyForRecording;
	
	private int controlsChangedAlertViewShowCount;
	
	private bool loggingInToGameServices;
	
	private bool inAppBillingSupported;
	private bool buyingProductInProgress;
	private bool queryingProductsInProgress;
	private bool restoringPurchaseInProgress;
	
	private int askForReviewShowCount;
	private int askForReviewRequiredFinishedLevelCount;

	/// <summary>
	/// Parent of the five radial octagons, attached to the camera, so tilting or moving it moves
	/// all of them at once.
	/// </summary>
	private GameObject octagonHolder;
	private RadialSprite blackOctagon;
	private RadialSprite blackGhostOctagon1;
	private RadialSprite blackGhostOctagon2;
	private RadialSprite blueOctagon;
	private RadialSprite redOctagon;

	private AlertViewType alertViewType;
	/// <summary>
	/// Chooses what AlertViewRightButtonPressed does, since one alert panel serves both questions.
	/// </summary>
	private enum AlertViewType {
		ResetProgress, 
        QuitApplication
	}

    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so Instance is null before Awake and after
    /// destruction.
    /// </summary>
    private static GUIManager instance;

    public static GUIManager Instance
    {
        get { return instance; }
    }

    /// <summary>
    /// Fixed epoch. Every saved "lastLevelCutTime" value is a count of seconds since this moment.
    /// </summary>
    private DateTime referenceDateTime;
    /// <summary>
    /// Seconds since progress was last cut or a level was finished. The cut fires once it passes
    /// 86400.
    /// </summary>
    float timeSinceLastLevelCut;

    /// <summary>
    /// Accumulates frame time so the main-menu countdown label refreshes about once per second
    /// instead of every frame.
    /// </summary>
    float lastLevelFinishWarningRefreshTimer;
    
    string playStorePageURL;

    /// <summary>
    /// Captured in Start before Update begins scaling the store buttons, so the pulse always scales
    /// from the original size and does not compound.
    /// </summary>
    Vector3 appStoreButtonDefaultScale;
    Vector3 googlePlayButtonDefaultScale;

    /// <summary>
    /// Phase of the store-button pulse in 0..1. ShowStartGame resets it so the pulse restarts each
    /// time the screen opens.
    /// </summary>
    float appStoreButtonAnimationTime;

	/// <summary>
	/// Restores the progress-cut timer before any Start or Update runs, so Update can use it from
	/// the first frame.
	/// </summary>
	void Awake() {
        firstTimeStart = true;

        instance = this;
        referenceDateTime = new DateTime(2014, 1, 1);
        lastLevelFinishWarningRefreshTimer = 0;

        // Current time as float seconds since referenceDateTime, the same unit used for the saved
        // "lastLevelCutTime".
        float elapsedTimeSinceLevelCutDate = (float)DateTime.Now.Subtract(referenceDateTime).TotalSeconds;

        timeSinceLastLevelCut = 0;

        if (PlayerPrefs.HasKey("lastLevelCutTime"))
        {
            // Time since the last saved cut. It is clamped to zero if the saved value lies ahead
            // of the current clock.
            timeSinceLastLevelCut = elapsedTimeSinceLevelCutDate - PlayerPrefs.GetFloat("lastLevelCutTime");

            if (timeSinceLastLevelCut < 0)
            {
                timeSinceLastLevelCut = 0;
            }
        }
        else
        {
            // On the very first run there is nothing to compare with, so the timer starts now and
            // stays at zero.
            PlayerPrefs.SetFloat("lastLevelCutTime", elapsedTimeSinceLevelCutDate);
        }

        everyplayReadyForRecording = false;
    }
    
	/// <summary>
	/// Builds the main-menu state and the octagon sprites. The screen panels are deactivated later,
	/// in the first Update.
	/// </summary>
	void Start() {
        appStoreButtonAnimationTime = 0;
        // Read before Update starts scaling these buttons; reading them later would capture an
        // already pulsed size.
        appStoreButtonDefaultScale = startGameScreenAppStoreButton.transform.localScale;
        googlePlayButtonDefaultScale = startGameScreenGooglePlayButton.transform.localScale;

        playStorePageURL = "https://play.google.com/store/apps/details?id=com.example.octagon";

        // A premium install shares the full game's store page instead of the default one.
        if (octagonManager.IsPremium())
            playStorePageURL = "https://play.google.com/store/apps/details?id=com.example.octagonfull";

		// These managers are fetched from the player's GameObject and are then used by every play
		// and menu transition.
		lensManager = player.GetComponent<LensManager>();
		stripsManager = player.GetComponent<StripsManager>();

		currentScreen = mainMenuScreen;
        mouseDownScreen = mainMenuScreen;
		// The main-menu wheel starts on the saved mode's slot, so its first step keeps that mode.
		octagonAngle = octagonManager.IsEndlessMode() ? 180 : 0;

		// Menu state: player input, gameplay objects and the level octagon are off, while gyro
		// camera rotation and menu strip style are on.
		player.enabled = false;
		player.HideGameplayObjects();
		octagonManager.HideOctagon();

		AudioManager.Instance.EnterMainMenu();

		lensManager.backgroundLensParticleSystem.renderer.enabled = false;
		stripsManager.EnableMenuStyle(true);

		gyroController.EnableRotation = true;

		gameOverScreenEveryplayButtom.Show();
		finishScreenEveryplayButtom.Show();
		startGameScreenClassicEveryplayButtom.Show();
		startGameScreenEndlessEveryplayButtom.Show();
		mainMenuScreenEveryplayButtom.Show();

		gameOverScreenEveryplayButtom.Hide();
		finishScreenEveryplayButtom.Hide();
		startGameScreenClassicEveryplayButtom.Hide();
		startGameScreenEndlessEveryplayButtom.Hide();
		mainMenuScreenEveryplayButtom.Hide();
        
		// Both the desktop and the web control lists are hidden unconditionally here, and the
		// retry footer always shows the keyboard hint.
		foreach(dfControl hiddenControl in hiddenControlsOnDesktop)
			hiddenControl.Hide();
        gameOverScreenFooterLabel.Text = "PRESS ENTER TO RETRY";
		foreach(dfControl hiddenControl in hiddenControlsOnWeb)
			hiddenControl.Hide();

		// Only buttons still visible after the hiding above are stacked, so gaps left by hidden
		// buttons close up.
		List<dfButton> visibleSidePanelButtons = new List<dfButton>();
		foreach(dfButton button in mainMenuScreenSidePanelButtons) {
			if(button.IsVisible)
				visibleSidePanelButtons.Add(button);
		}
		UpdatePositionForSidePanelButtons(visibleSidePanelButtons);

		// The sprite shows the current sound state; ToggleSound swaps it together with the
		// setting.
		if(AudioManager.Instance.IsSoundEnabled()) {
			mainMenuScreenSoundButton.BackgroundSprite = "wSBSpeakerOn_r";
		} else {
			mainMenuScreenSoundButton.BackgroundSprite = "wSBSpeakerOff_r";
		}

        premiumCorner.IsVisible = !octagonManager.IsPremium();

		versionLabel.Text = bundleVersion;
		
		controlsChangedAlertViewShowCount = 0;
		if(PlayerPrefs.HasKey("controlsChangedAlertViewShowCount")) {
			controlsChangedAlertViewShowCount = PlayerPrefs.GetInt("controlsChangedAlertViewShowCount");
		}
		
		// The key is written before the help call, so this branch runs only on the first launch.
		if(!PlayerPrefs.HasKey("firstTimeLaunched")) {
			PlayerPrefs.SetInt("firstTimeLaunched", 1);
			ShowFirstTimeHelpForControls();
		}
		
		finishScreenTopPlayerLabel.Text = string.Empty;
		
		// UpdateLastFinishLevelWarningLabel, called next, narrows this further: it also requires
		// at least one finished level.
		mainMenuScreenWarningPanel.IsVisible = !octagonManager.IsPremium();

        UpdateLastFinishLevelWarningLabel();

		ShowGameScore(false);
		
		// GUI units at 640 reference height, measured from the top-left. For example, (45,45) sits
		// 45 units in from the left edge and 45 down from the top.
		gameScore.transform.position = guiScreenPosToCameraPos(new Vector3(45, 45, 10));

        // This is anchored to the right edge. The reference width is aspect * 640, so aspect * 640
        // - 245 places the x position 245 units left of the screen's right edge.
        startGameScreenMiniOctagons.transform.position = guiScreenPosToCameraPos(new Vector3(
            ((float)Screen.width) / Screen.height * 640 - 245,
            504, 10));

        // Placed at fixed GUI coordinates near the top-left of the screen, and only activated
        // while the credits screen is current.
        creditsScreenMiniOctagons.transform.position = guiScreenPosToCameraPos(new Vector3(81, 76, 10));

        octagonLogo.IsVisible = true;

        startGameScreenMiniOctagons.SetActive(true);
        creditsScreenMiniOctagons.SetActive(false);

        // Parented to the camera 2 units ahead, so the octagons stay centred in view. Update later
        // changes this distance and the holder's rotation.
        octagonHolder = new GameObject("octagon holder");
        octagonHolder.transform.parent = mainCamera.transform;
        octagonHolder.transform.localPosition = new Vector3(0, 0, 2);

        // The black octagon is the only one drawn on the main menu and select-level screens.
        // Sorting orders put red (4) over blue (3), blue over black (2), and black over the two
        // grey ghosts (1 and 0).
        blackOctagon = ((GameObject)Instantiate(radialOctagonPrefab)).GetComponent<RadialSprite>();
        blackOctagon.RadialSpriteColor = new Color32(0, 0, 0, 255);
        blackOctagon.transform.parent = octagonHolder.transform;
        blackOctagon.transform.localPosition = new Vector3(0, 0, 0);
        blackOctagon.renderer.sortingLayerName = "GUI";
        blackOctagon.renderer.sortingOrder = 2;

        // The two grey ghosts are drawn behind the black octagon and, in the spin animation, lag
        // it by 8.5 and 17 degrees.
        blackGhostOctagon1 = ((GameObject)Instantiate(radialOctagonPrefab)).GetComponent<RadialSprite>();
        blackGhostOctagon1.RadialSpriteColor = new Color32(123, 123, 123, 255);
        blackGhostOctagon1.transform.parent = octagonHolder.transform;
        blackGhostOctagon1.transform.localPosition = new Vector3(0, 0, 0);
        blackGhostOctagon1.renderer.sortingLayerName = "GUI";
        blackGhostOctagon1.renderer.sortingOrder = 1;
        blackGhostOctagon1.renderer.enabled = false;

        blackGhostOctagon2 = ((GameObject)Instantiate(radialOctagonPrefab)).GetComponent<RadialSprite>();
        blackGhostOctagon2.RadialSpriteColor = new Color32(176, 176, 176, 255);
        blackGhostOctagon2.transform.parent = octagonHolder.transform;
        blackGhostOctagon2.transform.localPosition = new Vector3(0, 0, 0);
        blackGhostOctagon2.renderer.sortingLayerName = "GUI";
        blackGhostOctagon2.renderer.sortingOrder = 0;
        blackGhostOctagon2.renderer.enabled = false;

        // On game over the blue ring shows the best result and the red ring the latest one, as
        // fractions set through RadialSpriteProgress.
        blueOctagon = ((GameObject)Instantiate(radialOctagonPrefab)).GetComponent<RadialSprite>();
        blueOctagon.RadialSpriteColor = new Color32(19, 156, 207, 255);
        blueOctagon.transform.parent = octagonHolder.transform;
        blueOctagon.transform.localPosition = new Vector3(0, 0, 0);
        blueOctagon.renderer.sortingLayerName = "GUI";
        blueOctagon.renderer.sortingOrder = 3;
        blueOctagon.renderer.enabled = false;

        redOctagon = ((GameObject)Instantiate(radialOctagonPrefab)).GetComponent<RadialSprite>();
        redOctagon.RadialSpriteColor = new Color32(251, 0, 37, 255);
        redOctagon.transform.parent = octagonHolder.transform;
        redOctagon.transform.localPosition = new Vector3(0, 0, 0);
        redOctagon.renderer.sortingLayerName = "GUI";
        redOctagon.renderer.sortingOrder = 4;
        redOctagon.renderer.enabled = false;

        // One scale on the holder enlarges all five octagons together.
        octagonHolder.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
	}

    /// <summary>
    /// True from Awake until the first Update, which uses it to deactivate the non-menu panels
    /// once.
    /// </summary>
    bool firstTimeStart;

	void Update() {
        // Deactivation waits for the first frame, after the Start calls of objects active at load
        // have run. Only the main menu panel stays active.
        if(firstTimeStart) {
            firstTimeStart = false;
            pauseScreen.gameObject.SetActive(false);
            gameScreen.gameObject.SetActive(false);
            gameOverScreen.gameObject.SetActive(false);
            finishScreen.gameObject.SetActive(false);
            creditsScreen.gameObject.SetActive(false);
            startGameScreen.gameObject.SetActive(false);
            premiumScreen.gameObject.SetActive(false);
            selectLevelScreen.gameObject.SetActive(false);
            modalScreen.gameObject.SetActive(false);
            tapControlsScreen.gameObject.SetActive(false);
            swipeControlsScreen.gameObject.SetActive(false);
            standaloneControlsScreen.gameObject.SetActive(false);
            alertViewScreen.gameObject.SetActive(false);
        }

        // Advances half a cycle per second, so the pulse repeats every two seconds.
        appStoreButtonAnimationTime += Time.deltaTime * 0.5f;

        // Keeps only the fractional part. For example, 1.03 becomes 0.03, so the curve is always
        // sampled inside 0..1.
        if(appStoreButtonAnimationTime > 1)
            appStoreButtonAnimationTime = appStoreButtonAnimationTime - (int)appStoreButtonAnimationTime;
        
        if(currentScreen == startGameScreen) {
            // A pressed button shrinks to 85% of its size; otherwise it pulses between 1 and 1.2
            // times its size, following the curve.
            if(startGameScreenGooglePlayButton.State == dfButton.ButtonState.Pressed) {
                startGameScreenGooglePlayButton.transform.localScale = googlePlayButtonDefaultScale * 0.85f;
            } else {
                startGameScreenGooglePlayButton.transform.localScale = googlePlayButtonDefaultScale * (1 + 0.2f * appStoreButtonAnimationCurve.Evaluate(appStoreButtonAnimationTime));
            }

            if(startGameScreenAppStoreButton.State == dfButton.ButtonState.Pressed) {
                startGameScreenAppStoreButton.transform.localScale = appStoreButtonDefaultScale * 0.85f;
            } else {
                startGameScreenAppStoreButton.transform.localScale = appStoreButtonDefaultScale * (1 + 0.2f * appStoreButtonAnimationCurve.Evaluate(appStoreButtonAnimationTime));
            }
        }

        // The timer keeps running on every screen, but the cut below is applied only outside the
        // game and pause screens, so a level in progress is never cut.
        timeSinceLastLevelCut += Time.deltaTime;

        if (timeSinceLastLevelCut > 60 * 60 * 24 && currentScreen != gameScreen && currentScreen != pauseScreen)
        {
            // Counts whole days elapsed. For example, 200000 s gives 2 days; 172800 s is removed
            // and 27200 s remain.
            int multiplier = (int) (timeSinceLastLevelCut / (60 * 60 * 24));
            timeSinceLastLevelCut -= multiplier * 3600 * 24;

            float elapsedTimeSinceLevelCutDate = (float)DateTime.Now.Subtract(referenceDateTime).TotalSeconds;

            // Saves "now minus the leftover", so the next Awake computes the same 27200 s
            // remainder and does not lose the partial day.
            PlayerPrefs.SetFloat("lastLevelCutTime", elapsedTimeSinceLevelCutDate - timeSinceLastLevelCut);

            // Premium players have their timer rolled over but their progress is not cut.
            if (!octagonManager.IsPremium()) {
                octagonManager.CutLevelProgress(multiplier);
                UpdateLastFinishLevelWarningLabel();
            }
        }

        // Once per second, the countdown label is refreshed, but only while the main menu is
        // showing.
        lastLevelFinishWarningRefreshTimer += Time.deltaTime;

        if (lastLevelFinishWarningRefreshTimer > 1.0f)
        {
            lastLevelFinishWarningRefreshTimer -= 1.0f;

            if (currentScreen == mainMenuScreen)
            {
                UpdateLastFinishLevelWarningLabel();
            }
        }

        // Space toggles pause during play, or dismisses the controls help if it is up. Every key
        // shortcut is ignored while the modal screen is visible.
        if(Input.GetKeyDown(KeyCode.Space) && !modalScreen.IsVisible) {
			if(currentScreen == gameScreen) {
                if (tapControlsScreen.IsVisible || swipeControlsScreen.IsVisible || standaloneControlsScreen.IsVisible)
                {
                    HideControlsHelpAndResumeGame();
                } else
                {
                    ShowPauseGame();
                }
			} else if(currentScreen == pauseScreen) {
				ResumeGame();
			}
		} else if(Input.GetKeyDown(KeyCode.Return) && !modalScreen.IsVisible) {
            if (alertViewScreen.IsVisible) {
                AlertViewRightButtonPressed();
            } else {
                if (currentScreen == gameScreen) {
                    if (tapControlsScreen.IsVisible || swipeControlsScreen.IsVisible || standaloneControlsScreen.IsVisible) {
                        HideControlsHelpAndResumeGame();
                    }
                } else if (currentScreen == pauseScreen) {
                    ShowStartGame();
                } else if (currentScreen == gameOverScreen) {
                    RestartLevel();
                } else if (currentScreen == finishScreen) {
                    PlayNextLevel();
                } else if (currentScreen == startGameScreen) {
                    PlayNextLevel();
                } else if (currentScreen == selectLevelScreen) {
                    StartSelectedLevel();
                } else if (currentScreen == mainMenuScreen) {
                    ShowStartGame();
                }
            }
		} else if(Input.GetKeyUp(KeyCode.Escape) && !modalScreen.IsVisible) {
            // Escape is read on key release and acts as "back": it declines an open alert, pauses
            // play, returns toward the start screen or main menu, and quits the application from
            // the main menu.
            if (alertViewScreen.IsVisible) {
                AlertViewLeftButtonPressed();
            } else {
                if (currentScreen == gameScreen) {
                    if (tapControlsScreen.IsVisible || swipeControlsScreen.IsVisible || standaloneControlsScreen.IsVisible) {
                        HideControlsHelpAndResumeGame();
                    } else {
                        ShowPauseGame();
                    }
                } else if (currentScreen == pauseScreen) {
                    ShowStartGame();
                } else if (currentScreen == gameOverScreen) {
                    ShowStartGame();
                } else if (currentScreen == finishScreen) {
                    ShowStartGame();
                } else if (currentScreen == startGameScreen) {
                    ShowMainMenu();
                } else if (currentScreen == selectLevelScreen) {
                    ShowStartGame();
                } else if (currentScreen == creditsScreen) {
                    ShowMainMenu();
                } else if (currentScreen == premiumScreen) {
                    ShowMainMenu();
                } else if (currentScreen == mainMenuScreen) {
                    Application.Quit();
                }
            }
		}

		// During play none of the menu wheel input or octagon animation below is needed, so the
		// method stops here.
		if(currentScreen == gameScreen)
			return;

		// A new press resets the fling speed and the recorded movement, and remembers which screen
		// received the press.
		if(Input.GetMouseButtonDown(0)) {
			mouseStartPos = Input.mousePosition;
			
			mouseLastPos = Input.mousePosition;
			
			octagonSpinVelocity = 0;
            
            mouseDownScreen = currentScreen;
            
			mouseDeltaPos = new Vector3(0, 0, 0);
		}
		
		if(Input.GetMouseButtonUp(0)) {
			// All distances are scaled to the 640-unit reference height. For example, on a 1280 px
			// tall screen an 18 px movement is 9 units, which counts as a tap. Presses within 100
			// units of the right edge are excluded from the tap.
			if((Input.mousePosition - mouseStartPos).magnitude * 640 / Screen.height < 10 && currentScreen == mouseDownScreen && (Screen.width - Input.mousePosition.x) * 640 / Screen.height > 100) {
				if(currentScreen == selectLevelScreen) {
					StartSelectedLevel();
				} else if(currentScreen == mainMenuScreen) {
					ShowStartGame();
				}
			} else {
				// A release that is not a tap becomes a fling. For example, a last movement of 40
				// px on a 640 px screen gives 20 degrees per fixed step; the speed is clamped to
				// ±180.
				octagonSpinVelocity = mouseDeltaPos.y * 0.5f * 640 / Screen.height;
					if(octagonSpinVelocity > 180) {
					octagonSpinVelocity = 180;
				} else if(octagonSpinVelocity < -180) {
					octagonSpinVelocity = -180;
				}
			}
		}
		
		if(Input.GetMouseButton(0)) {
			Vector3 newDelta = Input.mousePosition - mouseLastPos;
			
			// Frames with almost no vertical movement keep the previous delta, so the fling speed
			// reflects the last real motion.
			if(newDelta.y >= 0.01f || newDelta.y <= -0.01f) {
				mouseDeltaPos = newDelta;
			}
			
			// Dragging rotates directly: 320 px on a 640 px tall screen turns the octagon 160
			// degrees, almost one slot.
			octagonAngle += (Input.mousePosition - mouseLastPos).y * 0.5f * 640 / Screen.height;
		}
		
		mouseLastPos = Input.mousePosition;

        // On these screens the octagons spin by themselves instead of following the mouse, and
        // tilt with the gyro camera.
        if(currentScreen == startGameScreen || currentScreen == finishScreen || currentScreen == gameOverScreen || currentScreen == pauseScreen) {
            float tmpOctagonAngle = Time.timeSinceLevelLoad * 0.76f;
            // Uses the fractional part of 0.76 turns per second, inverted and converted to
            // degrees. For example, at t = 1 s, 0.76 gives (1 - 0.76) * 360 = 86.4 degrees.
            tmpOctagonAngle = (1 - (tmpOctagonAngle - Mathf.Floor(tmpOctagonAngle))) * 360;
            Vector3 angles = new Vector3(tmpOctagonAngle, 0, 0);
            blackOctagon.transform.localEulerAngles = angles;
            blueOctagon.transform.localEulerAngles = angles;
            redOctagon.transform.localEulerAngles = angles;
            // Each ghost trails the one before it by another 8.5 degrees, giving the 0, 8.5 and 17
            // degree offsets.
            angles.x += 8.5f;
            blackGhostOctagon1.transform.localEulerAngles = angles;
            angles.x += 8.5f;
            blackGhostOctagon2.transform.localEulerAngles = angles;

            // tilt octagons
            Vector3 dir = gyroController.cameraForwardDir;
            // Negating x and y of the camera's forward direction tilts the holder so it faces back
            // toward the camera as the gyro moves.
            dir.x *= -1;
            dir.y *= -1;
            octagonHolder.transform.localRotation = Quaternion.LookRotation(dir, new Vector3(0, 1, 0));

            // A larger tilt factor pushes the octagons farther from the camera, starting from the
            // resting distance of 2.
            float octagonHolderZdist = 2 + gyroController.tiltFactor * 0.7f;
            octagonHolder.transform.localPosition = new Vector3(0, 0, octagonHolderZdist);
        }
	}
	
	/// <summary>
	/// Applies the fling speed at a fixed rate and maps the wheel angle to a level or a mode.
	/// </summary>
	void FixedUpdate() {
        // animate octagons in select level panel
		if(currentScreen == selectLevelScreen) {
			// The select-level wheel has one slot per finished level plus one for the next new
			// level.
			octagonAngle += octagonSpinVelocity;

			if(octagonAngle > (octagonManager.GetHighestFinishedLevelIndex() + 1) * 180 + 90) { // (-0.5; numFinishedLevels + 0.5)
				// Only one 180-degree step is applied per call, which is enough because the speed
				// is clamped to ±180 per step.
				octagonAngle -= 180;
			} else if(octagonAngle < -90) {
				octagonAngle += 180;
			}
			
			Vector3 angle = new Vector3(octagonAngle, 0, 0);
			
			blackOctagon.transform.localEulerAngles = angle;
			
			int centerIndex = (int)Mathf.Floor(angle.x / 180 + 0.5f); // (0 -> numFinishedLevels + 1)
			// Clamping keeps the chosen index valid even while the angle is outside the slot
			// range.
			if(centerIndex < 0) {
				centerIndex = 0;
			} else if(centerIndex > octagonManager.GetHighestFinishedLevelIndex() + 1) {
				centerIndex = octagonManager.GetHighestFinishedLevelIndex() + 1;
			}
			
			selectedLevelIndex = centerIndex;
			
            // The last slot is the first unfinished level and is labelled "NEW"; earlier slots
            // show a 1-based level number.
            selectLevelScreenLevelLabel.Text = (octagonManager.GetHighestFinishedLevelIndex() + 1 == centerIndex) ? "NEW" : (centerIndex + 1).ToString();
			
			// A 1% decay per fixed step. Once the speed falls below 0.001 it is zeroed so the
			// wheel fully stops.
			octagonSpinVelocity *= 0.99f;
			
			if(Mathf.Abs(octagonSpinVelocity) < 0.001f) {
				octagonSpinVelocity = 0;
			}				
		} else if(currentScreen == mainMenuScreen) {
			octagonAngle += octagonSpinVelocity;

            // The main-menu wheel has only two slots, so the angle is kept within -90..270.
            if (octagonAngle > 180 + 90) {
				octagonAngle -= 180;
			} else if(octagonAngle < -90) {
				octagonAngle += 180;
			}
			
			Vector3 angle = new Vector3(octagonAngle, 0, 0);
			
			blackOctagon.transform.localEulerAngles = angle;
			
			int centerIndex = (int)Mathf.Floor(angle.x / 180 + 0.5f);

            // Angles below 90 choose classic and higher angles choose endless. The mode is written
            // on every fixed step while the main menu is showing.
            if (centerIndex <= 0) {
				mainMenuScreenClassicPanel.Show();
				mainMenuScreenEndlessPanel.Hide();
				
				octagonManager.SetEndlessMode(false);
            }
            else {
				mainMenuScreenClassicPanel.Hide();
				mainMenuScreenEndlessPanel.Show();
				
				octagonManager.SetEndlessMode(true);
			}
			
			octagonSpinVelocity *= 0.99f;
			
			if(Mathf.Abs(octagonSpinVelocity) < 0.001f) {
				octagonSpinVelocity = 0;
			}						
        }
	}
	
	void OnDestroy() {
		// Clears the static reference so Instance is null once this component is destroyed.
		instance = null;
	}

	/// <summary>
	/// Turns GUI coordinates at 640 reference height, with y measured downward, into world space.
	/// For example, on a 1280 px tall screen (45,45,10) becomes pixel (90,1190) at depth 10.
	/// </summary>
	Vector3 guiScreenPosToCameraPos(Vector3 guiPos) {
		return mainCamera.ScreenToWorldPoint(new Vector3(Screen.height / 640f * guiPos.x, Screen.height - Screen.height / 640f * guiPos.y, guiPos.z));
	}
	
	void ShowGameScore(bool show) {
        gameScore.SetActive(show);
	}
	
	/// <summary>
	/// The only screen-switching routine: it deactivates the old panel, activates the new one, and
	/// sets the score, octagons, logo, mini octagons and premium corner for the new screen.
	/// </summary>
	void SetAndShowCurrentScreen(dfPanel screen) {
		currentScreen.Hide();
		currentScreen.gameObject.SetActive(false);
		
		currentScreen = screen;
		currentScreen.gameObject.SetActive(true);
		currentScreen.Show();

		ShowGameScore(currentScreen == gameScreen);

        // Every octagon is switched off first, so each branch below only lists what its screen
        // needs.
        blackOctagon.renderer.enabled = false;
        blackGhostOctagon1.renderer.enabled = false;
        blackGhostOctagon2.renderer.enabled = false;
        blueOctagon.renderer.enabled = false;
        redOctagon.renderer.enabled = false;

        if (currentScreen == startGameScreen || currentScreen == finishScreen || currentScreen == pauseScreen)
        {
            blackOctagon.renderer.enabled = true;
            blackGhostOctagon1.renderer.enabled = true;
            blackGhostOctagon2.renderer.enabled = true;
        }

        if (currentScreen == gameOverScreen)
        {
            blackOctagon.renderer.enabled = true;
            blueOctagon.renderer.enabled = true;
            redOctagon.renderer.enabled = true;
        }

        if (currentScreen == mainMenuScreen || currentScreen == selectLevelScreen)
        {
            blackOctagon.renderer.enabled = true;
        }

        // The logo and the first set of mini octagons appear only on the main menu, and the
        // credits minis appear only on the credits screen.
        octagonLogo.IsVisible = (currentScreen == mainMenuScreen);

        startGameScreenMiniOctagons.SetActive(currentScreen == mainMenuScreen);
        creditsScreenMiniOctagons.SetActive(currentScreen == creditsScreen);

        // The upgrade corner appears only to non-premium players, and only on the menu, start,
        // finish and game-over screens.
        premiumCorner.IsVisible = (!octagonManager.IsPremium() && (currentScreen == mainMenuScreen || currentScreen == startGameScreen || currentScreen == finishScreen || currentScreen == gameOverScreen));
	}
	
	void UpdatePositionForSidePanelButtons(List<dfButton> sidePanelButtons) {
		// Buttons are 64 units tall with 38 units between them, and the stack is centred
		// vertically. For example, with a fixed height of 640 and 3 buttons, (640 - 192 - 76) / 2
		// = 186, so y is -186, -288 and -390.
		int y = -(dfUIRootManager.FixedHeight - sidePanelButtons.Count * 64 - (sidePanelButtons.Count-1) * 38)/2;
		foreach(dfButton button in sidePanelButtons) {
			Vector3 pos = button.Position;
			pos.y = y; 
			button.Position = pos; 
			y -= 102;
		}
	}
	
	/// <summary>
	/// Percent of the level length, capped at 100. For example, 42.5 of 100 gives "42.50%".
	/// </summary>
	string FormatScoreDistanceToText(float distance) {
		return Mathf.Min(100, distance / octagonManager.GetLevelLength() * 100).ToString("0.00") + "%";
	}
	
	/// <summary>
	/// For example, 125.5 s gives "2 min 05.50 sec", and 5.5 s gives "5.50 sec".
	/// </summary>
	string FormatScoreTimeToText(float time) {
		int minutes = (int)(time / 60);
		float seconds = time - (minutes * 60);
		
		if(minutes > 0) {
			return minutes + " min " + seconds.ToString("00.00") + " sec";
		} else {
			return seconds.ToString("0.00") + " sec";
		}
	}
	
	/// <summary>
	/// Shows the controls help for the first three starts of a level. Level audio starts here only
	/// when the help is skipped; otherwise HideControlsHelpAndResumeGame starts it.
	/// </summary>
	void ShowControlsHelpIfNeeded() {
		if(octagonManager.GetControlsHelpShownCount() < 3) {			
			octagonManager.SetControlsHelpShownCount(octagonManager.GetControlsHelpShownCount() + 1);
			
			// Runs after the caller has switched to the game screen, so hiding the game screen and
			// score here is not undone by that switch.
			standaloneControlsScreen.gameObject.SetActive(true);
			standaloneControlsScreen.Show();
			
			player.enabled = false;
						
			ShowGameScore(false);
			gameScreen.Hide();
		} else {
			AudioManager.Instance.StartLevel();
		}
	}
	
	string CurrentLeaderboardID() {
		return octagonManager.IsEndlessMode() ? "LEADERBOARD_ID_ENDLESS" : "LEADERBOARD_ID_CLASSIC";
	}
	
	bool IsEndlessLeaderboardID(string leaderboardID) {
		return leaderboardID.Equals("LEADERBOARD_ID_ENDLESS", StringComparison.Ordinal);
	}
	
	/// <summary>
	/// Resumes music paused by ShowEveryplaySharing before the sharing modal opened.
	/// </summary>
	public void OnEveryplayWasClosed() {
		AudioManager.Instance.ResumeMusic();
	}

	public void OnEveryplayReadyForRecording(bool enabled) {
		Debug.Log("Everyplay enabled = " + enabled);
	}
	
	#region Button events
    public void UpdateLastFinishLevelWarningLabel() {
        // Time left until the next cut, clamped at zero. For example, 72030 s elapsed leaves 14370
        // s, which is 3 h and 59 min, shown as "03:59".
        float timeToWarningCut = 60 * 60 * 24 - timeSinceLastLevelCut;

        if (timeToWarningCut < 0)
            timeToWarningCut = 0;

		int hourCnt = (int) (timeToWarningCut / 3600);
        timeToWarningCut -= hourCnt * 3600;
		int minCnt = (int) (timeToWarningCut / 60);
        timeToWarningCut -= minCnt * 60;
        mainMenuScreenWarningTimeLabel.Text = hourCnt.ToString("00") + ":" + minCnt.ToString("00");

		// The warning appears only after at least one level has been finished, and only for
		// non-premium players.
		mainMenuScreenWarningPanel.IsVisible = (octagonManager.GetHighestFinishedLevelIndex() > -1 && !octagonManager.IsPremium());
    }

	public void UpdateScoreLabel(float elapsedTime, float distanceTraveled) {
		// Remembered so the pause screen can show the time reached.
		lastElapsedTime = elapsedTime;
		
		if(octagonManager.IsEndlessMode()) {
            // Endless mode shows m:ss.cc. For example, 75.5 s gives minutes 1, seconds 15,
            // hundredths 50, written as "1", "1", "5", "5", "0" and "s".
            int minutes = (int) (elapsedTime / 60);
            float seconds = elapsedTime - (minutes * 60);
            int secondsInt = Mathf.FloorToInt(seconds);
            int secondsFract = Mathf.FloorToInt((seconds - secondsInt) * 100);
            scoreText1.text = minutes.ToString();
            // Below ten seconds the tens slot is "0" once a minute has passed, and empty before
            // that.
            scoreText3.text = (secondsInt < 10) ? ((minutes == 0) ? string.Empty : "0") : (secondsInt / 10).ToString();
            scoreText4.text = (secondsInt % 10).ToString();
            scoreText6.text = (secondsFract / 10).ToString();
            scoreText7.text = (secondsFract % 10).ToString();
            scoreText8.text = "s";

            float pos = 0;
            // An empty tens slot shifts the following slots left by one slot width (0.97) so no
            // gap remains.
            if (scoreText3.text == string.Empty) {
                pos = -0.97f;
            }

            // Under a minute the minute slots are hidden and the layout starts at the tens slot;
            // from a minute on, all eight slots are shown at wider fixed offsets.
            if (minutes == 0) {
                scoreText1.renderer.enabled = false;
                scoreText2.renderer.enabled = false;
                scoreText3.renderer.enabled = true;
                scoreText4.renderer.enabled = true;
                scoreText5.renderer.enabled = true;
                scoreText6.renderer.enabled = true;
                scoreText7.renderer.enabled = true;
                scoreText8.renderer.enabled = true;

                scoreText3.transform.localPosition = new Vector3(0, 0, 0);
                scoreText4.transform.localPosition = new Vector3(0.97f + pos, 0, 0);
                scoreText5.transform.localPosition = new Vector3(1.82f + pos, 0, 0);
                scoreText6.transform.localPosition = new Vector3(2.67f + pos, 0, 0);
                scoreText7.transform.localPosition = new Vector3(3.64f + pos, 0, 0);
                scoreText8.transform.localPosition = new Vector3(4.61f + pos, 0, 0);
            } else {
                scoreText1.renderer.enabled = true;
                scoreText2.renderer.enabled = true;
                scoreText3.renderer.enabled = true;
                scoreText4.renderer.enabled = true;
                scoreText5.renderer.enabled = true;
                scoreText6.renderer.enabled = true;
                scoreText7.renderer.enabled = true;
                scoreText8.renderer.enabled = true;

                scoreText1.transform.localPosition = new Vector3(0, 0, 0);
                scoreText2.transform.localPosition = new Vector3(1.3f, 0, 0);
                scoreText3.transform.localPosition = new Vector3(3.3f, 0, 0);
                scoreText4.transform.localPosition = new Vector3(4.27f, 0, 0);
                scoreText5.transform.localPosition = new Vector3(5.12f, 0, 0);
                scoreText6.transform.localPosition = new Vector3(5.97f, 0, 0);
                scoreText7.transform.localPosition = new Vector3(6.94f, 0, 0);
                scoreText8.transform.localPosition = new Vector3(7.91f, 0, 0);
            }
		} else {
            // Classic mode shows percent of the level length with two decimals. For example,
            // 42.57% gives "4", "2", "5", "7" and "%".
            float distancePercent = Mathf.Min(100, distanceTraveled / octagonManager.GetLevelLength() * 100);
            int percentInt = Mathf.FloorToInt(distancePercent);
            int percentFract = Mathf.FloorToInt((distancePercent - percentInt) * 100);
            scoreText3.text = (percentInt < 10) ? string.Empty : (percentInt / 10).ToString();
            scoreText4.text = (percentInt % 10).ToString();
            scoreText6.text = (percentFract / 10).ToString();
            scoreText7.text = (percentFract % 10).ToString();
            scoreText8.text = "%";

            // At 100% the whole readout is hidden.
            if (distancePercent >= 100) {
                scoreText1.renderer.enabled = false;
                scoreText2.renderer.enabled = false;
                scoreText3.renderer.enabled = false;
                scoreText4.renderer.enabled = false;
                scoreText5.renderer.enabled = false;
                scoreText6.renderer.enabled = false;
                scoreText7.renderer.enabled = false;
                scoreText8.renderer.enabled = false;
            } else {
                scoreText1.renderer.enabled = false;
                scoreText2.renderer.enabled = false;
                scoreText3.renderer.enabled = true;
                scoreText4.renderer.enabled = true;
                scoreText5.renderer.enabled = true;
                scoreText6.renderer.enabled = true;
                scoreText7.renderer.enabled = true;
                scoreText8.renderer.enabled = true;
            }

            float pos = 0;
            if (scoreText3.text == string.Empty) {
                pos = -0.97f;
            }

            scoreText3.transform.localPosition = new Vector3(0, 0, 0);
            scoreText4.transform.localPosition = new Vector3(0.97f + pos, 0, 0);
            scoreText5.transform.localPosition = new Vector3(1.82f + pos, 0, 0);
            scoreText6.transform.localPosition = new Vector3(2.67f + pos, 0, 0);
            scoreText7.transform.localPosition = new Vector3(3.64f + pos, 0, 0);
            scoreText8.transform.localPosition = new Vector3(4.77f + pos, 0, 0);
		}
	}
	
	/// <summary>
	/// Pauses recording, switches to the pause screen and puts the scene into its menu state.
	/// </summary>
	public void ShowPauseGame() {
		Everyplay.PauseRecording();
		
		SetAndShowCurrentScreen(pauseScreen);
		
		player.enabled = false;
		player.HideGameplayObjects();
		octagonManager.HideOctagon();

		AudioManager.Instance.PauseGame();
		
		lensManager.backgroundLensParticleSystem.renderer.enabled = false;
		stripsManager.EnableMenuStyle(true);
		
		gyroController.EnableRotation = true;
				
		if(octagonManager.IsEndlessMode()) {
			pauseScreenHeaderLabel.Text = "TIME <b>" + FormatScoreTimeToText(lastElapsedTime) + "</b>";
		} else {			
			// A level at or below the highest finished index is a replay, so its header is
			// prefixed with "PRACTICE".
			pauseScreenHeaderLabel.Text = ((octagonManager.GetCurrentLevelIndex() <= octagonManager.GetHighestFinishedLevelIndex()) ? "PRACTICE " : string.Empty) + "LEVEL <b>" + (octagonManager.GetCurrentLevelIndex() + 1) + "</b>";
		}
	}
	
	/// <summary>
	/// Resumes recording and turns on the player, the octagon level, the lens particles and game
	/// audio.
	/// </summary>
	public void ResumeGame() {
		Everyplay.ResumeRecording();
		
		SetAndShowCurrentScreen(gameScreen);
	
		player.enabled = true;
		player.ShowGameplayObjects();
		octagonManager.ShowOctagon();
		
		AudioManager.Instance.ResumeGame();
		
		lensManager.backgroundLensParticleSystem.renderer.enabled = true;
		stripsManager.EnableMenuStyle(false);
		
		gyroController.EnableRotation = false;
	}
	
	/// <summary>
	/// Leaving from pause lands on the start screen with the main menu music playing.
	/// </summary>
	public void QuitGame() {
		player.HideFountainLensParticleSystem();
		
		AudioManager.Instance.EnterMainMenu();
		
		ShowStartGame();		
	}
	
	/// <summary>
	/// Fills the shared alert panel; the right button then quits the application.
	/// </summary>
	public void AskToQuitApplication() {
		alertViewType = AlertViewType.QuitApplication;
		
		alertViewTitleLabel.Text = "QUIT GAME";
		alertViewMessageLabel.Text = "Do you really want to quit a game?";
		alertViewLeftButton.Text = "no";
		alertViewRightButton.Text = "quit";
		
		alertViewScreen.gameObject.SetActive(true);
		alertViewScreen.Show();
	}
	
	public void ShowEveryplay() {
		if(!Everyplay.IsSupported())
			return;
		
		Everyplay.Show();		
	}
	
	/// <summary>
	/// Falls back to the plain Everyplay view while recording isn't ready, and pauses music before
	/// opening the sharing modal.
	/// </summary>
	public void ShowEveryplaySharing() {
		if(!Everyplay.IsSupported())
			return;

		if(!everyplayReadyForRecording) {
			ShowEveryplay();
			return;
		}
		
		Everyplay.SetMetadata("level", octagonManager.GetLastPlayedLevelIndex());
		
		AudioManager.Instance.PauseMusic();
		Everyplay.ShowSharingModal();
	}
	
	public void ShowGameCenter() {
	}
		
	public void ShowTwitter() {
	}
	
	/// <summary>
	/// Each share method builds its text and passes it to ShareMessage along with the store page
	/// chosen in Start.
	/// </summary>
	public void ShowGeneralShare() {
		ShareMessage("You will both love&hate this game! Octagon - A Minimal Arcade Game with Maximum Challenge - " + playStorePageURL + " #octagongame");
	}
	
	public void ShowFinishedLevelShare() {
		ShareMessage("I reached level " + octagonManager.GetCurrentLevelIndex() + " in Octagon! Dare to beat me? " + playStorePageURL + " #octagongame");
	}
	
	public void ShowEndlessLevelTimeShare() {
		ShareMessage("I last " + FormatScoreTimeToText(octagonManager.GetLastLevelTime()) + " in Octagon! Dare to beat me? " + playStorePageURL + " #octagongame");
	}
	
	/// <summary>
	/// Flips the sound setting and swaps the speaker sprite to match it.
	/// </summary>
	public void ToggleSound() {
		if(AudioManager.Instance.IsSoundEnabled()) {
			mainMenuScreenSoundButton.BackgroundSprite = "wSBSpeakerOff_r";
			AudioManager.Instance.SetSoundEnabled(false);
		} else {
			mainMenuScreenSoundButton.BackgroundSprite = "wSBSpeakerOn_r";			
			AudioManager.Instance.SetSoundEnabled(true);
		}
	}
	
	/// <summary>
	/// Retries the current level. Only endless mode regenerates the level; classic replays it
	/// unchanged.
	/// </summary>
	public void RestartLevel() {
		Everyplay.StopRecording();
		
		// The screen switch comes before ShowControlsHelpIfNeeded because that helper hides the
		// game screen and score again when it shows help.
		SetAndShowCurrentScreen(gameScreen);

		octagonManager.CheckCurrentLevelIndex();

		player.enabled = true;
		player.ShowGameplayObjects();
		player.ResetPlayer();
		if(octagonManager.IsEndlessMode()) {
			octagonManager.RegenerateLevel();
		}
		octagonManager.ShowOctagon();
		
		lensManager.backgroundLensParticleSystem.renderer.enabled = true;
		stripsManager.EnableMenuStyle(false);
		
		gyroController.EnableRotation = false;
		ShowControlsHelpIfNeeded();

		if(everyplayReadyForRecording) {
			Everyplay.StartRecording();
		}
	}

    /// <summary>
    /// Storing the key stops ShowGameOver from showing the regenerate hint again.
    /// </summary>
    public void RegenerateAndRestartLevelFromSidebar() {
        PlayerPrefs.SetInt("regenerateLevelHelpShown", 1);
        gameOverScreenRegenerateButtonHelp.Hide();

        RegenerateAndRestartLevel();
    }
	
	/// <summary>
	/// Like RestartLevel, but it regenerates the level in every mode.
	/// </summary>
	public void RegenerateAndRestartLevel() {
		Everyplay.StopRecording();
		
		SetAndShowCurrentScreen(gameScreen);

		octagonManager.CheckCurrentLevelIndex();
		
		player.enabled = true;
		player.ShowGameplayObjects();
		player.ResetPlayer();
		octagonManager.RegenerateLevel();
		octagonManager.ShowOctagon();
		
		lensManager.backgroundLensParticleSystem.renderer.enabled = true;
		stripsManager.EnableMenuStyle(false);
		
		gyroController.EnableRotation = false;
		ShowControlsHelpIfNeeded();
		
		if(everyplayReadyForRecording) {
			Everyplay.StartRecording();
		}
	}
	
	/// <summary>
	/// Starts play with a regenerated level. Unlike the restart methods, it does not stop any
	/// recording first.
	/// </summary>
	public void PlayNextLevel() {		
		SetAndShowCurrentScreen(gameScreen);

		octagonManager.CheckCurrentLevelIndex();
		
		player.enabled = true;
		player.ShowGameplayObjects();
		player.ResetPlayer();
		octagonManager.RegenerateLevel();
		octagonManager.ShowOctagon();

		lensManager.backgroundLensParticleSystem.renderer.enabled = true;
		stripsManager.EnableMenuStyle(false);
		
		gyroController.EnableRotation = false;
		ShowControlsHelpIfNeeded();
		
		if(everyplayReadyForRecording) {
			Everyplay.StartRecording();
		}
	}
	
	/// <summary>
	/// Stops recording, enters the menu state and fills the results for the current mode, then
	/// restacks the visible side buttons.
	/// </summary>
	public void ShowGameOver(float elapsedTime, float distanceTraveled) {
		Everyplay.StopRecording();
		
		SetAndShowCurrentScreen(gameOverScreen);

		player.enabled = false;
		player.HideGameplayObjects();
		octagonManager.HideOctagon();

		AudioManager.Instance.GameOver();
		
		lensManager.backgroundLensParticleSystem.renderer.enabled = false;
		stripsManager.EnableMenuStyle(true);
		
		gyroController.EnableRotation = true;
		
        // The regenerate hint appears only in classic mode, until the sidebar regenerate button
        // has been used once.
        gameOverScreenRegenerateButtonHelp.IsVisible = !PlayerPrefs.HasKey("regenerateLevelHelpShown") && !octagonManager.IsEndlessMode();
		
		if(octagonManager.IsEndlessMode()) {
			gameOverScreenRegenerateButton.Hide();
			gameOverScreenHeaderLabel.Hide();
			// SetAndShowCurrentScreen turned the black octagon on for game over; endless mode
			// turns it off again to show only the two rings.
			blackOctagon.renderer.enabled = false;
			
			blueOctagon.RadialSpriteProgress = 1;
			// Blue is full, marking the best time, and red is this run as a fraction of it. For
			// example, 30 s against a best of 60 s fills half the ring.
			redOctagon.RadialSpriteProgress = elapsedTime / octagonManager.GetLongestTime();
			
			string text = string.Empty;
			// A time equal to or above the stored best is shown as a new best.
			if(elapsedTime < octagonManager.GetLongestTime()) {
				text = "<span style=\"color: #686D7F\">BEST </span><b><span style=\"color: #139CCF; character-spacing:3\">" + FormatScoreTimeToText(octagonManager.GetLongestTime()) + "</span></b>";				
				gameOverScreenResultsBestLabel.Text = text;
				gameOverScreenResultsBestLabel.Show();
				gameOverScreenResultsNewBestLabel.Hide();
			} else {
				text = "<span style=\"color: #FB0025\">NEW BEST</span>";
				gameOverScreenResultsNewBestLabel.Text = text;
				gameOverScreenResultsNewBestLabel.Show();
				gameOverScreenResultsBestLabel.Hide();
			}		
			
			text = "<span style=\"color: #686D7F\">LAST </span><b><span style=\"color: #FB0025; character-spacing:3\">" + FormatScoreTimeToText(elapsedTime) + "</span></b>";				
			gameOverScreenResultsLastLabel.Text = text;
		} else {			
			gameOverScreenRegenerateButton.Show();
			gameOverScreenHeaderLabel.Show();
			
			gameOverScreenHeaderLabel.Text = ((octagonManager.GetCurrentLevelIndex() <= octagonManager.GetHighestFinishedLevelIndex()) ? "PRACTICE " : string.Empty) + "LEVEL <b>" + (octagonManager.GetCurrentLevelIndex() + 1) + "</b>";

			// Both rings are fractions of the level length: blue for the best distance, red for
			// this run.
			blueOctagon.RadialSpriteProgress = octagonManager.GetLongestDistance() / octagonManager.GetLevelLength();
			redOctagon.RadialSpriteProgress = distanceTraveled / octagonManager.GetLevelLength();
			
			string text = string.Empty;
			if(distanceTraveled < octagonManager.GetLongestDistance()) {
				text = "<span style=\"color: #686D7F\">BEST </span><b><span style=\"color: #139CCF; character-spacing:3\">" + FormatScoreDistanceToText(octagonManager.GetLongestDistance()) + "</span></b>";				
				gameOverScreenResultsBestLabel.Text = text;
				gameOverScreenResultsBestLabel.Show();
				gameOverScreenResultsNewBestLabel.Hide();
			} else {
				text = "<span style=\"color: #FB0025\">NEW BEST</span>";
				gameOverScreenResultsNewBestLabel.Text = text;
				gameOverScreenResultsNewBestLabel.Show();
				gameOverScreenResultsBestLabel.Hide();
			}		
			
			text = "<span style=\"color: #686D7F\">LAST </span><b><span style=\"color: #FB0025; character-spacing:3\">" + FormatScoreDistanceToText(distanceTraveled) + "</span></b>";				
			gameOverScreenResultsLastLabel.Text = text;
		}
			
		List<dfButton> visibleSidePanelButtons = new List<dfButton>();
		foreach(dfButton button in gameOverScreenSidePanelButtons) {
			if(button.IsVisible)
				visibleSidePanelButtons.Add(button);
		}
		UpdatePositionForSidePanelButtons(visibleSidePanelButtons);
	}
	
	/// <summary>
	/// Finishing a level restarts the 24-hour cut timer and saves the restart time.
	/// </summary>
	public void ShowFinish() {
        Everyplay.StopRecording();

        timeSinceLastLevelCut = 0;
        float elapsedTimeSinceLevelCutDate = (float)DateTime.Now.Subtract(referenceDateTime).TotalSeconds;
        PlayerPrefs.SetFloat("lastLevelCutTime", elapsedTimeSinceLevelCutDate);

		SetAndShowCurrentScreen(finishScreen);

		player.enabled = false;
		player.HideGameplayObjects();
		octagonManager.HideOctagon();

		AudioManager.Instance.Finish();
		
		lensManager.backgroundLensParticleSystem.renderer.enabled = false;
		stripsManager.EnableMenuStyle(true);
		
		gyroController.EnableRotation = true;
				
		// The current index differs from the last played one only when this finish moved progress
		// forward; otherwise the run was practice.
		bool freshLevelFinished = octagonManager.GetCurrentLevelIndex() != octagonManager.GetLastPlayedLevelIndex();
		
		finishScreenHeaderLabel.Text = (freshLevelFinished ? string.Empty : "PRACTICE ") + "LEVEL <b><span style=\"color: #FB0025\">" + (octagonManager.GetLastPlayedLevelIndex() + 1) + "</span></b>";
        
		string[] congratzLabels = {"CRITICAL HIT!", "EPIC!", "AMAZEBALLS!", "WHAT A BELTER!", "BRILLIANT!", "PERFECTION!", "CHECK YOU OUT!", "THAT'S HOW IT'S DONE!"};  
		
		// Rounds a value from 0 to 7 to pick one of the eight labels.
		finishScreenCongratzLabel.Text = congratzLabels[(int) (UnityEngine.Random.value * (congratzLabels.Length - 1) + 0.5f)];
        
        finishScreenFooterLabel.Text = (freshLevelFinished ? "PRESS ENTER TO PLAY NEXT" : "PRESS ENTER TO PRACTICE NEXT");

		List<dfButton> visibleSidePanelButtons = new List<dfButton>();
		foreach(dfButton button in finishScreenSidePanelButtons) {
			if(button.IsVisible)
				visibleSidePanelButtons.Add(button);
		}
		UpdatePositionForSidePanelButtons(visibleSidePanelButtons);
		
		finishScreenWarningLabel.IsVisible = !octagonManager.IsPremium();
		// Adding 3 lifts any count of zero or more to 3 or above, so ShowControlsHelpIfNeeded
		// stops showing help after a finish.
		octagonManager.SetControlsHelpShownCount(octagonManager.GetControlsHelpShownCount() + 3);
	}
	
	public void ShowStartGame() {
        // Endless mode requires premium. Without it, the mode is switched back to classic and the
        // premium screen opens in place of the start screen.
        if (octagonManager.IsEndlessMode() && !octagonManager.IsPremium()) {
            octagonManager.SetEndlessMode(false);
            ShowPremium();
            return;
        }

		SetAndShowCurrentScreen(startGameScreen);

        appStoreButtonAnimationTime = 0;
		
		if(octagonManager.IsEndlessMode()) {
			startGameScreenClassicSidePanel.Hide();
			startGameScreenEndlessSidePanel.Show();
			startGameScreenHeaderLabel.Text = "<span style=\"color: #686D7F\">BEST TIME</span> <b><span style=\"color: #FB0025\">" + FormatScoreTimeToText(octagonManager.GetLongestTime()) + "</span></b>";
			startGameScreenHeaderLabel.Show();
			startGameScreenHeaderPracticeLabel.Hide();
			
			List<dfButton> visibleSidePanelButtons = new List<dfButton>();
			foreach(dfButton button in startGameScreenEndlessSidePanelButtons) {
				if(button.IsVisible)
					visibleSidePanelButtons.Add(button);
			}
			UpdatePositionForSidePanelButtons(visibleSidePanelButtons);
		} else {
			startGameScreenClassicSidePanel.Show();
			startGameScreenEndlessSidePanel.Hide();
			// Replaying a finished level shows a practice header; otherwise the header shows how
			// many levels are finished.
			if(octagonManager.GetCurrentLevelIndex() <= octagonManager.GetHighestFinishedLevelIndex()) {
				startGameScreenHeaderPracticeLabel.Text = "<span style=\"color: #FB0025\">PRACTICE LEVEL <b>" + (octagonManager.GetCurrentLevelIndex() + 1) + "</b></span>";
				startGameScreenHeaderPracticeLabel.Show();
				startGameScreenHeaderLabel.Hide();
			} else {
				startGameScreenHeaderLabel.Text = "<span style=\"color: #686D7F\">LEVELS FINISHED</span> <b><span style=\"color: #FB0025\">" + (octagonManager.GetHighestFinishedLevelIndex() + 1) + "</span></b>";
				startGameScreenHeaderLabel.Show();
				startGameScreenHeaderPracticeLabel.Hide();
			}
			
			List<dfButton> visibleSidePanelButtons = new List<dfButton>();
			foreach(dfButton button in startGameScreenClassicSidePanelButtons) {
				if(button.IsVisible)
					visibleSidePanelButtons.Add(button);
			}
			UpdatePositionForSidePanelButtons(visibleSidePanelButtons);
		}
	}
	
	/// <summary>
	/// Resets the wheel to the saved mode's slot and clears the gyro tilt left over from other
	/// screens.
	/// </summary>
	public void ShowMainMenu() {
		SetAndShowCurrentScreen(mainMenuScreen);
		
		if(octagonManager.IsEndlessMode()) {
			mainMenuScreenClassicPanel.Hide();
			mainMenuScreenEndlessPanel.Show();

			// 180 and 0 are the slot centres that FixedUpdate reads as endless and classic.
			octagonAngle = 180;
		} else {
			mainMenuScreenClassicPanel.Show();
			mainMenuScreenEndlessPanel.Hide();
			
			octagonAngle = 0;
		}

		octagonSpinVelocity = 0;
		blackOctagon.transform.localEulerAngles = new Vector3(octagonAngle, 0, 0);

        octagonHolder.transform.localPosition = new Vector3(0, 0, 2);
        octagonHolder.transform.localRotation = Quaternion.identity;

        mainMenuScreenWarningPanel.IsVisible = !octagonManager.IsPremium();
		UpdateLastFinishLevelWarningLabel();
	}
	
	public void ShowCredits() {
		SetAndShowCurrentScreen(creditsScreen);

		creditsScreenSwipeControlsButtom.IsVisible = octagonManager.IsSwipeControls();
		creditsScreenTapControlsButtom.IsVisible = !octagonManager.IsSwipeControls();

        creditsScreenSwipeControlsButtom.Hide();
        creditsScreenTapControlsButtom.Hide();

		// Restacks the visible credits side buttons, then places the controls buttons at the same
		// position.
		List<dfButton> visibleSidePanelButtons = new List<dfButton>();
		foreach(dfButton button in creditsScreenSidePanelButtons) {
			if(button.IsVisible)
				visibleSidePanelButtons.Add(button);
		}
		UpdatePositionForSidePanelButtons(visibleSidePanelButtons);
		
		if(creditsScreenSwipeControlsButtom.IsVisible) {
			creditsScreenTapControlsButtom.Position = creditsScreenSwipeControlsButtom.Position;
		} else if(creditsScreenTapControlsButtom.IsVisible) {
			creditsScreenSwipeControlsButtom.Position = creditsScreenTapControlsButtom.Position;
		}
	}
	
	/// <summary>
	/// Resets the wheel so the current level is centred and still, with no tilt.
	/// </summary>
	public void ShowSelectLevel() {
		SetAndShowCurrentScreen(selectLevelScreen);

        selectLevelScreenHeaderLabel.Text = "LEVELS FINISHED <b><span style=\"color: #FB0025\">" + (octagonManager.GetHighestFinishedLevelIndex() + 1) + "</span></b>";

        selectLevelScreenLevelLabel.Text = (octagonManager.GetHighestFinishedLevelIndex() + 1 == octagonManager.GetCurrentLevelIndex()) ? "NEW" : (octagonManager.GetCurrentLevelIndex() + 1).ToString();

		selectedLevelIndex = octagonManager.GetCurrentLevelIndex();
		octagonSpinVelocity = 0;
		// Each level is 180 degrees, so level 3 starts at 540 degrees.
		octagonAngle = octagonManager.GetCurrentLevelIndex() * 180;

		blackOctagon.transform.localEulerAngles = new Vector3(octagonAngle, 0, 0);
		
        octagonHolder.transform.localPosition = new Vector3(0, 0, 2);
        octagonHolder.transform.localRotation = Quaternion.identity;
	}
	
	/// <summary>
	/// Makes the wheel's selection current, then starts it through the same path as the next level.
	/// </summary>
	public void StartSelectedLevel() {
		octagonManager.SetCurrentLevelIndex(selectedLevelIndex);
		PlayNextLevel();
	}
	
	/// <summary>
	/// Remembers the screen that opened premium so HidePremium can go back to it.
	/// </summary>
	public void ShowPremium() {
		prePremiumScreen = currentScreen;
		SetAndShowCurrentScreen(premiumScreen);
	}
	
	public void HidePremium() {
		SetAndShowCurrentScreen(prePremiumScreen);
	}
	
	public void RestorePurchase() {
		Debug.Log("restore");
	}
	
	public void PurchasePremium() {
		Debug.Log("purchase");
	}
	
	#endregion
	
	#region Social & Advert
    /// <summary>
    /// Opens the address in the top window of the hosting web page through injected JavaScript. A
    /// null address becomes an empty string when concatenated.
    /// </summary>
    public void OpenWebPage(string url) {        
        // Backslashes are doubled before quotes are escaped, so the added escape backslashes are
        // not doubled again and the text cannot close the script's quoted string.
        string safeUrl = url == null ? null : url.Replace("\\", "\\\\").Replace("'", "\\'");
        Application.ExternalEval("window.open('" + safeUrl + "','_top')");
    }

    /// <summary>
    /// Each of these methods passes a fixed address to OpenWebPage.
    /// </summary>
    public void ShowFlowWebPage()
    {
        OpenWebPage("http://studio.example");
    }

    public void ShowObdetixWebPage()
    {
        OpenWebPage("http://artist-one.example");
    }

    public void ShowPhobWebPage()
    {
        OpenWebPage("http://artist-two.example");
    }

    public void ShowPriridorWebPage()
    {
        OpenWebPage("http://facebook.com/example-artist");
    }

    public void ShowPlayStorePageFullGame()
    {
        OpenWebPage("https://play.google.com/store/apps/details?id=com.example.octagonfull");
    }

    public void ShowPlaySorePageFullGameWithTracking()
    {
        OpenWebPage("http://bit.ly/1HjNEIx");
    }

    public void ShowAppstorePageWithTracking()
    {
        OpenWebPage("http://bit.ly/11i5T0h");
    }

    public void AskForReview() {
    }
	
	public void OpenReviewPageInStore() {
		
	}
	
	/// <summary>
	/// EscapeURL encodes spaces as '+'; replacing them with %20 keeps spaces in mailto and share
	/// text.
	/// </summary>
	public string EscapeURLExtra(string url) {
		return WWW.EscapeURL(url).Replace("+","%20");
	}
	
	/// <summary>
	/// Opens a mail draft whose body carries the OS, device model and version.
	/// </summary>
	public void AskForFeedback() {
		string subject = "Octagon feedback";
		string to = "support@studio.example";
		string body = "*** " + SystemInfo.operatingSystem + ", " + SystemInfo.deviceModel + ", v. " + bundleVersion + " ***";
		
		Debug.Log(body);
		
		Application.OpenURL("mailto:" + to + "?subject=" + EscapeURLExtra(subject) + "&body=" + EscapeURLExtra(body));		
	}
	
	/// <summary>
	/// Opens Twitter's tweet composer with the message as its escaped text parameter.
	/// </summary>
	public void ShareMessage(string message) {
		OpenWebPage("https://twitter.com/intent/tweet?text=" + EscapeURLExtra(message));
	}
	#endregion
	
	#region Control changes
	
	/// <summary>
	/// Fills the shared alert panel; the right button then resets all progress.
	/// </summary>
	public void AskToReset() {
		alertViewType = AlertViewType.ResetProgress;
		
		alertViewTitleLabel.Text = "RESET GAME";
		alertViewMessageLabel.Text = "Do you really want to reset your game? All progress will be lost.";
		alertViewLeftButton.Text = "no";
		alertViewRightButton.Text = "yes";
		
		alertViewScreen.gameObject.SetActive(true);
		alertViewScreen.Show();
	}
	
	public void AskToResetAlertButtonClickedEvent(string buttonText) {
		if(buttonText == "yes") {
			octagonManager.ResetProgress();
		}
	}
	
	public void AskToResetAlertCancelledEvent() {
	}

	/// <summary>
	/// Flips between swipe and tap controls and shows the credits button for the new scheme.
	/// </summary>
	public void ChangeControls() {
		octagonManager.SetSwipeControls(!octagonManager.IsSwipeControls());
		
		creditsScreenSwipeControlsButtom.IsVisible = octagonManager.IsSwipeControls() ;
		creditsScreenTapControlsButtom.IsVisible = !octagonManager.IsSwipeControls();
	}
	
	/// <summary>
	/// Switches the controls directly, without asking first.
	/// </summary>
	public void AskForControlChange() {
		ChangeControls();
	}
	
	public void AskForControlChangeAlertButtonClickedEvent(string buttonText) {
		if(buttonText == "change") {
			ChangeControls();
		}
	}
	
	public void AskForControlChangeAlertCancelledEvent() {
	}
	
	public void SetTapControl() {
		AskForControlChange();
	}
	
	public void SetSwipeControl() {
		AskForControlChange();
	}
	
	/// <summary>
	/// Closes any controls help, restores input and score, shows the game screen again and starts
	/// level audio.
	/// </summary>
	public void HideControlsHelpAndResumeGame() {
		player.enabled = true;
		ShowGameScore(true);

		tapControlsScreen.Hide();
		swipeControlsScreen.Hide();
		standaloneControlsScreen.Hide();

        tapControlsScreen.gameObject.SetActive(false);
        swipeControlsScreen.gameObject.SetActive(false);
        standaloneControlsScreen.gameObject.SetActive(false);

        gameScreen.Show();

		AudioManager.Instance.StartLevel();
	}
	
	public void ShowFirstTimeHelpForControls() {
	}
	
	public void ShowFirstTimeHelpForControlsAlertButtonClickedEvent(string buttonText) {
	}
	
	public void ShowFirstTimeHelpForControlsAlertCancelledEvent() {
	}
	
	public void AlertViewLeftButtonPressed() {
        // Clearing this makes the tap test in Update fail until the next press, so the click that
        // closed the alert is not taken as a tap on the screen below.
        mouseDownScreen = null;
		alertViewScreen.Hide();
        alertViewScreen.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Closes the alert, then quits or resets progress depending on which question was asked.
	/// </summary>
	public void AlertViewRightButtonPressed() {
        mouseDownScreen = null;
		alertViewScreen.Hide();
        alertViewScreen.gameObject.SetActive(false);

        if (alertViewType == AlertViewType.QuitApplication) {
			Application.Quit();
		} else if(alertViewType == AlertViewType.ResetProgress) {
			octagonManager.ResetProgress();
		} 
	}

    /// <summary>
    /// Lets other components check which screen is currently showing.
    /// </summary>
    public dfPanel getCurrentScreen() {
        return currentScreen;
    }

    #endregion
}
