using System.Collections.Generic;
using RepoTV.Model;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Video;

namespace RepoTV
{
    // Physical controls mounted on the cabinet: the screen itself carries no
    // buttons, remote or touch panel. The nearest control along the view ray wins.
    public class TvController : MonoBehaviour
    {
        /// <summary>
        /// Distance along the view ray, in world units, beyond which controls are ignored.
        /// </summary>
        private const float InteractRange = 3f;
        /// <summary>
        /// Also used as the brightness step, so 20 scroll notches cover either full range.
        /// </summary>
        private const float VolumeStep = 0.05f;
        /// <summary>
        /// The volume knob turns from -135 to +135 degrees, 270 degrees in all.
        /// </summary>
        private const float KnobSweep = 135f;
        // The canned static loop is a texture, not a signal: keep it under the
        // recording so picking a no-signal channel is still obviously a state.
        private const float StaticLoudness = 0.35f;
        // How long a channel switch takes to reach every client before they all
        // present the same frame.
        private const double StartLead = 0.53;

        public Transform tvRoot;
        public int layoutId;

        // Assigned by TvPrefabBuilder.
        public MeshRenderer bodyRenderer;
        public Transform channelUp;
        public Transform channelDown;
        public Transform volumeKnob;
        public Transform powerButton;
        public Transform shuffleSwitch;
        public Transform shuffleLever;
        public Transform brightnessKnob;
        public MeshRenderer ledRenderer;
        public Material ledOnMaterial;
        public Material ledOffMaterial;
        public VideoPlayer videoPlayer;
        public AudioSource audioSource;
        public AudioSource staticSource;

        /// <summary>
        /// True only while the TV reads the grab input itself. It is reset in a finally block even
        /// if the read throws.
        /// </summary>
        internal static bool BypassInputPatch;

        private readonly List<string> history = new List<string>();

        private PhotonView photonView;
        private ItemToggle itemToggle;
        private PhysGrabObject physGrabObject;
        private ItemEquippable itemEquippable;
        private static readonly AccessTools.FieldRef<PlayerController, float> InputDisableTimer =
            AccessTools.FieldRefAccess<PlayerController, float>("InputDisableTimer");
        private static readonly AccessTools.FieldRef<PhysGrabObject, bool> HeldByLocalPlayer =
            AccessTools.FieldRefAccess<PhysGrabObject, bool>("heldByLocalPlayer");
        private static readonly AccessTools.FieldRef<ItemToggle, bool> ToggleDisabled =
            AccessTools.FieldRefAccess<ItemToggle, bool>("disabled");
        private static readonly AccessTools.FieldRef<ItemEquippable, bool> IsEquipped =
            AccessTools.FieldRefAccess<ItemEquippable, bool>("isEquipped");

        private Material screenMaterial;
        private Material[] bodyMaterials;
        private RenderTexture renderTexture;

        private bool powered;
        private string currentVideo;
        private double videoStartTime;
        private float volume;
        private bool everPlayed;
        private bool shuffle;
        /// <summary>
        /// Starts at the shuffle-off position so the lever does not swing on spawn.
        /// </summary>
        private float leverAngle = SwitchDown;
        private float brightness = 0.5f;
        private bool brightnessDirty;
        private float brightnessSendTimer;
        /// <summary>
        /// Far in the past so the first power-on never counts as racing a recent channel message.
        /// </summary>
        private float lastPlayMessageTime = -100f;

        private bool awaitingPlay;
        private float awaitingTimer;

        private bool waitingForStart;
        private bool noSignal;
        private bool preparing;

        private float volumeSendTimer;
        private bool volumeDirty;
        /// <summary>
        /// The first tint always writes _Color unless the tint itself is about -1.
        /// </summary>
        private float lastTint = -1f;

        private TvGeometry.Control? aimed;
        private float channelUpPress;
        private float channelDownPress;
        private float powerPress;
        private float channelSpin;
        private bool ownPower;

        private TvLayout Layout => TvLayout.Get(layoutId);

        private void Awake()
        {
            photonView = GetComponent<PhotonView>();
            itemToggle = GetComponent<ItemToggle>();
            // Without an assigned root, sounds and aiming are placed relative to this object.
            if (!tvRoot) tvRoot = transform;
            physGrabObject = GetComponent<PhysGrabObject>();
            itemEquippable = GetComponent<ItemEquippable>();
            volume = Plugin.DefaultVolume.Value;
        }

        private void Start()
        {
            // Keep the game's own toggle input off the TV; power is switched
            // through the cabinet's button.
            if (itemToggle) ToggleDisabled.Invoke(itemToggle) = true;

            // The body's second material is the screen.
            bodyMaterials = bodyRenderer.materials;
            // Unity's renderer.materials returns per-renderer instances, so tinting this screen
            // leaves other sets untouched. With one material there is no screen and ApplyScreen
            // does nothing. OnDestroy destroys these instances.
            screenMaterial = bodyMaterials.Length > 1 ? bodyMaterials[1] : null;

            // Sized by the layout. There is no depth buffer because only video is blitted into it.
            renderTexture = new RenderTexture(Layout.RenderWidth, Layout.RenderHeight, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB)
            {
                name = "RepoTV Screen RT",
                // mip-mapped so the screen holds together from across the truck
                useMipMap = true,
                autoGenerateMips = true,
                filterMode = FilterMode.Trilinear,
                anisoLevel = 4,
            };
            renderTexture.Create();
            videoPlayer.targetTexture = renderTexture;
            videoPlayer.prepareCompleted += OnPrepared;
            videoPlayer.loopPointReached += OnVideoEnded;
            videoPlayer.errorReceived += (vp, msg) =>
            {
                Plugin.Log.LogWarning($"Video error on \"{currentVideo}\": {msg}");
                // An error shows static and ends the preparing state, so the screen does not stay
                // blank.
                noSignal = true;
                preparing = false;
            };

            // Route through the game's sound-effect bus so the game's volume
            // settings apply to the TV as well.
            if (AudioManager.instance && AudioManager.instance.SoundMasterGroup)
            {
                var sfx = AudioManager.instance.SoundMasterGroup.audioMixer.FindMatchingGroups("Sound Effects");
                // Falls back to the master group when no "Sound Effects" group exists.
                audioSource.outputAudioMixerGroup = sfx.Length > 0 ? sfx[0] : AudioManager.instance.SoundMasterGroup;
                if (staticSource) staticSource.outputAudioMixerGroup = audioSource.outputAudioMixerGroup;
            }
            ApplyVolume();
            ApplyScreen();
        }

        private void OnDestroy()
        {
            if (renderTexture)
            {
                // The texture is created in code, so it is released and destroyed here to free GPU
                // memory.
                renderTexture.Release();
                Destroy(renderTexture);
            }
            if (bodyMaterials != null)
                foreach (var material in bodyMaterials) Destroy(material);
        }

        private void Update()
        {
            // Power is polled each frame, so toggles arriving from other clients are picked up as
            // well.
            bool on = IsPoweredState;
            if (on != powered) OnPowerChanged(on);

            // Playback was prepared early and held at frame 0. It starts once the shared start
            // time arrives.
            if (waitingForStart && powered && NetTime() >= videoStartTime)
            {
                waitingForStart = false;
                videoPlayer.Play();
            }

            // If no channel message follows a power-on, the host picks one.
            if (awaitingPlay)
            {
                awaitingTimer += Time.deltaTime;
                // Clients only wait. The host falls back after 1 second without a channel message.
                if (awaitingTimer > 1f && SemiFunc.IsMasterClientOrSingleplayer())
                {
                    awaitingPlay = false;
                    BroadcastPlay(currentVideo ?? PickStartVideo());
                }
            }

            HandleLocalInput();
            SendVolumeIfDirty();
            Animate();
            ApplyScreen();
        }

        private void HandleLocalInput()
        {
            aimed = null;
            // Clears aiming while the TV is equipped or player input is disabled, so no control
            // highlights.
            if ((itemEquippable && IsEquipped.Invoke(itemEquippable)) ||
                !PlayerController.instance || InputDisableTimer.Invoke(PlayerController.instance) > 0) return;

            aimed = FindAimedControl();

            // Over the two wheels the scroll input is claimed for this frame;
            // over any control, a grab press is claimed instead of picking the
            // TV up, unless something is already held.
            var wheel = aimed == TvGeometry.Control.Volume || aimed == TvGeometry.Control.Brightness;
            if (wheel)
            {
                // Frame stamp that marks this frame's scroll as taken by the TV.
                ScrollCaptureFrame = Time.frameCount;
                float scroll = InputManager.instance ? InputManager.instance.GetScrollY() : 0f;
                if (scroll != 0f && aimed == TvGeometry.Control.Volume)
                {
                    // Only the scroll direction counts. For example, volume 0.5 plus one notch up
                    // gives 0.55, clamped to [0, 1].
                    volume = Mathf.Clamp01(volume + Mathf.Sign(scroll) * VolumeStep);
                    volumeDirty = true;
                    ApplyVolume();
                }
                else if (scroll != 0f)
                {
                    brightness = Mathf.Clamp01(brightness + Mathf.Sign(scroll) * VolumeStep);
                    brightnessDirty = true;
                }
            }

            bool holding = PhysGrabber.instance && PhysGrabber.instance.grabbed;
            bool grabClaim = false;
            // Grab is claimed only when a control is aimed and the hand is empty. Otherwise
            // grabbing works as usual.
            if (aimed != null && !holding)
            {
                GrabCaptureFrame = Time.frameCount;
                BypassInputPatch = true;
                try { grabClaim = SemiFunc.InputDown(InputKey.Grab); }
                finally { BypassInputPatch = false; }
            }
            bool interact = grabClaim || SemiFunc.InputDown(InputKey.Interact);
            if (!interact) return;
            // Grab over a wheel is swallowed so it neither picks up the TV nor presses anything.
            if (grabClaim && (aimed == TvGeometry.Control.Volume || aimed == TvGeometry.Control.Brightness)) return;

            switch (aimed)
            {
                case TvGeometry.Control.Volume:
                case TvGeometry.Control.Brightness:
                    return; // the wheel is turned with the scroll wheel; grab/interact must not act on it
                case TvGeometry.Control.ChannelUp: PressChannel(1); return;
                case TvGeometry.Control.ChannelDown: PressChannel(-1); return;
                case TvGeometry.Control.Power: PressPower(); return;
                case TvGeometry.Control.Shuffle: PressShuffle(); return;
            }

            // Aiming at the body while holding the cabinet: a switch, not a grab.
            if (physGrabObject && HeldByLocalPlayer.Invoke(physGrabObject)) PressPower();
        }

        private TvGeometry.Control? FindAimedControl()
        {
            var cam = Camera.main;
            if (!cam) return null;
            var ray = new Ray(cam.transform.position, cam.transform.forward);
            // Assumes uniform scale, since only x is read.
            float scale = tvRoot.lossyScale.x;

            TvGeometry.Control? best = null;
            float bestDist = float.MaxValue;
            foreach (TvGeometry.Control c in System.Enum.GetValues(typeof(TvGeometry.Control)))
            {
                // The brightness slider is sampled along its travel.
                int samples = c == TvGeometry.Control.Brightness ? 9 : 1;
                for (int i = 0; i < samples; i++)
                {
                    // Nine points from -1 to +1 times the half travel plus a margin. For example,
                    // i = 4 gives dx = 0, the slider centre.
                    float dx = samples == 1 ? 0f : Mathf.Lerp(-1f, 1f, i / (samples - 1f)) * (Layout.SliderHalfTravel + 0.008f * Layout.ControlScale);
                    // pushed past the button face, so aiming needs no precision
                    var world = tvRoot.TransformPoint(UnityConvert.V(Layout.Pos(c)) + new Vector3(dx, 0f, 0.012f * Layout.ControlScale));
                    float hitRadius = Layout.HitRadius(c) * scale;
                    var toPoint = world - ray.origin;
                    float along = Vector3.Dot(toPoint, ray.direction);
                    // Points behind the camera or beyond InteractRange are skipped.
                    if (along < 0f || along > InteractRange) continue;
                    // The perpendicular distance from the ray must fall within the hit radius.
                    // Among hits, the nearest along the ray wins.
                    if ((toPoint - ray.direction * along).sqrMagnitude <= hitRadius * hitRadius && along < bestDist)
                    {
                        bestDist = along;
                        best = c;
                    }
                }
            }
            if (best == null) return null;

            // Respect things between the player and the aimed point.
            if (Physics.Raycast(ray, out var hit, bestDist, ~0, QueryTriggerInteraction.Ignore)
                && hit.distance < bestDist - 0.06f
                && !hit.collider.transform.IsChildOf(transform))
                return null;
            return best;
        }

        private void PressPower()
        {
            powerPress = 0.15f;
            // Read before toggling, since the toggle flips the state this depends on.
            bool turningOn = !IsPoweredState;
            if (itemToggle)
                itemToggle.ToggleItem(turningOn, SemiFunc.PhotonViewIDPlayerAvatarLocal());
            else if (SemiFunc.IsMultiplayer() && photonView && photonView.ViewID != 0)
                // Without an ItemToggle the TV keeps its own power state in sync.
                photonView.RPC(nameof(RepoTV_PowerRPC), RpcTarget.All, turningOn);
            else
                RepoTV_PowerRPC(turningOn);

            // Switching on resumes the last channel, or picks a starting one.
            if (turningOn) BroadcastPlay(currentVideo ?? PickStartVideo());
        }

        private void PressChannel(int dir)
        {
            if (dir > 0) channelUpPress = 0.15f; else channelDownPress = 0.15f;
            // While off, channel buttons only click and keep the current channel.
            if (!powered) { Click(); return; }

            BroadcastPlay(NextVideo(dir));
        }

        // With shuffle on, "down" goes back to the previous pick and "up" draws
        // a random one that was not seen recently.
        private string NextVideo(int dir)
        {
            if (!shuffle) return VideoLibrary.Step(currentVideo, dir);
            // Paired with PlayLocal, which then drops the last entry, so repeated "down" walks
            // back through history.
            if (dir < 0 && history.Count >= 2) return history[history.Count - 2];
            // For example, 10 videos give a window of 5, and the current one is always avoided
            // too. With 1 video the window is 0.
            int window = Mathf.Min(8, VideoLibrary.Count / 2);
            var avoid = new HashSet<string>(history.GetRange(Mathf.Max(0, history.Count - window), Mathf.Min(window, history.Count)));
            if (currentVideo != null) avoid.Add(currentVideo);
            return VideoLibrary.RandomAvoiding(avoid);
        }

        private void PressShuffle()
        {
            bool on = !shuffle;
            // Sent to All, sender included, so every client changes state the same way.
            if (SemiFunc.IsMultiplayer() && photonView && photonView.ViewID != 0)
                photonView.RPC(nameof(RepoTV_ShuffleRPC), RpcTarget.All, on);
            else
                RepoTV_ShuffleRPC(on);
        }

        [PunRPC]
        private void RepoTV_ShuffleRPC(bool on)
        {
            shuffle = on;
            Click();
        }

        private bool IsPoweredState => itemToggle ? itemToggle.toggleState : ownPower;

        // Power state for a TV without an ItemToggle.
        [PunRPC]
        private void RepoTV_PowerRPC(bool on)
        {
            // Repeated messages with the same state play no sound.
            if (ownPower == on) return;
            ownPower = on;
            try
            {
                (on ? AssetManager.instance?.soundDeviceTurnOn : AssetManager.instance?.soundDeviceTurnOff)
                    ?.Play(tvRoot.position);
            }
            catch (System.Exception) { } // no asset yet: the change still applies
        }

        private string PickStartVideo()
        {
            // Only the very first start can be random. Later power-ons fall back to the first
            // video when nothing is current.
            if (everPlayed || !Plugin.ShuffleOnFirstPowerOn.Value) return VideoLibrary.First;
            return VideoLibrary.Random();
        }

        private void Click()
        {
            try { AssetManager.instance?.soundDeviceTurnOff?.Play(tvRoot.position, 0.4f); }
            catch (System.Exception) { }
        }

        // Single-player has no network clock, so the local one is used there.
        private static double NetTime()
        {
            return SemiFunc.IsMultiplayer() ? PhotonNetwork.Time : Time.realtimeSinceStartupAsDouble;
        }

        private void BroadcastPlay(string video)
        {
            // For example, NetTime 100.00 gives start 100.53 on every client.
            double startTime = NetTime() + StartLead;
            if (SemiFunc.IsMultiplayer() && photonView && photonView.ViewID != 0)
                photonView.RPC(nameof(RepoTV_PlayRPC), RpcTarget.All, video ?? "", startTime);
            else
                PlayLocal(video, startTime);
        }

        [PunRPC]
        private void RepoTV_PlayRPC(string video, double startTime)
        {
            PlayLocal(string.IsNullOrEmpty(video) ? null : video, startTime);
        }

        private void SendVolumeIfDirty()
        {
            volumeSendTimer -= Time.deltaTime;

            brightnessSendTimer -= Time.deltaTime;
            // Throttled to one send per 0.12 s, roughly 8 per second. The dirty flag keeps the
            // final value pending until it is sent.
            if (brightnessDirty && brightnessSendTimer <= 0f)
            {
                brightnessDirty = false;
                brightnessSendTimer = 0.12f;
                if (SemiFunc.IsMultiplayer() && photonView && photonView.ViewID != 0)
                    photonView.RPC(nameof(RepoTV_BrightnessRPC), RpcTarget.Others, brightness);
            }

            // send at most ~8/s while turning the knob; the last value still lands
            if (!volumeDirty || volumeSendTimer > 0f) return;
            volumeDirty = false;
            volumeSendTimer = 0.12f;
            if (SemiFunc.IsMultiplayer() && photonView && photonView.ViewID != 0)
                photonView.RPC(nameof(RepoTV_VolumeRPC), RpcTarget.Others, volume);
        }

        [PunRPC]
        private void RepoTV_BrightnessRPC(float b)
        {
            // Received values are clamped the same way as local input.
            brightness = Mathf.Clamp01(b);
        }

        // The wheel scales the configured brightness between 0.4x and 1.6x.
        private float PictureBrightness =>
            Plugin.ScreenBrightness.Value * Mathf.Lerp(0.4f, 1.6f, brightness);

        [PunRPC]
        private void RepoTV_VolumeRPC(float v)
        {
            volume = Mathf.Clamp01(v);
            ApplyVolume();
        }

        private void OnPowerChanged(bool on)
        {
            powered = on;
            if (on)
            {
                // A channel message in the last couple of seconds is the same
                // switch-on racing ahead of our power toggle: start there. Old
                // messages are late deliveries after manual play and must not
                // hijack the current channel.
                if (currentVideo != null && Time.time - lastPlayMessageTime < 2f) StartVideo();
                else { awaitingPlay = true; awaitingTimer = 0f; }
            }
            else
            {
                awaitingPlay = false;
                preparing = false;
                waitingForStart = false;
                // Stop is called only when a clip is loaded or playing.
                if (videoPlayer.isPlaying || videoPlayer.isPrepared) videoPlayer.Stop();
                audioSource.Stop();
                if (staticSource) staticSource.Stop();
            }
            if (ledRenderer) ledRenderer.sharedMaterial = on ? ledOnMaterial : ledOffMaterial;
        }

        private void PlayLocal(string video, double startTime)
        {
            // Stored even while off, so the next power-on resumes this channel.
            currentVideo = video;
            videoStartTime = startTime;
            lastPlayMessageTime = Time.time;
            if (video != null)
            {
                // Going back to the pick before last drops the latest entry, so
                // the history stays a single path.
                if (history.Count >= 2 && history[history.Count - 2] == video)
                    history.RemoveAt(history.Count - 1);
                else if (history.Count == 0 || history[history.Count - 1] != video)
                    history.Add(video);
                // Capped at 50 entries, dropping the oldest.
                if (history.Count > 50) history.RemoveAt(0);
            }
            awaitingPlay = false;
            // While off, the message is only recorded. Nothing plays or clicks.
            if (powered)
            {
                Click();
                channelSpin++;
                StartVideo();
            }
        }

        private void StartVideo()
        {
            everPlayed = true;
            waitingForStart = false;
            string path = VideoLibrary.PathFor(currentVideo);
            // A null channel or a video with no local file shows static instead of playing.
            noSignal = path == null;
            if (noSignal)
            {
                if (videoPlayer.isPlaying) videoPlayer.Stop();
                if (currentVideo != null)
                    Plugin.Log.LogInfo($"No local copy of \"{currentVideo}\"; showing static.");
                return;
            }

            // Stopped before the url changes so the old clip is not kept playing during
            // preparation.
            videoPlayer.Stop();
            videoPlayer.url = path;
            videoPlayer.controlledAudioTrackCount = 1;
            videoPlayer.EnableAudioTrack(0, true);
            // Audio goes through audioSource so the volume and mixer routing set above apply.
            videoPlayer.SetTargetAudioSource(0, audioSource);
            preparing = true;
            videoPlayer.Prepare();
        }

        private void OnPrepared(VideoPlayer vp)
        {
            preparing = false;
            if (!powered) { vp.Stop(); return; }

            // Every client converges on the same playhead after the lead time.
            double position = NetTime() - videoStartTime;
            ApplyVolume();
            if (position < 0)
            {
                vp.time = 0;
                waitingForStart = true;
                return;
            }
            double length = vp.length;
            // For example, length 60 and position 130 seeks to 10. Very short clips are not
            // wrapped.
            if (length > 0.5) position %= length; // joiners may arrive a loop in
            vp.time = position;
            vp.Play();
        }

        private void OnVideoEnded(VideoPlayer vp)
        {
            // At the end of a clip the host moves on to the next one.
            if (powered && SemiFunc.IsMasterClientOrSingleplayer())
                BroadcastPlay(NextVideo(1));
        }

        private void ApplyVolume()
        {
            if (audioSource) audioSource.volume = volume * Plugin.MaxVolume.Value;
            // Static follows the volume at 35% of the picture's loudness.
            if (staticSource) staticSource.volume = volume * Plugin.MaxVolume.Value * StaticLoudness;
        }

        // The screen's three states: the off panel, the live picture, or
        // static when there is no signal.
        private void ApplyScreen()
        {
            if (!screenMaterial) return;

            // Also requires isPlaying, so static shows until the first frame actually runs.
            bool hasPicture = powered && !noSignal && !preparing && !waitingForStart &&
                              videoPlayer.isPlaying;

            if (!powered)
            {
                screenMaterial.mainTexture = TvPrefabBuilder.ScreenOff;
                SetScreenTint(1f);
                screenMaterial.mainTextureScale = Vector2.one;
                screenMaterial.mainTextureOffset = Vector2.zero;
                return;
            }

            if (hasPicture)
            {
                if (staticSource && staticSource.isPlaying) staticSource.Stop();
                screenMaterial.mainTexture = renderTexture;
                SetScreenTint(PictureBrightness);
                screenMaterial.mainTextureScale = Vector2.one;
                screenMaterial.mainTextureOffset = Vector2.zero;
                return;
            }

            // No signal: tiled grain, jittered every frame.
            if (staticSource && !staticSource.isPlaying)
            {
                // A random start offset so the loop does not restart identically each time.
                staticSource.time = Random.Range(0f, 0.9f);
                staticSource.Play();
            }
            screenMaterial.mainTexture = TvPrefabBuilder.Static;
            // Static is drawn at 80% of the picture brightness.
            SetScreenTint(PictureBrightness * 0.8f);
            const float repeats = 2f;
            screenMaterial.mainTextureScale = new Vector2(repeats, repeats);
            // A new random offset every frame makes the grain jitter.
            screenMaterial.mainTextureOffset = new Vector2(Random.value, Random.value);
        }

        private void SetScreenTint(float b)
        {
            // The screen shader multiplies the picture by its _Color; it is only
            // set when the value changes.
            if (Mathf.Approximately(b, lastTint) || !screenMaterial.HasProperty("_Color")) return;
            lastTint = b;
            screenMaterial.SetColor("_Color", new Color(b, b, b, 1f));
        }

        // Frames in which the TV claimed the scroll and grab inputs.
        internal static int ScrollCaptureFrame = -100;
        /// <summary>
        /// Set in the past so no early frame number matches before the TV first claims input.
        /// </summary>
        internal static int GrabCaptureFrame = -100;

        internal const float SwitchDown = -32f;

        private void Animate()
        {
            float dt = Time.deltaTime;
            channelUpPress = Mathf.Max(0f, channelUpPress - dt);
            channelDownPress = Mathf.Max(0f, channelDownPress - dt);
            powerPress = Mathf.Max(0f, powerPress - dt);

            SetButton(channelUp, TvGeometry.Control.ChannelUp, channelUpPress);
            SetButton(channelDown, TvGeometry.Control.ChannelDown, channelDownPress);
            SetButton(powerButton, TvGeometry.Control.Power, powerPress);

            // Shuffle on tilts the lever to +32 degrees, off to -32, at 600 degrees per second.
            float angleTarget = shuffle ? -SwitchDown : SwitchDown;
            leverAngle = Mathf.MoveTowards(leverAngle, angleTarget, 600f * dt);
            if (shuffleLever) shuffleLever.localRotation = Quaternion.Euler(leverAngle, 0f, 0f);
            float scale = Layout.ControlScale;
            float switchMul = (aimed == TvGeometry.Control.Shuffle ? 1.12f : 1f) * scale;
            if (shuffleSwitch) shuffleSwitch.localScale = Vector3.one * switchMul;
            if (shuffleLever) shuffleLever.localScale = Vector3.one * switchMul;

            // For example, volume 0 gives -135 degrees, 0.5 gives 0 and 1 gives +135.
            float angle = Mathf.Lerp(-KnobSweep, KnobSweep, volume);
            volumeKnob.localRotation = Quaternion.Euler(0f, 0f, angle);
            volumeKnob.localScale = Vector3.one * ((aimed == TvGeometry.Control.Volume ? 1.1f : 1f) * scale);
            if (brightnessKnob)
            {
                var center = UnityConvert.V(Layout.Pos(TvGeometry.Control.Brightness));
                // Brightness 0 puts the knob at +half travel and 1 at -half travel, so it moves
                // toward -x as brightness rises.
                brightnessKnob.localPosition = center + new Vector3(Layout.SliderHalfTravel * (1f - 2f * brightness), 0f, 0f);
                brightnessKnob.localScale = Vector3.one * ((aimed == TvGeometry.Control.Brightness ? 1.15f : 1f) * scale);
            }
        }

        private void SetButton(Transform t, TvGeometry.Control c, float press)
        {
            if (!t) return;
            float scale = Layout.ControlScale;
            var center = UnityConvert.V(Layout.Pos(c));
            // A press sinks the button 0.005 times the control scale along -z for 0.15 s.
            t.localPosition = center - new Vector3(0f, 0f, press > 0f ? 0.005f * scale : 0f);
            t.localScale = Vector3.one * ((aimed == c ? 1.12f : 1f) * scale);
        }
    }
}
