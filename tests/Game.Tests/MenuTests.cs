/*
 * Drives the game's menus end to end under the test host. It covers the options menu and its saved
 * settings, console graphics commands, single menu widgets, tabs and confirmation dialogs, the
 * feedback field, pop-ups, the demo end sequence and a few smaller menus. Tests start either from
 * a fresh boot with objects built by hand or from a full Play start. Input and frames go through
 * Boot.Run text commands such as "press", "hold", "release" and "run N", and through Host helpers.
 * The assertions read game state, the event system's selection, canvas groups and player prefs.
 * Tests that change fullscreen set it back to true before they end.
 */
using System;
using System.Collections.Generic;
using AlriVex;
using Example;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    // Options menu, graphics commands, menu widgets and pop-ups.
    public class MenuTests
    {
        /// <summary>
        /// Returns the component if the object already has one, such as the Transform every
        /// GameObject carries; otherwise it adds one. Parenting with worldPositionStays false keeps
        /// the new object at local coordinates under the parent.
        /// </summary>
        static T Add<T>(string name, Transform parent = null) where T : Component
        {
            GameObject go = new GameObject(name);
            if (parent) go.transform.SetParent(parent, false);
            return go.GetComponent<T>() ?? go.AddComponent<T>();
        }

        // Built as a scene is, so Awake sees the inspector fields.
        static void Scene(Action build)
        {
            // The build callback is registered under a scene name and loaded additively. One frame
            // then lets the scene's objects be created and started.
            Host.RegisterScene("MenuTest", build);
            SceneManager.LoadScene("MenuTest", LoadSceneMode.Additive);
            Host.Frame();
        }

        // Where the camera's trigger meets it.
        static void AtCamera(GameObject go)
        {
            // Unity only reports trigger contacts when one of the two bodies has a Rigidbody, so
            // both are added before the object is moved onto the camera.
            go.AddComponent<BoxCollider>().isTrigger = true;
            go.AddComponent<Rigidbody>();
            go.transform.position = CameraFollow.GetPosition();
        }

        /// <summary>
        /// No event system is attached; the widgets' OnMove handlers only read moveDir.
        /// </summary>
        static AxisEventData Move(MoveDirection dir) { return new AxisEventData(null) { moveDir = dir }; }

        /// <summary>
        /// Reads the volume of the FMOD master bus, "bus:/". The options volume setting is checked
        /// through this value.
        /// </summary>
        static float Volume()
        {
            FMODUnity.RuntimeManager.GetBus("bus:/").getVolume(out float volume);
            return volume;
        }

        // The demo intermission waits 2 s for a key, then Master loads the lobby.
        static void PassTheIntermission()
        {
            // The 120 frames cover the 2 s wait, Space answers it, and 30 more frames let the
            // lobby load before its file name is checked.
            Boot.Run("run 120");
            Boot.Run("press Space");
            Boot.Run("run 30");
            Assert.Equal("LobbySpawn", LevelImproved.current.filename);
        }

        /// <summary>
        /// Full start in the Menu_Plain level with the male skin. Most tests below begin here.
        /// </summary>
        static void Play() { Boot.Start("Menu_Plain", Player_SkinType.PlayerSkin_Male); }

        [Fact]
        public void OptionsMenuOpensOnTheDisplayAndClosesBackToPlay()
        {
            Play();
            Options options = Object.FindObjectOfType<Options>();
            Transform view = Object.FindObjectOfType<WorldDisplay>().cameraPosition;
            // Opening the menu must enter the optionsMenu state and select the menu's
            // firstSelected object at once.
            Boot.Run("press Options Menu");
            Assert.Equal(GameState.optionsMenu, GameManager.GetGameState());
            Assert.Same(options.firstSelected, EventSystem.current.currentSelectedGameObject);
            Boot.Run("run 60");
            // After 60 frames the camera must be within 0.05 of the display's camera position.
            Assert.True(Vector3.Distance(view.position, CameraFollow.GetPosition()) < 0.05f);
            // A second press does not return to play at once: the state stays optionsMenu until
            // frames have run and the camera is back at the spawn view.
            Boot.Run("press Options Menu");
            Assert.Equal(GameState.optionsMenu, GameManager.GetGameState());
            Boot.Run("run 60");
            Assert.Equal(GameState.playing, GameManager.GetGameState());
            Assert.True(Vector3.Distance(LevelImproved.current.GetCameraPosition_Spawn, CameraFollow.GetPosition()) < 0.05f);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void OptionsSaveToPlayerPrefsOnQuitAndLoadFromThem()
        {
            Play();
            // Volume starts at 1, and one step left lowers it to 0.9.
            Assert.Equal(1f, Volume());
            Options options = Object.FindObjectOfType<Options>();
            Boot.Run("press Options Menu");
            Boot.Run("press UIHorizontal -1");
            Assert.Equal(0.9f, Volume(), 4);
            // Each setting is reached by selecting its item directly, then changed with horizontal
            // input or submit.
            EventSystem.current.SetSelectedGameObject(options.sensitivity_MenuItem.gameObject);
            Boot.Run("press UIHorizontal 1");
            EventSystem.current.SetSelectedGameObject(options.vsync_MenuItem.gameObject);
            Boot.Run("press UISubmit");
            Boot.Run("press Options Menu");
            // Quitting writes the prefs. The values are stored as steps: volume 0.9 as 9, and the
            // sensitivity step as 6, which loads back as a sensitivity of 1.2.
            Host.Quit();
            Assert.Equal(9, PlayerPrefs.GetInt("volume"));
            Assert.Equal(6, PlayerPrefs.GetInt("sensitivity"));
            Assert.Equal(0, PlayerPrefs.GetInt("vsync"));

            // the next start with the same user folder reads them back
            Boot.Fresh();
            // Boot.Fresh clears PlayerPrefs, so the values asserted below must come back from the
            // user folder passed to Scenes.Start.
            Assert.False(PlayerPrefs.HasKey("volume"));
            Scenes.Start(Boot.Data, Boot.User);
            Host.Frames(10);
            Assert.Equal(0.9f, Volume(), 4);
            Assert.Equal(1.2f, Cursor3D.Sensitivity, 4);
            Assert.Equal(0, QualitySettings.vSyncCount);
        }

        [Fact]
        public void OptionsSetQualityResolutionFullscreenAndTestingMode()
        {
            Boot.Fresh();
            // The quality level is set to 2 before starting, so one step left is expected to give
            // 1 after a frame.
            QualitySettings.SetQualityLevel(2, true);
            Play();
            Options options = Object.FindObjectOfType<Options>();
            Boot.Run("press Options Menu");
            EventSystem.current.SetSelectedGameObject(options.quality_MenuItem.gameObject);
            Boot.Run("press UIHorizontal -1");
            Boot.Run("run 1");
            Assert.Equal(1, QualitySettings.GetQualityLevel());
            EventSystem.current.SetSelectedGameObject(options.resolution_MenuItem.gameObject);
            Boot.Run("press UIHorizontal -1");
            // One step left on the resolution item gives 1600x900.
            Assert.Equal(new[] { 1600, 900 }, new[] { Screen.width, Screen.height });
            EventSystem.current.SetSelectedGameObject(options.fullscreen_MenuItem.gameObject);
            Boot.Run("press UISubmit");
            Assert.False(Screen.fullScreen);
            // The menu lists only two resolutions here, while the console command in the next test
            // lists three.
            Assert.Equal(new[] { "1280x720", "1600x900" }, options.resolution_MenuItem.values);
            Assert.Equal("1600x900", options.resolution_MenuItem.valueText.text);
            Boot.Run("press Options Menu");
            Boot.Run("run 60");

            // TestingToggle flips between two modes. The first call turns vsync off, sets the
            // frame rate to −1 (unlimited in Unity) and shows the FPS text; the second restores
            // vsync 1 and a 120 frame cap and hides the text.
            Boot.Run("TestingToggle");
            Assert.Equal(0, QualitySettings.vSyncCount);
            Assert.Equal(-1, Application.targetFrameRate);
            Assert.True(options.fpsMenu.FPSText.enabled);
            Boot.Run("TestingToggle");
            Assert.Equal(1, QualitySettings.vSyncCount);
            Assert.Equal(120, Application.targetFrameRate);
            Assert.False(options.fpsMenu.FPSText.enabled);
            Boot.Run("HideUI true");
            Assert.False(options.hudCanvas.enabled || options.userReportCanvas.enabled);
            Assert.Empty(Host.Exceptions);
            // Fullscreen is set back on because the test turned it off.
            Screen.fullScreen = true;
        }

        [Fact]
        public void NewGameLoadsTheLobbyThroughTheDemoIntermission()
        {
            Play();
            // NewGame goes through the demo intermission scene. After two frames its demo objects
            // are active and its video is playing.
            Object.FindObjectOfType<Options>().NewGame();
            Boot.Run("run 2");
            Intermediary_SceneChange change = Object.FindObjectOfType<Intermediary_SceneChange>();
            Assert.True(change.demomodeObjects.activeSelf && change.videoPlayer.isPlaying);
            // Space pressed before the 2 s wait ends leaves the intermission in place. Unity's
            // bool conversion on the destroyed object then shows that it is gone only after
            // PassTheIntermission.
            Boot.Run("press Space");
            Assert.True(change);
            PassTheIntermission();
            Assert.False(change);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void GraphicsCommandsListAndSetQualityResolutionFullscreenAndVSync()
        {
            Play();
            Boot.Run("GraphicsPreset_Set 5");
            // The preset list is returned as "index : name" lines ending in CRLF, six presets in
            // all.
            Assert.Equal("0 : Very Low\r\n1 : Low\r\n2 : Medium\r\n3 : High\r\n4 : Very High\r\n5 : ULTRA\r\n", Boot.Run("GraphicsPreset_Get"));
            Boot.Run("GraphicsPreset_Set 2");
            Assert.Equal(2, QualitySettings.GetQualityLevel());
            Assert.Equal("0 : 1280x720\r\n1 : 1600x900\r\n2 : 1920x1080\r\n", Boot.Run("ScreenResolution_Get"));
            Boot.Run("ScreenResolution_Set 0");
            // Indices 3 and −1 are outside the three listed resolutions, and the screen stays at
            // 1280x720 from index 0, so out-of-range indices change nothing.
            Boot.Run("ScreenResolution_Set 3");
            Boot.Run("ScreenResolution_Set -1");
            Assert.Equal(new[] { 1280, 720 }, new[] { Screen.width, Screen.height });
            Boot.Run("Fullscreen false");
            Assert.False(Screen.fullScreen);
            Boot.Run("VSync 2");
            Assert.Equal(2, QualitySettings.vSyncCount);
            // Restores fullscreen, which "Fullscreen false" turned off.
            Screen.fullScreen = true;
        }

        [Fact]
        public void WidgetsChangeTheirValuesByTheirRules()
        {
            Boot.Fresh();
            List<object> fired = new List<object>();
            Button_Slider slider = Add<Button_Slider>("Slider");
            slider.valueText = Add<Text>("Value", slider.transform);
            // The slider runs from 1 to 4 and starts at 3. Its text shows one bar per step up to
            // the value and a dash for each step above it, so 3 gives "|||-".
            slider.min = 1;
            slider.max = 4;
            slider.ValueInt = 3;
            slider.changed.AddListener(v => fired.Add(v));
            Button_Switch toggle = Add<Button_Switch>("Switch");
            toggle.graphic = Add<Image>("Graphic", toggle.transform);
            toggle.onSprite = new Sprite();
            toggle.changed.AddListener(v => fired.Add(v));
            Button_ValueList list = Add<Button_ValueList>("List");
            list.valueText = Add<Text>("Value", list.transform);
            list.values = new List<string> { "a", "b" };
            list.changed.AddListener(v => fired.Add(v));
            Host.Frame();
            Assert.Equal("|||-", slider.valueText.text);

            // The second Right cannot pass the maximum of 4. Only three of the slider's five
            // inputs fire, reporting value divided by max: 4/4 = 1, 3/4 = 0.75, 1/4 = 0.25. Submit
            // leaves it at 1.
            slider.OnMove(Move(MoveDirection.Right));
            slider.OnMove(Move(MoveDirection.Right));
            Assert.Equal("||||", slider.valueText.text);
            slider.OnMove(Move(MoveDirection.Left));
            slider.OnMove(Move(MoveDirection.Up));
            slider.OnSubmit(null);
            Assert.Equal("|---", slider.valueText.text);
            Assert.Equal(new object[] { 1f, 0.75f, 0.25f }, fired);

            fired.Clear();
            // The switch's three moves produce a single true and leave it on, and submit turns it
            // off. The list fires on every move, even when held at its last index: 0, 1, 1, ending
            // on "b".
            toggle.OnMove(Move(MoveDirection.Left));
            toggle.OnMove(Move(MoveDirection.Right));
            toggle.OnMove(Move(MoveDirection.Right));
            Assert.Same(toggle.onSprite, toggle.graphic.sprite);
            toggle.OnSubmit(null);
            list.OnMove(Move(MoveDirection.Left));
            list.OnMove(Move(MoveDirection.Right));
            list.OnMove(Move(MoveDirection.Right));
            Assert.Equal("b", list.valueText.text);
            Assert.Equal(new object[] { true, false, 0, 1, 1 }, fired);
        }

        [Fact]
        public void SelectingAndSubmittingOpensTabsAndConfirmations()
        {
            Boot.Fresh();
            EventSystem events = null;
            Button_Tab tabA = null, tabB = null;
            Button_Confirm confirm = null;
            Button_Single single = null;
            int calls = 0;
            // Built inside a scene so that each component's Awake sees the fields assigned here.
            // Each tab lists the other tab as its sibling.
            Scene(() =>
            {
                events = Add<EventSystem>("EventSystem");
                events.gameObject.AddComponent<Rewired.Integration.UnityUI.RewiredStandaloneInputModule>();
                tabA = Add<Button_Tab>("TabA");
                tabB = Add<Button_Tab>("TabB");
                foreach (Button_Tab tab in new[] { tabA, tabB })
                {
                    tab.group = Add<CanvasGroup>("Group", tab.transform);
                    tab.optionalImages.Add(Add<Image>("Image", tab.transform));
                    tab.helpText = Add<Text>("Help", tab.transform);
                    tab.otherTabs.Add(tab == tabA ? tabB : tabA);
                }
                confirm = Add<Button_Confirm>("Quit");
                confirm.eventSystem = events;
                confirm.group = Add<CanvasGroup>("Group", confirm.transform);
                confirm.yesButton = Add<Button>("Yes", confirm.group.transform);
                confirm.noButton = Add<Button>("No", confirm.group.transform);
                // The Yes and No buttons' clicks are wired to the confirm component's answer
                // methods. Its call event counts confirmations.
                confirm.yesButton.onClick.AddListener(confirm.ResponedYes);
                confirm.noButton.onClick.AddListener(confirm.ResponedNo);
                confirm.call.AddListener(() => calls++);
                single = Add<Button_Single>("Single");
            });
            // The confirmation starts closed and not interactable.
            Assert.False(confirm.group.interactable);

            // Selecting a tab shows its group, image and help text and hides the other tab's.
            // Selecting a non-tab object then hides the help text of the last tab.
            events.SetSelectedGameObject(tabB.gameObject);
            events.SetSelectedGameObject(tabA.gameObject);
            Assert.True(tabA.group.interactable && tabA.optionalImages[0].enabled && tabA.helpText.enabled);
            Assert.Equal(0f, tabB.group.alpha);
            Assert.False(tabB.optionalImages[0].enabled || tabB.helpText.enabled);
            events.SetSelectedGameObject(single.gameObject);
            Assert.False(tabA.helpText.enabled);

            // the confirmation is answered through the input module: submit opens it on No, submit on a button answers
            events.SetSelectedGameObject(confirm.gameObject);
            // Submit opens the confirmation with No selected. Submitting No fires nothing and
            // returns the selection to the confirm object.
            Boot.Run("press UISubmit");
            Assert.Equal(1f, confirm.group.alpha);
            Assert.Same(confirm.noButton.gameObject, events.currentSelectedGameObject);
            Boot.Run("press UISubmit");
            Assert.Equal(0, calls);
            Assert.Same(confirm.gameObject, events.currentSelectedGameObject);
            // A third submit reopens the dialog, and Yes is then submitted to fire the call once
            // and close it.
            Boot.Run("press UISubmit");
            events.SetSelectedGameObject(confirm.yesButton.gameObject);
            Boot.Run("press UISubmit");
            Assert.Equal(1, calls);
            Assert.False(confirm.group.interactable);
        }

        [Fact]
        public void FeedbackFieldStepsThroughItsElementsAndSubmitsAfterTheMenuCloses()
        {
            Play();
            Options options = Object.FindObjectOfType<Options>();
            List<string> log = new List<string>();
            // Log messages are captured so the test can see the "Submit" line written by the
            // reporting script. The hook is cleared at the end.
            Host.Log = (type, message) => log.Add(message);
            Boot.Run("press Options Menu");
            Button_InputField field = Add<Button_InputField>("Feedback");
            field.optionsMenu = options;
            field.eventSystem = EventSystem.current;
            field.reporting = field.gameObject.AddComponent<UserReportingScript>();
            field.required = Add<Text>("Required", field.transform);
            for (int i = 0; i < 3; i++) field.images.Add(Add<Image>("Image" + i, field.transform));
            for (int i = 0; i < 2; i++) field.elements.Add(new GameObject("Element" + i));

            // Moving down and submitting enters the field's elements and selects the first one.
            field.OnMove(Move(MoveDirection.Down));
            field.OnSubmit(null);
            Assert.Same(field.elements[0], EventSystem.current.currentSelectedGameObject);
            field.OnMove(Move(MoveDirection.Down));
            // After these moves only the third image is highlighted.
            field.OnMove(Move(MoveDirection.Down));
            field.OnMove(Move(MoveDirection.Down));
            Assert.Equal(new[] { false, false, true }, field.images.ConvertAll(image => image.enabled));
            // With the required text empty, submit sends nothing. Once it is filled, submit
            // returns the selection to the field.
            field.OnSubmit(null);
            Assert.Empty(log.FindAll(line => line == "Submit"));
            field.required.text = "It broke";
            field.OnSubmit(null);
            Assert.Same(field.gameObject, EventSystem.current.currentSelectedGameObject);
            // The report is logged only after frames run and the menu has closed back to play.
            Boot.Run("run 60");
            Assert.Contains("Submit", log);
            Assert.Equal(GameState.playing, GameManager.GetGameState());
            Assert.Empty(Host.Exceptions);
            Host.Log = null;
        }

        [Fact]
        public void MenuOpensItsGroupAndAMessageClosesAfterItsTime()
        {
            Boot.Fresh();
            GameObject go = new GameObject("Message", typeof(CanvasGroup));
            MessageMenu message = go.AddComponent<MessageMenu>();
            message.text = Add<Text>("Text", go.transform);
            CanvasGroup group = go.GetComponent<CanvasGroup>();
            // Each toggle sets the menu's state and its group's interactable, blocksRaycasts and
            // alpha together.
            message.ToggleOpenMenu();
            Assert.True(message.IsOpen && group.interactable && group.blocksRaycasts && group.alpha == 1);
            message.ToggleOpenMenu();
            Assert.False(message.IsOpen || group.interactable || group.blocksRaycasts || group.alpha != 0);

            // The static call opens the one message menu with the text for 1 second. At the 1/60 s
            // frame time that the FPS test restores, 50 frames are under that time and 70 are over
            // it.
            MessageMenu.DisplayMessage("Saved", 1);
            Assert.True(message.IsOpen);
            Assert.Equal("Saved", message.text.text);
            Host.Frames(50);
            Assert.True(message.IsOpen);
            Host.Frames(20);
            Assert.False(message.IsOpen);
        }

        [Fact]
        public void ScreenshotMenuFreezesThePlayerAndTakesASmallScreenshot()
        {
            Play();
            ScreenshotMenu menu = new GameObject("Screenshot", typeof(CanvasGroup)).AddComponent<ScreenshotMenu>();
            menu.captureButtonText = Add<Text>("Capture", menu.transform);
            // Opening the menu freezes player movement and leaves puzzle mode off.
            menu.OpenMenu(true);
            Assert.True(PlayerMotorBest.IsUserMovementDisabled());
            Assert.False(PuzzleMode.EnabledSoft);
            // Capturing closes the menu and releases movement for the capture frame. One frame
            // later the menu is open again and reads "Captured".
            menu.CaptureScreenshot();
            Assert.False(menu.IsOpen || PlayerMotorBest.IsUserMovementDisabled());
            Boot.Run("run 1");
            Assert.True(menu.IsOpen);
            Assert.Equal("Captured", menu.captureButtonText.text);
            // The encoded image is held in a private field, so it is read by reflection and bytes
            // 16 to 23 are compared with a fixed sequence.
            byte[] png = (byte[])typeof(ScreenshotMenu).GetField("encodedPNG", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(menu);
            Assert.Equal(new byte[] { 0, 0, 1, 0, 0, 0, 0, 144 }, png[16..24]);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void FPSMenuShowsTheAverageAndRaisesFPSDropOnce()
        {
            Play();
            FPSMenu fps = Options.GetFPSMenu;
            int drops = 0;
            // The event manager must exist before listeners can register.
            Add<EventManager>("EventManager");
            EventManager.StartListening(Events.FPSDrop, () => drops++);
            fps.StartRecordingAverageFPS();
            Boot.Run("run 60");
            // With the default frame time, 60 frames average exactly 60 fps.
            Assert.Equal(60, fps.StopRecordingAverageFPS());
            Assert.Equal("60.0", fps.FPSText.text);
            Assert.Equal(0, drops);
            // Frame time 1/20 s simulates 20 fps. The drop event must fire during the next 30
            // frames but not again in the following 20.
            Host.FrameTime = 1f / 20f;
            try
            {
                Boot.Run("run 30");
                Assert.Equal("20.0", fps.FPSText.text);
                Assert.NotEqual(0, drops);
                int low = drops;
                Boot.Run("run 20");
                Assert.Equal(low, drops);
            }
            finally
            {
                // Restored in finally, so later tests run at 60 fps even when an assertion fails.
                Host.FrameTime = 1f / 60f;
            }
        }

        [Fact]
        public void SurveyPopupOpensAtTheCameraAndTakingItRestoresInput()
        {
            Play();
            PopupUI popup = null;
            Survey survey = null;
            Scene(() =>
            {
                popup = Add<PopupUI>("PopupUI");
                popup.surveyCanvasGroup = Add<CanvasGroup>("Survey", popup.transform);
                survey = Add<Survey>("SurveyTrigger");
                survey.surveyURL = "https://example.com/survey";
            });
            // The survey pop-up stays hidden until the trigger reaches the camera.
            Assert.Equal(0f, popup.surveyCanvasGroup.alpha);
            survey.gameObject.SetActive(true);
            AtCamera(survey.gameObject);
            Boot.Run("run 5");
            Assert.Equal(1f, popup.surveyCanvasGroup.alpha);
            // While open, the survey disables input and switches to the OS cursor. Taking it opens
            // the address through Host and restores input and the cursor mode the survey saved.
            Assert.True(InputManager.InputDisabled);
            Assert.Equal(Cursor3D.CursorMode.OSDefault, Cursor3D.instance.mode);
            popup.TakeSurvey();
            Assert.Equal(new[] { survey.surveyURL }, Host.OpenedUrls);
            Assert.False(InputManager.InputDisabled || popup.surveyCanvasGroup.interactable);
            Assert.Equal(survey.previousCursorMode, Cursor3D.instance.mode);

            // without an address taking it still gives the input back
            survey.surveyURL = "";
            // Resetting hasRan lets the survey open a second time without the trigger.
            survey.hasRan = false;
            survey.OpenSurveyWindow();
            popup.TakeSurvey();
            Assert.False(InputManager.InputDisabled);
            Assert.Equal(survey.previousCursorMode, Cursor3D.instance.mode);
        }

        static Demo DemoScene(bool countdown, bool input)
        {
            Demo demo = null;
            Scene(() =>
            {
                PopupUI popup = Add<PopupUI>("PopupUI");
                popup.surveyCanvasGroup = Add<CanvasGroup>("Survey", popup.transform);
                popup.demoCanvasGroup = Add<CanvasGroup>("Demo", popup.transform);
                popup.demoResetCanvasGroup = Add<CanvasGroup>("DemoReset", popup.transform);
                popup.demoResetRect = Add<Image>("DemoResetRect", popup.transform);
                popup.demoTimeoutGroup = Add<CanvasGroup>("DemoTimeout", popup.transform);
                // Every group under the pop-up starts transparent, so the alphas asserted later
                // come from the demo end alone.
                foreach (CanvasGroup group in popup.GetComponentsInChildren<CanvasGroup>()) group.alpha = 0;
                popup.resetDemoTimeout = Add<Text>("Timeout", popup.transform);
                demo = Add<Demo>("DemoEnd");
                demo.useCountdownToRestart = countdown;
                demo.timeoutToReset = 1.5f;
                demo.useInputToRestart = input;
            });
            // The demo end fires when its trigger meets the camera. Two frames give it time to
            // react.
            AtCamera(demo.gameObject);
            Boot.Run("run 2");
            return demo;
        }

        [Fact]
        public void DemoEndCountsDownAndResetsToTheLobby()
        {
            Play();
            Demo demo = DemoScene(true, false);
            // The end disables player movement and leaves puzzle mode off. With a countdown it
            // shows the demo and timeout groups and hides the reset group.
            Assert.True(demo.demoComplete && PlayerMotorBest.IsUserMovementDisabled() && !PuzzleMode.Enabled);
            Assert.Equal(1f, PopupUI.instance.demoCanvasGroup.alpha);
            Assert.Equal(1f, PopupUI.instance.demoTimeoutGroup.alpha);
            Assert.Equal(0f, PopupUI.instance.demoResetCanvasGroup.alpha);
            Assert.Equal("1", PopupUI.instance.resetDemoTimeout.text);
            // After the countdown the demo resets and the intermission becomes the active scene.
            Boot.Run("run 120");
            Assert.True(demo.hasReset);
            Assert.Equal("Intermediary_SceneChange", SceneManager.GetActiveScene().name);
            PassTheIntermission();
        }

        [Fact]
        public void DemoEndResetsOnRHeldForItsDuration()
        {
            Play();
            Demo demo = DemoScene(false, true);
            // With input restart, the reset group is shown instead of the countdown.
            Assert.Equal(1f, PopupUI.instance.demoResetCanvasGroup.alpha);
            Boot.Run("hold R");
            Boot.Run("run 60");
            // After 60 frames of holding R the fill is about half, checked to one decimal.
            // Releasing R drops it back to 0 within a frame.
            Assert.Equal(0.5f, PopupUI.instance.demoResetRect.fillAmount, 1);
            Boot.Run("release R");
            Boot.Run("run 1");
            Assert.Equal(0f, PopupUI.instance.demoResetRect.fillAmount);
            Boot.Run("hold R");
            // A continuous hold resets the demo after more than 119 and at most 121 frames.
            Boot.Run("run 119");
            Assert.False(demo.hasReset);
            Boot.Run("run 2");
            Assert.True(demo.hasReset);
            Boot.Run("release R");
            Assert.Equal("Intermediary_SceneChange", SceneManager.GetActiveScene().name);
            PassTheIntermission();
        }

        [Fact]
        public void EndOfDemoSignShowsThePlainEndAfterTheKickstarterWindow()
        {
            Boot.Fresh();
            KSEndOfDemo sign = Add<KSEndOfDemo>("EndOfDemo");
            MeshRenderer renderer = sign.gameObject.AddComponent<MeshRenderer>();
            sign.ksEndOfDemoMat = new Material(Shader.Find("Standard"));
            sign.endOfDemoMat = new Material(Shader.Find("Standard"));
            Host.Frame();
            // After one frame the sign shows the plain end material rather than the other one.
            Assert.Same(sign.endOfDemoMat, renderer.sharedMaterial);
        }

        [Fact]
        public void MainMenuLoadsAndQuits()
        {
            Boot.Fresh();
            MainMenu menu = Add<MainMenu>("MainMenu");
            // The requested scene is active after one frame, and Quit only asks the host to quit.
            menu.LoadScene("InitialScene");
            Host.Frame();
            Assert.Equal("InitialScene", SceneManager.GetActiveScene().name);
            menu.Quit();
            Assert.True(Host.QuitRequested);
        }

        [Fact]
        public void LevelSelectionListsItsLevelsAsButtons()
        {
            Boot.Fresh();
            LevelSelectionMenu menu = Add<LevelSelectionMenu>("LevelSelection");
            menu.levelList = new[] { "Lobby", "Subway", "Downtown" };
            // Three levels in a grid two wide. DisplayLevels is empty until a level button has
            // been clicked.
            menu.gridWidth = 2;
            Host.Frame();
            Assert.Equal(string.Empty, menu.DisplayLevels());
            Host.Click("Subway");
            // Clicking the button labelled Subway makes DisplayLevels return that level's file
            // name with .txt added.
            Assert.Equal("Subway.txt", menu.DisplayLevels());
        }

        [Fact]
        public void ClipboardShowsEachAreasCompletion()
        {
            Boot.Fresh();
            Clipboard clipboard = Add<Clipboard>("Clipboard");
            clipboard.clipboardTrans = clipboard.transform;
            clipboard.paperMainTrans = Add<Transform>("Paper", clipboard.transform);
            // The paper starts at (1,1,1), and the first frame moves it to the clipboard's origin.
            clipboard.paperMainTrans.localPosition = Vector3.one;
            clipboard.paper_Mat = new Material(Shader.Find("Standard"));
            // Codes map by index onto the two texture lists: 130 is index 1 and 129 is index 0.
            clipboard.codes = new List<int> { 129, 130 };
            for (int i = 0; i < 2; i++)
            {
                clipboard.paper_Completed_Tex.Add(new Texture2D(1, 1));
                clipboard.paper_NotCompleted_Tex.Add(new Texture2D(1, 1));
            }
            Host.Frame();
            Assert.Equal(Vector3.zero, clipboard.paperMainTrans.localPosition);
            // The second argument picks the completed or the not-completed texture for that code.
            clipboard.UpdateClipboard(130, true, false);
            Assert.Same(clipboard.paper_Completed_Tex[1], clipboard.paper_Mat.mainTexture);
            clipboard.UpdateClipboard(129, false, false);
            Assert.Same(clipboard.paper_NotCompleted_Tex[0], clipboard.paper_Mat.mainTexture);
            // Code 5 is not in the list, so the material keeps its last texture.
            clipboard.UpdateClipboard(5, true, false);
            Assert.Same(clipboard.paper_NotCompleted_Tex[0], clipboard.paper_Mat.mainTexture);
        }
    }
}
