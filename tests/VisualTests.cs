/*
 * Exercises small visual components with the EngineLoop and Assets helpers: each test builds
 * objects, steps frames or seconds, and samples transforms, colours or material values. The
 * components cover easing, sprite cycling, button feedback, rotators, movers, glitching, room
 * colour presets, phone layouts and a section reader. Attach adds a component to an inactive
 * object, fills its fields by name, then activates it, so the component wakes with those values.
 * Sample steps one frame at a time and records a value after each. Tests start from Bare, which
 * resets the loop and the asset cache, or from App.Fresh with a wait when they need the booted
 * game.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ELBELIA.AdsManagerSingleton;
using Player;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class VisualTests
    {
        // A component on a new object, its fields set before it wakes (as a scene or prefab holds them).
        static T Attach<T>(string name, params object[] fields) where T : Component
        {
            // The object starts inactive, so the component added next does not wake before its
            // fields are set.
            var go = new GameObject(name, typeof(RectTransform));
            go.SetActive(false);
            return Attach<T>(go, fields);
        }

        static T Attach<T>(GameObject go, params object[] fields) where T : Component
        {
            T c = go.AddComponent<T>();
            // fields alternates names and values, so ("speed", 2f) sets speed to 2.
            for (int i = 0; i < fields.Length; i += 2)
                Assets.Set(c, (string)fields[i], fields[i + 1]);
            // Activation wakes and enables the component with the fields already in place.
            go.SetActive(true);
            return c;
        }

        /// <summary>
        /// A coroutine that runs the action on its first step and ends; used as a finish callback.
        /// </summary>
        static IEnumerator Do(Action action) { action(); yield break; }

        static object Field(object o, string name) { return o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o); }

        static List<float> Sample(int frames, Func<float> value)
        {
            var list = new List<float>();
            // The value is read after each frame, so list[0] is the state after the first stepped
            // frame.
            for (int i = 0; i < frames; i++) { EngineLoop.RunFrames(1); list.Add(value()); }
            return list;
        }

        // Moved share of the way at half time: the factor is computed from the time left.
        [Theory]
        [InlineData(EaseAnimator2D.NoEase, Graph.Pow, 0.5f)]
        [InlineData(EaseAnimator2D.EaseIn, Graph.Pow, 0.25f)]
        [InlineData(EaseAnimator2D.EaseOut, Graph.Pow, 0.75f)]
        [InlineData(EaseAnimator2D.EaseInOut, Graph.Pow, 0.5f)]
        [InlineData(EaseAnimator2D.EaseIn, Graph.Sqrt, 0.2929f)]
        [InlineData(EaseAnimator2D.EaseOut, Graph.Sqrt, 0.7071f)]
        [InlineData(EaseAnimator2D.EaseIn, Graph.Circle, 0.134f)]
        [InlineData(EaseAnimator2D.EaseOut, Graph.Circle, 0.866f)]
        public void Animator2dMovesAndScalesAlongItsEasingThenRunsItsFinish(EaseAnimator2D ease, Graph graph, float half)
        {
            Bare();
            var go = new GameObject("Animated");
            Animator2d anim = go.AddComponent<Animator2d>();
            EngineLoop.RunFrames(1);
            int finished = 0;
            // Worked case: after the 29 frames below the run is near half of its 1 s. With EaseIn
            // and Pow the factor is 0.5 squared = 0.25, so x is near 2.5 and scale near 1 + 2 *
            // 0.25 = 1.5.
            var easing = new Easing(ease, graph, 2f);
            anim.MoveTo(new Vector3(10, 0, 0), 1f, easing, Do(() => finished++));
            anim.ScaleTo(3f, 1f, easing);
            EngineLoop.RunFrames(29);
            Assert.InRange(go.transform.localPosition.x, 10 * half - 0.1f, 10 * half + 0.1f);
            Assert.InRange(go.transform.localScale.y, 1 + 2 * half - 0.02f, 1 + 2 * half + 0.02f);
            // These frames take both runs past their end. Position and scale land exactly on their
            // targets, and the finish coroutine runs once.
            EngineLoop.RunFrames(33);
            Assert.Equal(new Vector3(10, 0, 0), go.transform.localPosition);
            Assert.Equal(new Vector3(3, 3, 3), go.transform.localScale);
            Assert.Equal(1, finished);
        }

        [Fact]
        public void ImageAnimStepsItsSpritesThenWaitsItsDelay()
        {
            Bare();
            Sprite[] sprites = Enumerable.Range(0, 4).Select(i => Assets.BlankSprite("s" + i)).ToArray();
            SpriteRenderer sr = new GameObject("Anim").AddComponent<SpriteRenderer>();
            sr.gameObject.SetActive(false);
            // A speed of 0.1 gives six frames per sprite; the delay of 1 gives the 60-frame hold
            // on sprite 0 seen below.
            Attach<ImageAnimScript>(sr.gameObject, "animSprites", sprites, "animSpeed", 0.1f, "animDelay", 1f, "randomSpr", false);
            var runs = new List<string>();
            int last = -1, length = 0;
            // Samples are collapsed into "index:length" runs; a run is added only when the next
            // sprite differs, so the final run is never added.
            foreach (float s in Sample(170, () => Array.IndexOf(sprites, sr.sprite)))
            {
                if (s == last) { length++; continue; }
                if (last >= 0) runs.Add(last + ":" + length);
                last = (int)s; length = 1;
            }
            // The first run is skipped because sampling can start partway through it.
            Assert.Equal("2:6 3:6 0:60 1:6 2:6 3:6", string.Join(" ", runs.Skip(1).Take(6)));
        }

        static void Bare() { EngineLoop.Reset(); Assets.Clear(); }

        static void Near(Vector3 expected, Vector3 actual)
        {
            Assert.True((expected - actual).magnitude < 0.01f, actual.ToString());
        }

        /// <summary>
        /// Compares x scale rounded to two decimals, so small settling errors do not fail the test.
        /// </summary>
        static string Look(Transform t) { return t.localScale.x.ToString("0.00"); }

        [Fact]
        public void ButtonsShrinkOnPressSpringBackShakeWhenDisabledAndPulse()
        {
            // The game is booted rather than Bare because the press event is built from
            // EventSystem.current.
            App.Fresh();
            App.Run("wait 6");
            var press = new PointerEventData(EventSystem.current);
            var face = new GameObject("face", typeof(RectTransform)).GetComponent<RectTransform>();
            UIButton button = Attach<UIButton>("Btn", "objectsToScale", new[] { face }, "animIfDisabled", true);
            EngineLoop.RunFrames(1);
            button.OnPointerDown(press);
            // A press shrinks the face to 0.90 within 0.2 s. Release overshoots above 1.01 and
            // settles back at 1.00 within 37 frames.
            EngineLoop.RunSeconds(0.2f);
            Assert.Equal("0.90", Look(face));
            button.OnPointerUp(press);
            Assert.True(Sample(37, () => face.localScale.x).Max() > 1.01f);
            Assert.Equal("1.00", Look(face));

            button.interactable = false;
            // Disabled with animIfDisabled: the press shakes the face along x from this offset,
            // ends at zero and leaves the scale alone.
            face.anchoredPosition = new Vector2(5, 0);
            button.OnPointerDown(press);
            Assert.True(Sample(62, () => face.anchoredPosition.x).Max() > 1f);
            Assert.Equal(Vector2.zero, face.anchoredPosition);
            Assert.Equal("1.00", Look(face));
            button.animIfDisabled = false;
            button.OnPointerDown(press);
            // With animIfDisabled off, a press on the disabled button changes nothing, so position
            // plus scale keeps one value for 30 frames.
            Assert.Single(Sample(30, () => face.anchoredPosition.x + face.localScale.x).Distinct());

            var pulse = new GameObject("pulse", typeof(RectTransform)).GetComponent<RectTransform>();
            // autoAnim holds the scale at 1 for the first 59 frames, dips below 0.95 in frames 60
            // to 74, and dips again in frames 190 to 259.
            Attach<UIButton>("Auto", "objectsToScale", new[] { pulse }, "autoAnim", true);
            List<float> scales = Sample(260, () => pulse.localScale.x);
            Assert.Equal(1f, scales.Take(59).Min());
            Assert.True(scales.Skip(60).Take(15).Min() < 0.95f);
            Assert.True(scales.Skip(190).Take(70).Min() < 0.95f);

            var scrollFace = new GameObject("scrollFace").transform;
            // The scroll button sits on an object with a Button; scaleOffset 0.8 sets its pressed
            // scale to 0.80 instead of 0.90.
            var scroll = Attach<ScrollBtnScript>(new GameObject("Scroll", typeof(Button)), "objectsToScale", new[] { scrollFace }, "scaleOffset", 0.8f);
            EngineLoop.RunFrames(1);
            scroll.OnPointerDown(press);
            EngineLoop.RunSeconds(0.2f);
            Assert.Equal("0.80", Look(scrollFace));
            scroll.OnPointerUp(press);
            EngineLoop.RunSeconds(0.5f);
            Assert.Equal("1.00", Look(scrollFace));
        }

        [Fact]
        public void NodePopsInOnEachEnable()
        {
            Bare();
            var node = Attach<NodeScaleOpenScript>("Node");
            // Enabling snaps the scale to 0.90. It overshoots above 1.005 within 13 frames,
            // settles at 1.00, and the next enable starts again from 0.90.
            Assert.Equal("0.90", Look(node.transform));
            Assert.True(Sample(13, () => node.transform.localScale.x).Max() > 1.005f);
            Assert.Equal("1.00", Look(node.transform));
            node.gameObject.SetActive(false);
            node.gameObject.SetActive(true);
            Assert.Equal("0.90", Look(node.transform));
        }

        [Fact]
        public void RotatorsTurnEachFrameAndFlipperResets()
        {
            Bare();
            Maps maps = Assets.Shared<Maps>();
            Rotator rotator = UnityEngine.Object.Instantiate(maps.rotator_2);
            rotator.speed = 3;
            Star star = UnityEngine.Object.Instantiate(maps.star);
            Bullet bullet = UnityEngine.Object.Instantiate(maps.bullet);
            var jumperFace = new GameObject("jumperFace").transform;
            Attach<JumperRotator>("Jumper", "tr", jumperFace, "speed", 2f);
            ObjRotator obj = Attach<ObjRotator>("Obj", "rotationVec", new Vector3(1, 2, 5));
            // Rotation is per frame: after 10 frames, speed 3 gives 30 degrees on z and the
            // jumper's speed 2 gives 20 degrees on x. The star and bullet turn their "tr" child by
            // their stored settings.
            EngineLoop.RunFrames(10);
            Near(new Vector3(0, 0, 30), rotator.transform.eulerAngles);
            Near(new Vector3(0, 10, 0), star.transform.Find("tr").localEulerAngles);
            Near(new Vector3(23, 10, 0), bullet.transform.Find("tr").localEulerAngles);
            Near(new Vector3(20, 0, 0), jumperFace.localEulerAngles);
            // ObjRotator ends at 10 and 20 on x and y and stays at 0 on z.
            Near(new Vector3(10, 20, 0), obj.transform.localEulerAngles);

            Flipper flipper = UnityEngine.Object.Instantiate(maps.fliper);
            Rigidbody rb = flipper.GetComponent<Rigidbody>();
            rb.velocity = new Vector3(1, 2, 0);
            flipper.transform.eulerAngles = new Vector3(0, 0, 40);
            // ResetObj zeroes the velocity and sets the rotation to 180 on y, whatever the earlier
            // 40 on z.
            flipper.ResetObj();
            Assert.Equal(Vector3.zero, rb.velocity);
            Near(new Vector3(0, 180, 0), flipper.transform.eulerAngles);
        }

        // A mover steps speed/10 each 1/60 s, stops at +-range and sleeps there before turning back.
        [Fact]
        public void MoverStaysInRangeAndSleepsAtEachEnd()
        {
            Bare();
            EngineLoop.RunFrames(1);
            Mover mover = UnityEngine.Object.Instantiate(Assets.Shared<Maps>().mover_3);
            mover.Setup(-2f, 0.5f, 1f, -1);
            Transform tr = mover.transform.Find("tr");
            List<float> xs = Sample(200, () => tr.localPosition.x);
            // With this Setup the first sample is -0.4, and the position never leaves -1 to 1.
            Assert.Equal(-0.4f, xs[0], 4);
            Assert.Equal(1f, xs.Max());
            Assert.Equal(-1f, xs.Min());
            // SkipWhile and TakeWhile count only the first stay at each end, which must last 30 to
            // 32 frames.
            Assert.InRange(xs.SkipWhile(x => x < 1f).TakeWhile(x => x == 1f).Count(), 30, 32);
            Assert.InRange(xs.SkipWhile(x => x > -1f).TakeWhile(x => x == -1f).Count(), 30, 32);

            // It moves by time, not by frame: frames of half the time move it half as far.
            Time.timeScale = 0.5f;
            Mover slow = UnityEngine.Object.Instantiate(Assets.Shared<Maps>().mover_3);
            slow.Setup(-2f, 0.5f, 1f, -1);
            Transform slowTr = slow.transform.Find("tr");
            List<float> steps = Sample(2, () => slowTr.localPosition.x);
            // At full time one step is -2 / 10 = -0.2; at timeScale 0.5 it becomes -0.1.
            Assert.Equal(-0.1f, steps[1] - steps[0], 4);
        }

        [Fact]
        public void GlitchBurstsAndReturnsToNeutral()
        {
            Bare();
            // A fixed seed makes the random bursts repeat the same way on every run.
            UnityEngine.Random.InitState(3);
            var mat = new Material(Shader.Find("Glitch"));
            mat.SetFloat("_Glitch", 0.5f);
            var glitch = Attach<GlitchShake>("Glitch", "mat", mat);
            // Waking resets _Glitch from the preset 0.5 to 0.
            Assert.Equal(0f, mat.GetFloat("_Glitch"));
            float jumps = 0;
            // jumps sums the glitch texture's absolute y offsets over 600 frames, while g records
            // _Glitch after each frame.
            List<float> g = Sample(600, () => { jumps += Math.Abs(mat.GetTextureOffset("_GlitchTex").y); return mat.GetFloat("_Glitch"); });
            Assert.True(jumps > 0);
            // Counts frames where _Glitch falls back to 0 from a nonzero value, so at least three
            // bursts return to neutral.
            Assert.True(g.Where((v, i) => i > 0 && v == 0 && g[i - 1] != 0).Count() >= 3);
            glitch.gameObject.SetActive(false);
            EngineLoop.RunSeconds(0.3f);
            // Re-enabling after a pause clears both the value and the texture offset.
            glitch.gameObject.SetActive(true);
            Assert.Equal(0f, mat.GetFloat("_Glitch"));
            Assert.Equal(Vector2.zero, mat.GetTextureOffset("_GlitchTex"));
        }

        // Dots 0..count-1 lit; a count above the dots hides the indicator until it fits again.
        [Fact]
        public void BulletDotsFollowTheCountAndHidePastIt()
        {
            Bare();
            SpriteRenderer[] dots = Enumerable.Range(0, 3).Select(i => new GameObject("dot" + i).AddComponent<SpriteRenderer>()).ToArray();
            var script = Attach<GameBulletsScript>("Dots", "bullets", dots, "colorOn", Color.red, "colorOff", Color.gray);
            Func<int, string> show = count =>
            {
                script.BulletsCountChanged(count);
                // The wait lets the indicator finish any change before the dots and scale are
                // read.
                EngineLoop.RunSeconds(0.6f);
                return string.Concat(dots.Select(d => d.color == Color.red ? "x" : "o")) + " " + Look(script.transform);
            };
            Assert.Equal("ooo 1.00", show(0));
            Assert.Equal("xxo 1.00", show(2));
            Assert.Equal("xxx 1.00", show(3));
            // With count 4 and three dots, the lights stay as they were and the indicator's scale
            // drops to 0. Count 1 later brings it back to 1.
            Assert.Equal("xxx 0.00", show(4));
            Assert.Equal("xoo 1.00", show(1));
        }

        // In the Game scene the arena's preset colours the camera, and the stone warning rides in front
        // of the camera: it drops in at its share of the view, flashes, and leaves upwards.
        [Fact]
        public void GameSceneColoursItsArenaAndAnnouncesAStone()
        {
            App.Fresh();
            App.Run("wait 6");
            DataManager.instance.showTutor = false;
            App.Run("click StartCanvasController.PlayPressed", "wait 1");
            Camera camera = Camera.main;
            // The arena index counts from 1, so its colour is entry curArenaIndex - 1, matching
            // the presets test below.
            Assert.Equal(Assets.Shared<Rooms>().globalCameraColor[DataManager.instance.curArenaIndex - 1], camera.backgroundColor);

            App.Run("click GiraNotif.Appear 0.25");
            GiraNotif gira = UnityEngine.Object.FindObjectOfType<GiraNotif>();
            var icon = (SpriteRenderer)Field(gira, "icon");
            List<float> flash = Sample(240, () => icon.color.g);
            Vector3 seen = camera.transform.InverseTransformPoint(icon.transform.position);
            // Half the view height at the icon's depth is z * tan(fov / 2); dividing x by that
            // half width times aspect maps the left and right view edges to -1 and 1.
            float halfHeight = seen.z * Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
            // -0.5 in these units equals -1 + 2 * 0.25, a quarter of the view width from the left
            // edge, as passed to Appear.
            Assert.Equal(-0.5f, seen.x / (halfHeight * camera.aspect), 2);
            Assert.InRange(seen.y, 0.5f * halfHeight, halfHeight);
            // The green channel dips below 0.9 while flashing and is back to white after 240
            // frames.
            Assert.True(flash.Min() < 0.9f);
            Assert.Equal(Color.white, icon.color);
            App.Run("click GiraNotif.Disappear", "wait 1");
            // After Disappear the icon sits above the top edge found earlier, which is measured at
            // the icon's first depth.
            Assert.True(camera.transform.InverseTransformPoint(icon.transform.position).y > halfHeight);
        }

        // ColorPresetN applies entry N-1 of each colour list; the tutorial preset is the entry after them.
        [Fact]
        public void RoomPresetsApplyTheirEntryAndTransferSwapsTwoGuns()
        {
            Bare();
            // The tag lets Camera.main find this camera, whose background colour the presets set.
            Camera camera = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            Rooms rooms = Assets.Shared<Rooms>();
            // The first material of each private list stands for its group.
            Material walls = ((Material[])Field(rooms, "materialsWithShadow"))[0];
            Material fronts = ((Material[])Field(rooms, "materialsWithoutShadow"))[0];
            for (int n = 1; n <= 6; n++)
            {
                // Presets 1 to 5 are called by name through reflection; the tutorial preset takes
                // the sixth entry.
                if (n <= 5) typeof(Rooms).GetMethod("ColorPreset" + n).Invoke(rooms, null);
                else rooms.ColorTutorPreset();
                Assert.Equal(rooms.mainColor[n - 1], walls.GetColor("_Color"));
                Assert.Equal(rooms.shadowColor[n - 1], walls.GetColor("_ShadowColor"));
                Assert.Equal(rooms.fogColor[n - 1], fronts.GetColor("_ColorFog"));
                Assert.Equal(Color.white, fronts.GetColor("_ShadowColor"));
                Assert.Equal(rooms.globalFogColor[n - 1], RenderSettings.fogColor);
                Assert.Equal(rooms.globalCameraColor[n - 1], camera.backgroundColor);
            }

            Guns guns = ScriptableObject.CreateInstance<Guns>();
            guns.guns = new[] { "a", "b", "c" }.Select(name => new GunSettings { name = name }).ToArray();
            // Transfer swaps the guns at from and to, so abc becomes cba and b stays in the
            // middle.
            Assets.Set(guns, "from", 0);
            Assets.Set(guns, "to", 2);
            guns.Transfer();
            Assert.Equal("cba", string.Concat(guns.guns.Select(g => g.name)));
        }

        [Fact]
        public void PhoneLayoutsAreSavedAndShownWithTheirCanvasMatch()
        {
            App.Fresh();
            App.Run("wait 6");
            var rt = new GameObject("bottomButtons", typeof(RectTransform)).GetComponent<RectTransform>();
            var scaler = new GameObject("canvas", typeof(RectTransform)).AddComponent<CanvasScaler>();
            // The entry type is looked up by name in iPhoneXFix's assembly and built with its
            // non-public constructor allowed.
            Type entryType = typeof(iPhoneXFix).Assembly.GetType("iPhoneXFixObjects");
            Array entries = Array.CreateInstance(entryType, 1);
            entries.SetValue(Activator.CreateInstance(entryType, true), 0);
            entryType.GetField("rt").SetValue(entries.GetValue(0), rt);
            iPhoneXFix fix = Attach<iPhoneXFix>("Fix", "objects", entries, "canvases", new[] { scaler });
            Action[] saves = { fix.SaveForNormal, fix.SaveForNormalWithBanner, fix.SaveFix, fix.SaveFixWithBanner };
            Action[] shows = { fix.ShowNormal, fix.ShowNormalWithBanner, fix.ShowFix, fix.ShowFixWithBanner };
            for (int i = 0; i < 4; i++)
            {
                // Each save records a distinct height: 100, 200, 300 and 400.
                rt.anchoredPosition = new Vector2(0, 100 * (i + 1));
                saves[i]();
            }
            // Showing in mixed order proves each layout kept its own saved position. The two fix
            // layouts set the canvas match to 0 and the normal ones to 1.
            foreach (int i in new[] { 2, 0, 3, 1 })
            {
                shows[i]();
                Assert.Equal(new Vector2(0, 100 * (i + 1)), rt.anchoredPosition);
                Assert.Equal(i < 2 ? 1f : 0f, scaler.matchWidthOrHeight);
            }
            fix.CheckBanner();
            // CheckBanner picks between the two normal layouts: 200 with a banner on screen, 100
            // without.
            Assert.Equal(new Vector2(0, AdsManager.Instance.BannerOnScreen ? 200 : 100), rt.anchoredPosition);
        }

        [Fact]
        public void SectionReaderLogsItsSection()
        {
            Bare();
            TextAsset section = Assets.Shared<Sections>().AllSections[0].sectionsType[0];
            TextWriter console = Console.Out;
            var log = new StringWriter();
            // Console output is captured so the reader's output can be searched, and it is
            // restored in finally.
            Console.SetOut(log);
            try
            {
                Attach<SectionReader>("Reader", "section", section);
                EngineLoop.RunFrames(1);
            }
            finally { Console.SetOut(console); }
            // One frame is enough for the reader to write the whole section text.
            Assert.Contains(section.text, log.ToString());
        }
    }
}
