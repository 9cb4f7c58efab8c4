/*
 * Manages UI screens in a Unity scene. Each screen is a prefab loaded from an RData, instantiated,
 * parented under a transform for its layer, and kept in a per-layer list sorted by priority; that
 * list drives camera depth, hiding and input flags. Screen and level changes are queued: each
 * public request takes a fresh number, starts its coroutine and enqueues it, and the coroutine
 * waits until its entry is at the front and no other transition runs. It then hides and destroys
 * the old main-layer screens, can show a transition screen, loads the new screen or level, and
 * releases the transition flag. A mixed history of screens and levels lets LoadPrevious replay
 * earlier states through the same internal coroutines with number 0, which skips the queue. A
 * loading screen set through LoadingScreen_SetLoading is taken by the next change, and static
 * events report each stage to listeners.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace BelmeZa
{
    /// <summary>
    /// Singleton component: Awake keeps the first instance and destroys any later copy, and every
    /// static accessor reads that one instance.
    /// </summary>
    public class ScreenManager : UnityBehaviour
    {
        /// <summary>
        /// When left null, DebugLog falls back to WARN as its threshold, so TRACE, DEBUG and INFO
        /// messages are dropped.
        /// </summary>
        public static Func<LogLevel> GetEditorLogLevel = null;
        
        /// <summary>
        /// The declared order matters: DebugLog compares levels with "&lt;", so TRACE is the lowest
        /// and ERROR the highest.
        /// </summary>
        public enum LogLevel
        {
            TRACE,
            DEBUG,
            INFO,
            WARN,
            ERROR,
        }

        /// <summary>
        /// Points to a configured layer by its ID only. The ID is matched against LayerInfos.ID
        /// from the layer settings asset, and against the keys of m_CurrentScreens and
        /// m_LayerObjects.
        /// </summary>
        [Serializable]
        public class Layer
        {
            /// <summary>
            /// Defaults to 0, so a Layer built with the parameterless constructor refers to
            /// whichever configured layer has ID 0.
            /// </summary>
            public int m_LayerID = 0;

            public Layer()
            {
            }

            public Layer(int layerID)
            {
                this.m_LayerID = layerID;
            }

            /// <summary>
            /// Builds a readable label and resolves the name through the singleton when it can. For
            /// example, ID 3 with a configured layer named "Popup" gives "[Layer:
            /// m_LayerID=(3;Popup)]", an unknown ID gives "(3;null)", and with no manager or no
            /// loaded layers it gives "(3)".
            /// </summary>
            public override string ToString()
            {
                string layerName = String.Format("({0}", m_LayerID);
                // Reading Instance logs an error when no manager exists, so calling ToString
                // outside a managed scene produces console noise.
                if (Instance != null)
                {
                    if (Instance.m_Layer != null)
                    {
                        var layer = Instance.m_Layer.Find(l => l.ID == m_LayerID);
                        if (layer != null)
                            layerName += ";" + layer.m_LayerName;
                        else
                            layerName += ";null";
                    }
                }
                layerName += ")";
                return String.Format("[Layer: m_LayerID={0}]", layerName);
            }
        }
        
        /// <summary>
        /// Record of one screen held in the layer lists and in the history. A null m_RData marks a
        /// screen registered through AddCamera: the manager never reparents, moves or destroys such
        /// a screen's GameObject.
        /// </summary>
        protected class ScreenInfos
        {
            /// <summary>
            /// Readonly: the history compares this reference to recognise a screen that was shown
            /// again, and LoadPrevious reloads the screen from it.
            /// </summary>
            public readonly RData m_RData = null;
            /// <summary>
            /// May be null for ShowScreen requests without a layer; ShowScreen_Internal then takes
            /// the layer from the instantiated UIScreen's m_DefaultLayer.
            /// </summary>
            public Layer m_Layer = new Layer();
            /// <summary>
            /// Sort key inside a layer. Lower values sit lower in the list, and the last index is
            /// the top screen. Equal priorities keep arrival order, so a newcomer goes above
            /// screens that share its priority.
            /// </summary>
            public int m_Priority = 0;
            /// <summary>
            /// A screen with this flag hides the contiguous visible screens below it when inserted,
            /// and reveals them again when destroyed.
            /// </summary>
            public bool m_HideOther = false;
            /// <summary>
            /// Only a stored flag in this class. ChangeScreenInput writes it, and subclasses can
            /// act on it.
            /// </summary>
            public bool m_ReceiveInputs = false;
            /// <summary>
            /// While true, SetCameraEnabled keeps the screen's cameras off even when asked to
            /// enable them.
            /// </summary>
            public bool m_IsHidden = false;
            public UIScreen m_UIScreen = null;
            /// <summary>
            /// Opaque initialisation argument handed to UIScreen.InitInfos right after
            /// instantiation. For a loading screen it is the object array built in
            /// PlayLoadingScreen.
            /// </summary>
            public object m_ScreenInfos = null;
            /// <summary>
            /// Invoked once the screen is inserted and registered, before its intro plays.
            /// </summary>
            public Action<UIScreen> m_OnScreenLoaded = null;

            /// <summary>
            /// m_ReceiveInputs and m_IsHidden are not parameters and start false. Input and hiding
            /// are worked out later by InsertScreen.
            /// </summary>
            public ScreenInfos(RData a_RData, Layer a_Layer, UIScreen aScreen, int a_Priority, bool a_HideOther, object a_ScreenInfos, System.Action<UIScreen> a_OnScreenLoaded)
            {
                m_RData = a_RData;
                m_Layer = a_Layer;
                m_Priority = a_Priority;
                m_HideOther = a_HideOther;
                m_ScreenInfos = a_ScreenInfos;
                m_UIScreen = aScreen;
                m_OnScreenLoaded = a_OnScreenLoaded;
            }
        }
        
        /// Set if you want the BaseCameraDepth different then the default one.
        public int m_BaseCameraDepth = 10;

        /// <summary>
        /// Read by Awake and by ChangeLevel, ChangeScreen, ChangeAndGetScreen and LoadPrevious.
        /// When true, those calls copy m_DefaultTransitionScreen into m_CurrentTransitionScreen and
        /// play it.
        /// </summary>
        public bool m_UseDefaultTransition = false;
        public RData m_DefaultTransitionScreen = null;

        /// <summary>
        /// The change coroutines read m_MainLayer.m_LayerID directly, so this must be assigned
        /// before any ChangeScreen, ChangeLevel or LoadPrevious request.
        /// </summary>
        public Layer m_MainLayer = null;
        /// <summary>
        /// Transition screens are shown and hidden on this layer, alongside the main-layer outros
        /// and intros.
        /// </summary>
        public Layer m_TransitionLayer = null;
        /// <summary>
        /// PlayLoadingScreen places its screen on this layer through ChangeScreen_Internal with
        /// isLoading set.
        /// </summary>
        public Layer m_LoadingLayer = null;
        
        /// <summary>
        /// Layer ID to the child transform that parents that layer's instantiated screens. Awake
        /// fills it from the settings, and InsertScreen adds fallbacks for unknown IDs.
        /// </summary>
        private Dictionary<int, Transform> m_LayerObjects = new Dictionary<int, Transform>();
        /// <summary>
        /// Layer ID to that layer's screens, sorted by ascending priority: index 0 is the bottom
        /// screen, which the history records, and the last index is the top. GetInsertPosition
        /// creates each list lazily.
        /// </summary>
        private Dictionary<int, List<ScreenInfos>> m_CurrentScreens = new Dictionary<int, List<ScreenInfos>>();
        
        /// <summary>
        /// The coroutine that currently holds the transition. Queued requests that find the flag
        /// set yield on it, so they resume only once it has finished.
        /// </summary>
        public Coroutine TransitionRoutine = null;

        /// <summary>
        /// Pairs a request number with its started coroutine, so a waiting coroutine can tell
        /// whether the front of the queue is its own entry.
        /// </summary>
        private class PendingRoutines
        {
            public int m_RoutineID;
            public Coroutine m_Routine;

            public PendingRoutines(int hash, Coroutine aRoutine)
            {
                m_RoutineID = hash;
                m_Routine = aRoutine;
            }
        }

        /// <summary>
        /// FIFO order of queued requests. Requests run strictly in the order their entries were
        /// enqueued, whatever order their coroutines first step in.
        /// </summary>
        private Queue<PendingRoutines> m_PendingTransitions = new Queue<PendingRoutines>();
        /// <summary>
        /// The last number given to a queued request; 0 stays for the nested calls.
        /// </summary>
        private int m_LastRoutineID = 0;
        /// <summary>
        /// Set by the request that dequeues itself and cleared when it finishes. While it is set,
        /// every other queued request waits.
        /// </summary>
        private bool m_IsInTransition = false;
        /// <summary>
        /// Shared between requests: it is set when a request is made and read when the queued
        /// coroutine shows and hides the transition screen.
        /// </summary>
        private RData m_CurrentTransitionScreen = null;
        /// <summary>
        /// True while LoadPrevious replays an entry, so that the replayed change does not push the
        /// state it leaves back onto the history.
        /// </summary>
        private bool m_IsInPreviousProcess = false;
        /// <summary>
        /// True after a screen change and false after a level change. It decides whether history
        /// records the main-layer screen or the loaded level's name, and whether old main-layer
        /// screens are destroyed.
        /// </summary>
        private bool m_IsInScreenSystem = true;
        /// <summary>
        /// Mixed stack: ScreenInfos entries stand for screen states and RData entries for levels.
        /// LoadPrevious branches on the runtime type of the last entry.
        /// </summary>
        private List<object> m_PreviousScreens = new List<object>();
        /// <summary>
        /// The next change coroutine takes this value and clears it at its first step, so a
        /// LoadingScreen_SetLoading call applies to a single change only.
        /// </summary>
        private RData m_Loading_NextScreen = null;
        /// <summary>
        /// Screen changes load this level first whenever a different level is active, which is how
        /// a screen change returns from a level change.
        /// </summary>
        public RData m_DefaultScreenScene = null;


        #region Events
        /// OnLevelChange(levelName)
        static public event Action<string> OnLevelChange
        {
            // Raised by ChangeLevel_Internal once the request has reached the front of the queue,
            // before anything is hidden or loaded.
            add { m_OnLevelChange += value; }
            remove { m_OnLevelChange -= value; }
        }
        // Delegate the send the informations
        static private Action<string> m_OnLevelChange = null;

        /// OnLevelChanged(levelName)
        static public event Action<string> OnLevelChanged
        {
            // Raised as the very last step of ChangeLevel_Internal, after the level has loaded,
            // the transition has been hidden and the queue has been released.
            add { m_OnLevelChanged += value; }
            remove { m_OnLevelChanged -= value; }
        }
        // Delegate the send the informations
        static private Action<string> m_OnLevelChanged = null;

        /// OnScreenLoaded(RData screenLoaded, UIScreen UIscreen)
        static public event Action<RData, UIScreen> OnScreenLoaded
        {
            // Raised by ShowScreen_Internal after insertion and after the per-screen callback,
            // before any intro plays.
            add { m_OnScreenLoaded += value; }
            remove { m_OnScreenLoaded -= value; }
        }
        // Delegate the send the informations
        static private Action<RData, UIScreen> m_OnScreenLoaded = null;

        /// OnScreenAnimationInDone(RData, UIScreen)
        static public event Action<RData, UIScreen> OnScreenAnimationInDone
        {
            // Raised when StartIntro has completed: by ShowScreen_Internal when it plays the intro
            // itself, and by ChangeScreen_Internal when it plays the new screen's intro later.
            add { m_OnScreenAnimationInDone += value; }
            remove { m_OnScreenAnimationInDone -= value; }
        }
        // Delegate the send the informations
        static private Action<RData, UIScreen> m_OnScreenAnimationInDone = null;

        /// OnScreenAnimationOutBegin(RData, UIScreen)
        static public event Action<RData, UIScreen> OnScreenAnimationOutBegin
        {
            // Raised just before each StartOutro, both for single hides and for whole-layer hides.
            add { m_OnScreenAnimationOutBegin += value; }
            remove { m_OnScreenAnimationOutBegin -= value; }
        }
        // Delegate the send the informations
        static private Action<RData, UIScreen> m_OnScreenAnimationOutBegin = null;

        /// OnScreenDestroyed(RData, UIScreen)
        static public event Action<RData, UIScreen> OnScreenDestroyed
        {
            // Raised after the record has left its layer list. Unity's Destroy is deferred to the
            // end of the frame, so listeners still receive a usable UIScreen reference.
            add { m_OnScreenDestroyed += value; }
            remove { m_OnScreenDestroyed -= value; }
        }
        // Delegate the send the informations
        static private Action<RData, UIScreen> m_OnScreenDestroyed = null;

        /// OnScreenChangeBegin(RData previous, RData next)
        static public event Action<RData, RData> OnScreenChangeBegin
        {
            // Raised only for queued requests (non-zero number). It does not fire for LoadPrevious
            // replays or for a loading screen's own internal change, and it passes the outgoing
            // screen or level and the requested one.
            add { m_OnScreenChangeBegin += value; }
            remove { m_OnScreenChangeBegin -= value; }
        }
        // Delegate the send the informations
        static private Action<RData, RData> m_OnScreenChangeBegin = null;

        /// OnScreenChangeEnd(RData previous, RData next)
        static public event Action<RData, RData> OnScreenChangeEnd
        {
            // Raised only for queued requests, after the new screen's intro and the transition
            // outro have finished.
            add { m_OnScreenChangeEnd += value; }
            remove { m_OnScreenChangeEnd -= value; }
        }
        // Delegate the send the informations
        static private Action<RData, RData> m_OnScreenChangeEnd = null;

        /// OnLoadingScreenLoaded(UIScreenLoading)
        static public event Action<UIScreenLoading> OnLoadingScreenLoaded
        {
            // Raised after the loading screen is shown. Its argument is whatever the loading
            // screen reported through the first callback of its init array, and it is null if
            // nothing was reported yet.
            add { m_OnLoadingScreenLoaded += value; }
            remove { m_OnLoadingScreenLoaded -= value; }
        }
        // Delegate the send the informations
        static private Action<UIScreenLoading> m_OnLoadingScreenLoaded = null;
        #endregion


        #region Singleton Pattern
        private static ScreenManager m_Instance = null;

        /// <summary>
        /// Logs an error and returns null when no manager has run Awake. IsInstantiate performs the
        /// same check without logging.
        /// </summary>
        public static ScreenManager Instance
        {
            get
            {
                if (m_Instance == null)
                {
                    Debug.LogError(string.Format("The MonoSingleton '{0}' was not found in the scene.", typeof(ScreenManager).ToString()));
                }
                return m_Instance;
            }
        }

        public static bool IsInstantiate
        {
            get
            {
                // Unlike Instance, this check never logs.
                return (m_Instance != null);
            }
        }

        public static bool IsEnabled
        {
            get
            {
                // Also false when the manager's GameObject is inactive in the hierarchy.
                return (m_Instance != null && m_Instance.gameObject.activeInHierarchy);
            }
        }
        #endregion


        /// <summary>
        /// The first instance to wake becomes the singleton. It adopts the default transition when
        /// configured and builds one parent transform per configured layer.
        /// </summary>
        private void Awake()
        {
            // Singleton
            if (m_Instance == null)
            {
                m_Instance = this;
            }
            else if (m_Instance != this)
            {
                // A second manager destroys its whole GameObject at once and skips layer setup, so
                // the first instance's state stays the only one.
                DestroyImmediate(gameObject);
                return;
            }

            if (m_UseDefaultTransition)
            {
                m_CurrentTransitionScreen = m_DefaultTransitionScreen;
            }

            // Layer initialization
            LayerSettings layerSettings = LoadLayers();
            // LoadLayers returns null when the asset is missing or has another type. In that case
            // no layer transforms are created and m_Layer is not assigned.
            if (layerSettings != null)
            {
                m_Layer = layerSettings.m_Layers;
                for (int i = 0; i < m_Layer.Count; i++)
                {
                    // Each layer gets a child named by index and name, for example "0 - Main". The
                    // index order is the order that depth and input handling use.
                    Transform layerObject = new GameObject(String.Format("{0} - {1}", i, m_Layer[i].m_LayerName)).transform;
                    layerObject.parent = this.transform;
                    // Dictionary.Add throws if two configured layers share an ID, so every ID in
                    // the settings asset must be unique.
                    m_LayerObjects.Add(m_Layer[i].ID, layerObject);
                }
                DebugLog(LogLevel.INFO, "[ScreenManager] - Layers Ready");
            }
            else
            {
                DebugLog(LogLevel.ERROR, "[ScreenManager.Awake] Layers file can't be found !");
            }
        }

        /// <summary>
        /// Configured layers from bottom to top. UpdateScreensDepth gives later layers higher
        /// camera depths, and the input code treats a higher index as above.
        /// </summary>
        private List<LayerInfos> m_Layer = null;

        public static LayerSettings LoadLayers()
        {
            // Loads from a Resources folder; the "as" cast yields null for a missing asset or an
            // asset of another type.
            return Resources.Load("Configs/Layers", typeof(LayerSettings)) as LayerSettings;
        }

        /// <summary>
        /// Returns a new Layer object on each call, wrapping the ID of the first configured layer
        /// with that name, or null when no name matches.
        /// </summary>
        public Layer GetLayerByName(string aLayerName)
        {
            LayerInfos layer = m_Layer.Find(l => l.m_LayerName == aLayerName);
            if (layer != null)
                return new Layer(layer.ID);
            return null;
        }

        /// <summary>
        /// Registers an existing UIScreen that the manager did not load. With a null RData it is
        /// not reparented or repositioned and not destroyed on removal, but it still takes part in
        /// sorting, depth and input.
        /// </summary>
        public void AddCamera(UIScreen aCameraScreen)
        {
            ScreenInfos infos = new ScreenInfos(null, aCameraScreen.m_DefaultLayer, aCameraScreen, 0, false, null, null);
            InsertScreen(infos);
        }

        /// <summary>
        /// Same as above, on an explicit layer with priority 0.
        /// </summary>
        public void AddCamera(UIScreen aCameraScreen, Layer aLayer)
        {
            ScreenInfos infos = new ScreenInfos(null, aLayer, aCameraScreen, 0, false, null, null);
            InsertScreen(infos);
        }

        public void AddCamera(UIScreen aCameraScreen, Layer aLayer, int aPriority)
        {
            ScreenInfos infos = new ScreenInfos(null, aLayer, aCameraScreen, aPriority, false, null, null);
            InsertScreen(infos);
        }

        /// <summary>
        /// With aHideOther set, the registered screen hides the contiguous visible screens below it
        /// in its layer.
        /// </summary>
        public void AddCamera(UIScreen aCameraScreen, Layer aLayer, int aPriority, bool aHideOther)
        {
            ScreenInfos infos = new ScreenInfos(null, aLayer, aCameraScreen, aPriority, aHideOther, null, null);
            InsertScreen(infos);
        }

        /// <summary>
        /// Uses the screen's own default layer, with an explicit priority.
        /// </summary>
        public void AddCamera(UIScreen aCameraScreen, int aPriority)
        {
            ScreenInfos infos = new ScreenInfos(null, aCameraScreen.m_DefaultLayer, aCameraScreen, aPriority, false, null, null);
            InsertScreen(infos);
        }

        public void AddCamera(UIScreen aCameraScreen, int aPriority, bool aHideOther)
        {
            ScreenInfos infos = new ScreenInfos(null, aCameraScreen.m_DefaultLayer, aCameraScreen, aPriority, aHideOther, null, null);
            InsertScreen(infos);
        }

        /// <summary>
        /// Finds the record through the screen's m_DefaultLayer, which InsertScreen kept equal to
        /// the layer the screen went into, then unregisters it. The GameObject is not destroyed.
        /// </summary>
        public void RemoveCamera(UIScreen aCameraScreen)
        {
            ScreenInfos infos = m_CurrentScreens[aCameraScreen.m_DefaultLayer.m_LayerID].Find(a => a.m_UIScreen == aCameraScreen);
            DestroyScreen(infos);
        }


        /// Change level with transition
        public Coroutine ChangeLevelWithTransition(string aLevel, RData aTransition)
        {
            // Wraps the level name in an RData so that string and RData requests share one path.
            return ChangeLevelWithTransition(new RData("", aLevel, typeof(UnityEngine.Object)), aTransition);
        }

        /// Change level with transition
        public Coroutine ChangeLevelWithTransition(RData aLevel, RData aTransition)
        {
            // Stored on the manager, where ChangeLevel_Internal reads it when the queued request
            // runs.
            m_CurrentTransitionScreen = aTransition;
            // A number of its own identifies this request in the queue, so two requests in one
            // frame never share it. The routine starts right away, but waits until its entry
            // reaches the front.
            int hash = ++m_LastRoutineID;
            // The wait loop in ChangeLevel_Internal re-checks every frame, so the routine's place
            // in line is set by the enqueue that follows, not by when it starts.
            Coroutine routineTransition = this.StartCoroutineAdvanced(ChangeLevel_Internal(hash, aLevel, true));
            m_PendingTransitions.Enqueue(new PendingRoutines(hash, routineTransition));
            return routineTransition;
        }

        /// Change level without transition
        public Coroutine ChangeLevelWithoutTransition(string aLevel)
        {
            // Wraps the level name in an RData for the overload below.
            return ChangeLevelWithoutTransition(new RData("", aLevel, typeof(UnityEngine.Object)));
        }

        /// Change level without transition
        public Coroutine ChangeLevelWithoutTransition(RData aLevel)
        {
            // No transition screen is assigned here; playTransition is false, so any stored one
            // goes unused by this request.
            int hash = ++m_LastRoutineID;
            Coroutine routineTransition = this.StartCoroutineAdvanced(ChangeLevel_Internal(hash, aLevel, false));
            m_PendingTransitions.Enqueue(new PendingRoutines(hash, routineTransition));
            return routineTransition;
        }

        /// <summary>
        /// Change level with or without transition depending the default transition configuration
        /// </summary>
        public Coroutine ChangeLevel(string aLevel)
        {
            // Wraps the level name in an RData for the overload below.
            return ChangeLevel(new RData("", aLevel, typeof(UnityEngine.Object)));
        }

        /// <summary>
        /// Change level with or without transition depending the default transition configuration
        /// </summary>
        public Coroutine ChangeLevel(RData aLevel)
        {
            // With the default transition off, m_CurrentTransitionScreen keeps its previous value,
            // and playTransition is false, so it is not used.
            if (m_UseDefaultTransition)
            {
                m_CurrentTransitionScreen = m_DefaultTransitionScreen;
            }
            int hash = ++m_LastRoutineID;
            Coroutine routineTransition = this.StartCoroutineAdvanced(ChangeLevel_Internal(hash, aLevel, m_UseDefaultTransition));
            m_PendingTransitions.Enqueue(new PendingRoutines(hash, routineTransition));
            return routineTransition;
        }

        /// <summary>
        /// Runs one level change. A queued request waits for its turn, records history, optionally
        /// runs a loading screen, hides and destroys the old main-layer screens while a transition
        /// shows, loads the level and hides the transition. Number 0 is used by LoadPrevious: it
        /// skips the queue and leaves m_IsInTransition to its caller.
        /// </summary>
        private IEnumerator ChangeLevel_Internal(int hash, RData aLevel, bool playTransition)
        {
            ///Handle loading screen
            RData loadingScreen = m_Loading_NextScreen;
            // Cleared at once so that a later change does not reuse the same loading screen.
            m_Loading_NextScreen = null;

            // Replays with number 0 run inside a request that already holds the transition, so
            // they must not wait in the queue or they would wait on themselves.
            if (hash != 0)
            {
                while (true)
                {
                    // Example: requests 5 and 6 are queued. Request 6 sees 5 at the front and
                    // waits; 5 dequeues itself and sets the flag; 6 then yields on 5's routine
                    // and, once it ends, finds itself at the front.
                    if (!m_IsInTransition && m_PendingTransitions.Count > 0 && m_PendingTransitions.Peek().m_RoutineID == hash)
                    {
                        PendingRoutines routine = m_PendingTransitions.Dequeue();
                        TransitionRoutine = routine.m_Routine;
                        m_IsInTransition = true;
                        break;
                    }
                    else if (m_IsInTransition)
                        yield return TransitionRoutine;
                    else
                        yield return null;
                }
            }

            if (m_OnLevelChange != null)
            {
                m_OnLevelChange(aLevel.name);
            }

            // The bottom screen of the main layer, or null when that layer is empty. It is passed
            // to the loading screen as the previous state.
            RData screenName = (m_CurrentScreens.ContainsKey(m_MainLayer.m_LayerID) && m_CurrentScreens[m_MainLayer.m_LayerID].Count > 0) ? m_CurrentScreens[m_MainLayer.m_LayerID][0].m_RData : null;
            // In screen mode the history receives the main layer's bottom screen; after a level
            // change it receives the active level instead. The register methods do nothing during
            // a LoadPrevious replay.
            if (m_IsInScreenSystem)
            {
                RegisterToPreviousScreens(m_MainLayer);
            }
            else
            {
                // Application.loadedLevelName gives the active scene's name, which is wrapped so
                // the history can compare levels by name.
                screenName = new RData("", UnityEngine.Application.loadedLevelName, typeof(UnityEngine.Object));
                RegisterToPreviousLevel(screenName);
            }

            // The loading screen replaces the old screens first. PlayLoadingScreen returns only
            // after the loading screen reports that it has finished.
            if (loadingScreen != null)
            {
                yield return this.StartCoroutineAdvanced(PlayLoadingScreen(loadingScreen, playTransition, false, screenName, aLevel));
            }

            ///Setup
            List<Coroutine> routines = new List<Coroutine>();
            List<ScreenInfos> screensToDestroy = new List<ScreenInfos>();
            
            if (m_IsInScreenSystem)
            {
                // Without a loading screen, every main-layer screen plays its outro and is
                // destroyed after the level-independent steps below; with one, only the loading
                // screen is hidden and destroyed.
                if (loadingScreen == null)
                {
                    if (m_CurrentScreens.ContainsKey(m_MainLayer.m_LayerID))
                        screensToDestroy.AddRange(m_CurrentScreens[m_MainLayer.m_LayerID]);

                    // Passing false here plays only the outros. The screens are destroyed further
                    // down, after the transition has covered them.
                    routines.Add(this.StartCoroutineAdvanced(HideScreenLayer_Internal(m_MainLayer, false)));
                }
                else
                {
                    // Flattens all layers and takes the first record whose RData equals the
                    // loading screen, since that screen sits on the loading layer, not the main
                    // one.
                    screensToDestroy.Add(m_CurrentScreens.Values.ToList().SelectMany(c => c).ToList().Find(c => c.m_RData == loadingScreen));
                    routines.Add(this.StartCoroutineAdvanced(HideScreen_Internal(screensToDestroy[0], false)));
                }
            }

            if (playTransition)
            {
                // The transition intro runs in parallel with the outros started above.
                routines.Add(ShowScreen(m_CurrentTransitionScreen, null, null, m_TransitionLayer, 0, false));
            }

            if (routines.Count > 0)
            {
                // Waits on the combined routine for the outros and the transition intro before
                // anything is destroyed.
                yield return MultiRoutine.StartCoroutines(this, routines.ToArray());
            }

            if (m_IsInScreenSystem)
            {
                foreach (var aScreen in screensToDestroy)
                {
                    // Destroying only now keeps the old screens present under the transition until
                    // it fully covers them.
                    DestroyScreen(aScreen);
                }
            }

            yield return Data.LoadLevel(aLevel);

            if (playTransition)
            {
                // Plays the transition's outro and destroys it once the new level is in place.
                yield return HideScreen(m_CurrentTransitionScreen, m_TransitionLayer);
            }

            // From here on, the next change records this level's name in the history and restores
            // m_DefaultScreenScene before it shows a screen.
            m_IsInScreenSystem = false;

            // Only a queued request releases the flag. A number-0 replay leaves it to
            // LoadPreviousScreenOrScene_Internal.
            if (hash != 0)
                m_IsInTransition = false;

            if (m_OnLevelChanged != null)
            {
                m_OnLevelChanged(aLevel.name);
            }
        }

        /// <summary>
        /// Change current screen in an instant and retrieves which Screen[UIScreen] has been created
        /// </summary>
        public Coroutine ChangeScreenInstant(RData aScreen)
        {
            return ChangeScreenInstant(aScreen, null, null);
        }

        public Coroutine ChangeScreenInstant(RData aScreen, object aScreenInfos)
        {
            return ChangeScreenInstant(aScreen, aScreenInfos, null);
        }

        /// <summary>
        /// Uses inOutCombo: the new screen loads and plays its intro while the old main-layer
        /// screens play their outros, with no transition screen.
        /// </summary>
        public Coroutine ChangeScreenInstant(RData aScreen, object aScreenInfos, System.Action<UIScreen> aCallback)
        {
            int hash = ++m_LastRoutineID;
            Coroutine routineTransition = this.StartCoroutineAdvanced(ChangeScreen_Internal(hash, aScreen, aScreenInfos, aCallback, false, true, false));
            m_PendingTransitions.Enqueue(new PendingRoutines(hash, routineTransition));
            return routineTransition;
        }

        /// <summary>
        /// Typed variant: the internal coroutine yields the new UIScreen once it is shown, which is
        /// what the typed handle exposes.
        /// </summary>
        public Coroutine<UIScreen> ChangeAndGetScreenInstant(RData aScreen)
        {
            return ChangeAndGetScreenInstant(aScreen, null, null);
        }

        public Coroutine<UIScreen> ChangeAndGetScreenInstant(RData aScreen, object aScreenInfos)
        {
            return ChangeAndGetScreenInstant(aScreen, aScreenInfos, null);
        }

        public Coroutine<UIScreen> ChangeAndGetScreenInstant(RData aScreen, object aScreenInfos, Action<UIScreen> aCallback)
        {
            int hash = ++m_LastRoutineID;
            // The queue holds the plain Coroutine because waiters yield on it directly.
            Coroutine<UIScreen> routineTransition = this.StartCoroutine<UIScreen>(ChangeScreen_Internal(hash, aScreen, aScreenInfos, aCallback, false, true, false));
            m_PendingTransitions.Enqueue(new PendingRoutines(hash, routineTransition.coroutine));
            return routineTransition;
        }

        /// <summary>
        /// Change current screen with a transition and retrieves which Screen[UIScreen] has been created
        /// </summary>
        public Coroutine ChangeScreenWithTransition(RData aScreen, RData aTransition)
        {
            return ChangeScreenWithTransition(aScreen, aTransition, null, null);
        }

        /// <summary>
        /// Change current screen with a transition and retrieves which Screen[UIScreen] has been created
        /// </summary>
        public Coroutine ChangeScreenWithTransition(RData aScreen, RData aTransition, object aScreenInfos)
        {
            return ChangeScreenWithTransition(aScreen, aTransition, aScreenInfos, null);
        }

        /// <summary>
        /// Change current screen with a transition and retrieves which Screen[UIScreen] has been created
        /// </summary>
        public Coroutine ChangeScreenWithTransition(RData aScreen, RData aTransition, object aScreenInfos, Action<UIScreen> aCallback)
        {
            // Sets the shared transition screen, which the queued coroutine reads when it runs.
            m_CurrentTransitionScreen = aTransition;
            int hash = ++m_LastRoutineID;
            // playTransition is true and inOutCombo false, so the new screen's intro plays only
            // after the old screens are gone, as the transition leaves.
            Coroutine routineTransition = this.StartCoroutineAdvanced(ChangeScreen_Internal(hash, aScreen, aScreenInfos, aCallback, true, false, false));
            m_PendingTransitions.Enqueue(new PendingRoutines(hash, routineTransition));
            return routineTransition;
        }

        /// <summary>
        /// Change current screen with a transition without moving it in a different layer and retrieves which Screen[UIScreen] has been created
        /// </summary>
        public Coroutine<UIScreen> ChangeAndGetScreenWithTransition(RData aScreen, RData aTransition)
        {
            return ChangeAndGetScreenWithTransition(aScreen, aTransition, null, null);
        }

        /// <summary>
        /// Change current screen with a transition without moving it in a different layer and retrieves which Screen[UIScreen] has been created
        /// </summary>
        public Coroutine<UIScreen> ChangeAndGetScreenWithTransition(RData aScreen, RData aTransition, object aScreenInfos)
        {
            return ChangeAndGetScreenWithTransition(aScreen, aTransition, aScreenInfos, null);
        }

        /// <summary>
        /// Change current screen with a transition without moving it in a different layer and retrieves which Screen[UIScreen] has been created
        /// </summary>
        public Coroutine<UIScreen> ChangeAndGetScreenWithTransition(RData aScreen, RData aTransition, object aScreenInfos, Action<UIScreen> aCallback)
        {
            m_CurrentTransitionScreen = aTransition;
            int hash = ++m_LastRoutineID;
            // Typed variant of the transition change; the handle's value is the UIScreen that the
            // internal coroutine yields.
            Coroutine<UIScreen> routineTransition = this.StartCoroutine<UIScreen>(ChangeScreen_Internal(hash, aScreen, aScreenInfos, aCallback, true, false, false));
            m_PendingTransitions.Enqueue(new PendingRoutines(hash, routineTransition.coroutine));
            return routineTransition;
        }

        /// <summary>
        /// Change current screen with a default screen in the default layer and retrieves which Screen[UIScreen] has been created
        /// </summary>
        public Coroutine ChangeScreenWithoutTransition(RData aScreen)
        {
            return ChangeScreenWithoutTransition(aScreen, null, null);
        }

        /// <summary>
        /// Change current screen with a default screen in the default layer and retrieves which Screen[UIScreen] has been created
        /// </summary>
        public Coroutine ChangeScreenWithoutTransition(RData aScreen, object aScreenInfos)
        {
            return ChangeScreenWithoutTransition(aScreen, aScreenInfos, null);
        }

        /// <summary>
        /// Change current screen with a default screen in the default layer and retrieves which Screen[UIScreen] has been created
        /// </summary>
        public Coroutine ChangeScreenWithoutTransition(RData aScreen, object aScreenInfos, Action<UIScreen> aCallback)
        {
            int hash = ++m_LastRoutineID;
            // Both flags are false: the old screens play their outros, are destroyed, and then the
            // new screen is loaded and plays its intro.
            Coroutine routineTransition = this.StartCoroutineAdvanced(ChangeScreen_Internal(hash, aScreen, aScreenInfos, aCallback, false, false, false));
            m_PendingTransitions.Enqueue(new PendingRoutines(hash, routineTransition));
            return routineTransition;
        }

        /// <summary>
        /// Change current screen without a transition in the default layer and retrieves which Screen[UIScreen] has been created
        /// </summary>
        public Coroutine<UIScreen> ChangeAndGetScreenWithoutTransition(RData aScreen)
        {
            return ChangeAndGetScreenWithoutTransition(aScreen, null, null);
        }

        /// <summary>
        /// Change current screen without a transition in the default layer and retrieves which Screen[UIScreen] has been created
        /// </summary>
        public Coroutine<UIScreen> ChangeAndGetScreenWithoutTransition(RData aScreen, object aScreenInfos)
        {
            return ChangeAndGetScreenWithoutTransition(aScreen, aScreenInfos, null);
        }

        /// <summary>
        /// Change current screen without a transition in the default layer and retrieves which Screen[UIScreen] has been created
        /// </summary>
        public Coroutine<UIScreen> ChangeAndGetScreenWithoutTransition(RData aScreen, object aScreenInfos, Action<UIScreen> aCallback)
        {
            int hash = ++m_LastRoutineID;
            Coroutine<UIScreen> routineTransition = this.StartCoroutine<UIScreen>(ChangeScreen_Internal(hash, aScreen, aScreenInfos, aCallback, false, false, false));
            m_PendingTransitions.Enqueue(new PendingRoutines(hash, routineTransition.coroutine));
            return routineTransition;
        }

        /// <summary>
        /// Change current screen with or without transition depending the default transition configuration
        /// </summary>
        public Coroutine ChangeScreen(RData aScreen)
        {
            return ChangeScreen(aScreen, null, null);
        }

        /// <summary>
        /// Change current screen with or without transition depending the default transition configuration
        /// </summary>
        public Coroutine ChangeScreen(RData aScreen, object aScreenInfos)
        {
            return ChangeScreen(aScreen, aScreenInfos, null);
        }

        /// <summary>
        /// Change current screen with or without transition depending the default transition configuration
        /// </summary>
        public Coroutine ChangeScreen(RData aScreen, object aScreenInfos, Action<UIScreen> aCallback)
        {
            // With the default transition off, the request behaves like
            // ChangeScreenWithoutTransition.
            if (m_UseDefaultTransition)
            {
                m_CurrentTransitionScreen = m_DefaultTransitionScreen;
            }
            int hash = ++m_LastRoutineID;
            Coroutine routineTransition = this.StartCoroutineAdvanced(ChangeScreen_Internal(hash, aScreen, aScreenInfos, aCallback, m_UseDefaultTransition, false, false));
            m_PendingTransitions.Enqueue(new PendingRoutines(hash, routineTransition));
            return routineTransition;
        }

        /// <summary>
        /// Change current screen with or without transition depending the default transition configuration
        /// </summary>
        public Coroutine<UIScreen> ChangeAndGetScreen(RData aScreen)
        {
            return ChangeAndGetScreen(aScreen, null, null);
        }

        /// <summary>
        /// Change current screen with or without transition depending the default transition configuration
        /// </summary>
        public Coroutine<UIScreen> ChangeAndGetScreen(RData aScreen, object aScreenInfos)
        {
            return ChangeAndGetScreen(aScreen, aScreenInfos, null);
        }

        /// <summary>
        /// Change current screen with or without transition depending the default transition configuration
        /// </summary>
        public Coroutine<UIScreen> ChangeAndGetScreen(RData aScreen, object aScreenInfos, Action<UIScreen> aCallback)
        {
            if (m_UseDefaultTransition)
            {
                m_CurrentTransitionScreen = m_DefaultTransitionScreen;
            }
            int hash = ++m_LastRoutineID;
            // Typed variant of ChangeScreen; the decision about the default transition is made at
            // request time.
            Coroutine<UIScreen> routineTransition = this.StartCoroutine<UIScreen>(ChangeScreen_Internal(hash, aScreen, aScreenInfos, aCallback, m_UseDefaultTransition, false, false));
            m_PendingTransitions.Enqueue(new PendingRoutines(hash, routineTransition.coroutine));
            return routineTransition;
        }

        /// <summary>
        /// Runs one screen change. playTransition shows m_CurrentTransitionScreen around it;
        /// inOutCombo loads the new screen during the old outros; isLoading puts the new screen on
        /// m_LoadingLayer, which PlayLoadingScreen uses. Number 0 marks a nested call from
        /// LoadPrevious or PlayLoadingScreen, which neither waits in the queue nor raises the
        /// change events.
        /// </summary>
        private IEnumerator ChangeScreen_Internal(int hash, RData aScreen, object aScreenInfos, System.Action<UIScreen> aCallback, bool playTransition, bool inOutCombo, bool isLoading)
        {
            RData loadingScreen = m_Loading_NextScreen;
            // Taken and cleared before waiting, so the loading screen belongs to this request even
            // if it waits behind others.
            m_Loading_NextScreen = null;

            if (hash != 0)
            {
                while (true)
                {
                    if (!m_IsInTransition && m_PendingTransitions.Count > 0 && m_PendingTransitions.Peek().m_RoutineID == hash)
                    {
                        PendingRoutines routine = m_PendingTransitions.Dequeue();
                        TransitionRoutine = routine.m_Routine;
                        m_IsInTransition = true;
                        break;
                    }
                    else if (m_IsInTransition)
                        yield return TransitionRoutine;
                    else
                        yield return null;
                }
            }

            // The bottom main-layer screen, or null; it becomes the "previous" argument for events
            // and the loading screen.
            RData screenName = (m_CurrentScreens.ContainsKey(m_MainLayer.m_LayerID) && m_CurrentScreens[m_MainLayer.m_LayerID].Count > 0) ? m_CurrentScreens[m_MainLayer.m_LayerID][0].m_RData : null;
            
            // Only queued requests push history. A loading screen's internal change and
            // LoadPrevious replays leave the history untouched.
            if (hash != 0)
            {
                if (m_IsInScreenSystem)
                {
                    RegisterToPreviousScreens(m_MainLayer);
                }
                else
                {
                    screenName = new RData("", UnityEngine.Application.loadedLevelName, typeof(UnityEngine.Object));
                    RegisterToPreviousLevel(screenName);
                }
            }
            else if (m_IsInPreviousProcess)
            {
                // During a replay after a level change, the previous state reported onward is the
                // active level name, matching what a queued request would report.
                if (!m_IsInScreenSystem)
                {
                    screenName = new RData("", UnityEngine.Application.loadedLevelName, typeof(UnityEngine.Object));
                }
            }

            if (hash != 0 && m_OnScreenChangeBegin != null)
            {
                m_OnScreenChangeBegin(screenName, aScreen);
            }

            ///Handle loading screen
            if (loadingScreen != null)
            {
                // The loading screen may redirect the change. When it ends with a screen, that
                // screen, its arguments and its callback replace the requested ones; for example,
                // a request for "Shop" can end by showing "Login".
                Coroutine<LoadingBreakData> loadingRoutine = this.StartCoroutine<LoadingBreakData>(PlayLoadingScreen(loadingScreen, playTransition, inOutCombo, screenName, aScreen));
                yield return loadingRoutine.coroutine;

                LoadingBreakData breakData = loadingRoutine.Value;
                if (breakData != null)
                {
                    aScreen = breakData.m_Screen;
                    aScreenInfos = breakData.m_Args;
                    aCallback = breakData.m_Callback;
                }
            }
            ///Setup
            List<ScreenInfos> screensToDestroy = new List<ScreenInfos>();

            // With a loading screen, only it is removed. Otherwise, in screen mode, every
            // main-layer screen goes; after a level change, nothing is destroyed here.
            if (loadingScreen != null)
            {
                screensToDestroy.Add(m_CurrentScreens.Values.ToList().SelectMany(c => c).ToList().Find(c => c.m_RData == loadingScreen));
            }
            else if (m_IsInScreenSystem && m_CurrentScreens.ContainsKey(m_MainLayer.m_LayerID))
            {
                screensToDestroy.AddRange(m_CurrentScreens[m_MainLayer.m_LayerID]);
            }

            // The new record has priority 0 and no hiding. Its layer is the loading layer only for
            // PlayLoadingScreen's own call.
            ScreenInfos newScreen = new ScreenInfos(aScreen, isLoading ? m_LoadingLayer : m_MainLayer, null, 0, false, aScreenInfos, aCallback);

            List<Coroutine> routines = new List<Coroutine>();

            if (loadingScreen != null)
            {
                // The loading screen is the only screen that plays an outro; screensToDestroy
                // holds just that record.
                routines.Add(this.StartCoroutineAdvanced(HideScreen_Internal(screensToDestroy[0], false)));
            }
            else
            {
                // Plays outros only; destruction follows below at the point chosen by inOutCombo.
                routines.Add(this.StartCoroutineAdvanced(HideScreenLayer_Internal(m_MainLayer, false)));
            }

            if (playTransition)
            {
                routines.Add(ShowScreen(m_CurrentTransitionScreen, null, null, m_TransitionLayer, 0, false));
            }

            Coroutine<UIScreen> showScreen;

            // Combo path: ShowScreen_Internal with true enables the new screen's cameras and plays
            // its intro, in parallel with the old outros and the transition.
            if (playTransition == false && inOutCombo == true)
            {
                showScreen = this.StartCoroutine<UIScreen>(ShowScreen_Internal(newScreen, true));
                routines.Add(showScreen.coroutine);
                yield return MultiRoutine.StartCoroutines(this, routines.ToArray());
                // Yielding the UIScreen hands it out through a typed handle.
                yield return showScreen.Value;

                foreach (var item in screensToDestroy)
                {
                    // Old screens are destroyed only after their outros and the new intro have
                    // finished.
                    DestroyScreen(item);
                }
            }
            else
            {
                yield return MultiRoutine.StartCoroutines(this, routines.ToArray());
            }

            // Requires m_DefaultScreenScene to be assigned. After a level change, this loads the
            // scene that hosts screens before the new one is shown.
            if (m_DefaultScreenScene.name != UnityEngine.Application.loadedLevelName)
            {
                yield return Data.LoadLevel(m_DefaultScreenScene);
            }

            // Non-combo path: old screens go first, then the new screen is loaded with false, so
            // its cameras stay off and no intro plays yet.
            if (inOutCombo == false)
            {
                foreach (var item in screensToDestroy)
                {
                    DestroyScreen(item);
                }

                showScreen = this.StartCoroutine<UIScreen>(ShowScreen_Internal(newScreen, false));
                yield return showScreen.coroutine;
                // Same hand-off of the UIScreen to a typed handle as in the combo path.
                yield return showScreen.Value;
            }

            // The list is reused for the final phase: the transition outro and the new intro.
            routines.Clear();

            if (playTransition)
            {
                routines.Add(HideScreen(m_CurrentTransitionScreen, m_TransitionLayer));
            }
            
            // A screen that failed to load has nothing to start, and the change still ends.
            if (inOutCombo == false && newScreen.m_UIScreen != null)
            {
                // The cameras turn on just before the intro, which runs in parallel with the
                // transition outro so the screen is revealed as the transition leaves.
                SetCameraEnabled(newScreen, true);
                routines.Add(newScreen.m_UIScreen.StartIntro());
                yield return MultiRoutine.StartCoroutines(this, routines.ToArray());

                if (m_OnScreenAnimationInDone != null)
                {
                    m_OnScreenAnimationInDone(newScreen.m_RData, newScreen.m_UIScreen);
                }
            }
            else if (routines.Count > 0)
            {
                yield return MultiRoutine.StartCoroutines(this, routines.ToArray());
            }

            // Marks screen mode, so the next change records a screen in the history and destroys
            // main-layer screens.
            m_IsInScreenSystem = true;

            // Only queued requests release the flag; nested number-0 calls leave it to their
            // caller.
            if (hash != 0)
                m_IsInTransition = false;

            if (hash != 0 && m_OnScreenChangeEnd != null)
            {
                m_OnScreenChangeEnd(screenName, aScreen);
            }
        }

        /// <summary>
        /// Shows a loading screen and blocks until it finishes. The loading screen receives,
        /// through InitInfos, an array of a callback that reports the UIScreenLoading instance, a
        /// callback that ends loading, and the previous and next RData. The coroutine's last yield
        /// is the redirect data, or null.
        /// </summary>
        private IEnumerator PlayLoadingScreen(RData aLoading, bool playTransition, bool inOutCombo, RData m_PreviousScreen, RData m_NextScreen)
        {
            bool loadingFinished = false;
            UIScreenLoading screenLoading = null;
            LoadingBreakData aScreenToBreak = null;

            // Both lambdas capture this coroutine's locals, which is how the loading screen's
            // calls reach the wait loop below.
            System.Action<UIScreenLoading> onLoadingScreenLoaded = (screen) => { screenLoading = screen; };
            // Calling this with a null screen ends the loading without a redirect; a non-null
            // screen makes the caller show it instead of the requested one.
            System.Action<RData, object, System.Action<UIScreen>> onEndLoadingScreen = (a_Screen, a_Object, a_Callback) => {
                loadingFinished = true;
                if (a_Screen != null)
                {
                    aScreenToBreak = new LoadingBreakData(a_Screen, a_Object, a_Callback);
                }
            };

            // Number 0 lets this nested change run while the outer request holds the transition.
            // m_Loading_NextScreen was already cleared, so the nested call hides the current
            // main-layer screens normally and puts the loading screen on the loading layer.
            yield return this.StartCoroutineAdvanced(ChangeScreen_Internal(0, aLoading, new object[] { onLoadingScreenLoaded, onEndLoadingScreen, m_PreviousScreen, m_NextScreen }, null, playTransition, inOutCombo, true));

            if (m_OnLoadingScreenLoaded != null)
            {
                // Raised after the loading screen's intro; the argument is null if the screen has
                // not reported itself through the first callback by then.
                m_OnLoadingScreenLoaded(screenLoading);
            }

            // The loading screen must eventually call the end callback. Until it does, this
            // request never completes and every queued request keeps waiting.
            while (!loadingFinished)
            {
                yield return null;
            }

            // The last yielded value is read by ChangeScreen_Internal through the typed
            // coroutine's Value.
            yield return aScreenToBreak;
        }

        /// <summary>
        /// Consumed by the next change coroutine to start; direct ShowScreen calls do not read it.
        /// </summary>
        public void LoadingScreen_SetLoading(RData aLoadingScreen)
        {
            m_Loading_NextScreen = aLoadingScreen;
        }

        /// Return the coroutine progress so you can send events on start, during and when ready
        public Coroutine ShowScreen(RData aScreen)
        {
            // With a null layer, ShowScreen_Internal takes the layer from the instantiated
            // screen's m_DefaultLayer.
            return ShowScreen(aScreen, null, null, null, 0, false);
        }

        /// Return the coroutine progress so you can send events on start, during and when ready
        public Coroutine ShowScreen(RData aScreen, Layer a_Layer)
        {
            return ShowScreen(aScreen, null, null, a_Layer, 0, false);
        }

        /// Return the coroutine progress so you can send events on start, during and when ready
        public Coroutine ShowScreen(RData aScreen, object a_InitInfos)
        {
            return ShowScreen(aScreen, a_InitInfos, null, null, 0, false);
        }

        /// Return the coroutine progress so you can send events on start, during and when ready
        public Coroutine ShowScreen(RData aScreen, object a_InitInfos, Layer a_Layer)
        {
            return ShowScreen(aScreen, a_InitInfos, null, a_Layer, 0, false);
        }

        /// Return the coroutine progress so you can send events on start, during and when ready
        public Coroutine ShowScreen(RData aScreen, object a_InitInfos, int a_Priority, bool a_HideOther)
        {
            // With a_HideOther set, the new screen hides the contiguous visible screens below it
            // once inserted.
            return ShowScreen(aScreen, a_InitInfos, null, null, a_Priority, a_HideOther);
        }

        /// Return the coroutine progress so you can send events on start, during and when ready
        public Coroutine ShowScreen(RData aScreen, Action<UIScreen> a_Callback)
        {
            return ShowScreen(aScreen, null, a_Callback, null, 0, false);
        }

        /// Return the coroutine progress so you can send events on start, during and when ready
        public Coroutine ShowScreen(RData aScreen, Action<UIScreen> a_Callback, Layer a_Layer)
        {
            return ShowScreen(aScreen, null, a_Callback, a_Layer, 0, false);
        }

        /// Return the coroutine progress so you can send events on start, during and when ready
        public Coroutine ShowScreen(RData aScreen, Action<UIScreen> a_Callback, int a_Priority, bool a_HideOther)
        {
            return ShowScreen(aScreen, null, a_Callback, null, a_Priority, a_HideOther);
        }

        /// <summary>
        /// Load a new screen with the ScreenManager system it'll be unload if you change a level using the ScreenManager.
        /// Return the coroutine progress so you can send events on start, during and when ready.
        /// The callback will be called just before te UIScreen::StartIntro.
        /// </summary>
        public Coroutine ShowScreen(RData aScreen, object a_InitInfos, Action<UIScreen> a_Callback, Layer a_Layer, int a_Priority, bool a_HideOther)
        {
            // Bypasses the transition queue: the screen loads and plays its intro immediately,
            // even while a change is running.
            var screen = new ScreenInfos(aScreen, a_Layer, null, a_Priority, a_HideOther, a_InitInfos, a_Callback);
            return this.StartCoroutineAdvanced(ShowScreen_Internal(screen, true));
        }

        /// <summary>
        /// To be used if you NEED the instantiated UIScreen instance.
        /// </summary>
        public Coroutine<UIScreen> ShowAndGetScreen(RData aScreen)
        {
            return ShowAndGetScreen(aScreen, null, null, 0, false);
        }

        /// <summary>
        /// To be used if you NEED the instantiated UIScreen instance.
        /// </summary>
        public Coroutine<UIScreen> ShowAndGetScreen(RData aScreen, Layer a_Layer)
        {
            return ShowAndGetScreen(aScreen, null, a_Layer, 0, false);
        }

        /// <summary>
        /// To be used if you NEED the instantiated UIScreen instance.
        /// </summary>
        public Coroutine<UIScreen> ShowAndGetScreen(RData aScreen, object a_InitInfos)
        {
            return ShowAndGetScreen(aScreen, a_InitInfos, null, 0, false);
        }

        /// <summary>
        /// To be used if you NEED the instantiated UIScreen instance.
        /// </summary>
        public Coroutine<UIScreen> ShowAndGetScreen(RData aScreen, object a_InitInfos, Layer a_Layer)
        {
            return ShowAndGetScreen(aScreen, a_InitInfos, a_Layer, 0, false);
        }

        /// <summary>
        /// To be used if you NEED the instantiated UIScreen instance.
        /// </summary>
        public Coroutine<UIScreen> ShowAndGetScreen(RData aScreen, object a_InitInfos, int a_Priority, bool a_HideOther)
        {
            return ShowAndGetScreen(aScreen, a_InitInfos, null, a_Priority, a_HideOther);
        }

        /// <summary>
        /// To be used if you NEED the instantiated UIScreen instance.
        /// </summary>
        public Coroutine<UIScreen> ShowAndGetScreen(RData aScreen, object a_InitInfos, Layer a_Layer, int a_Priority, bool a_HideOther)
        {
            // No per-screen callback here; the caller gets the UIScreen from the returned handle
            // instead.
            var screen = new ScreenInfos(aScreen, a_Layer, null, a_Priority, a_HideOther, a_InitInfos, null);
            return this.StartCoroutine<UIScreen>(ShowScreen_Internal(screen, true));
        }

        /// <summary>
        /// Loads the RData, instantiates it, fixes its layer, inserts it and fires the loaded
        /// notifications. When aPlayTransition is true, it also enables the cameras and plays the
        /// intro; when false, the cameras stay off and the caller plays the intro. The RData is
        /// disposed afterwards, except on the empty-RData exit.
        /// </summary>
        private IEnumerator ShowScreen_Internal(ScreenInfos aScreen, bool aPlayTransition)
        {
            // An empty or null RData ends the coroutine right after logging, before anything is
            // loaded or disposed.
            if (RData.IsNullOrEmpty(aScreen.m_RData))
            {
                DebugLog(LogLevel.ERROR, "ShowScreen_Internal - RData is null : " + aScreen.m_RData);
                yield break;
            }
            DebugLog(LogLevel.TRACE, "ShowScreen_Internal - Loading RData : " + aScreen.m_RData);
            
            // With a known layer, an input pass runs before loading so that other layers react at
            // once. It reads the predicted index, creates the layer list if needed, and skips the
            // new screen itself because its UIScreen is still null.
            if (aScreen.m_Layer != null)
            {
                int insertPosition = GetInsertPosition(aScreen.m_Priority, aScreen.m_Layer);
                UpdateInputLayers_OnAddScreen(aScreen.m_Layer, aScreen, insertPosition);
            }

            // Waits until the RData has loaded; target is null afterwards when loading failed.
            yield return aScreen.m_RData.Load();

            if (aScreen.m_RData.target != null)
            {
                DebugLog(LogLevel.TRACE, "ShowScreen_Internal - Instantiate : " + aScreen.m_RData.target);

                GameObject newScreenObject = Instantiate(aScreen.m_RData.target) as GameObject;
                // Renamed from Unity's "(Clone)" name to the RData name.
                newScreenObject.name = aScreen.m_RData.name;
                DebugLog(LogLevel.TRACE, "ShowScreen_Internal - Screen Object : " + newScreenObject, newScreenObject);

                aScreen.m_UIScreen = newScreenObject.GetComponent<UIScreen>();

                // If a Screen is not instantiate in a UIScreen no need to do anything with it.
                if (aScreen.m_UIScreen != null)
                {
                    // Cameras start off so the screen is not rendered before its intro, or at all
                    // when the caller plays the intro later.
                    SetCameraEnabled(aScreen, false);

                    if (aScreen.m_ScreenInfos != null)
                    {
                        // Initialisation arguments reach the screen before insertion, so its input
                        // and depth setup sees an initialised screen.
                        aScreen.m_UIScreen.InitInfos(aScreen.m_ScreenInfos);
                    }

                    // We want to be sure to have the right LayerID associated to the screen
                    if (aScreen.m_Layer != null)
                    {
                        // A requested layer overrides the prefab's default; otherwise the record
                        // adopts the prefab's layer.
                        aScreen.m_UIScreen.m_DefaultLayer = aScreen.m_Layer;
                    }
                    else
                    {
                        aScreen.m_Layer = aScreen.m_UIScreen.m_DefaultLayer;
                    }

                    // Sorts the screen into its layer, parents it, applies hiding, recomputes
                    // depths and updates input.
                    InsertScreen(aScreen);

                    if (aScreen.m_OnScreenLoaded != null)
                        aScreen.m_OnScreenLoaded(aScreen.m_UIScreen);

                    if (m_OnScreenLoaded != null)
                        m_OnScreenLoaded(aScreen.m_RData, aScreen.m_UIScreen);

                    // Yielding the UIScreen is what feeds ShowAndGetScreen's typed handle.
                    yield return aScreen.m_UIScreen;

                    if (aPlayTransition)
                    {
                        SetCameraEnabled(aScreen, true);
                        yield return aScreen.m_UIScreen.StartIntro();

                        if (m_OnScreenAnimationInDone != null)
                        {
                            m_OnScreenAnimationInDone(aScreen.m_RData, aScreen.m_UIScreen);
                        }
                    }
                }
                else
                {
                    // The object stays in the scene, untracked by any layer list.
                    Debug.LogWarning("The screen " + aScreen.m_RData + " doesn't contains a UIScreen script but has been instantiated with the ScreenManager.", newScreenObject);
                }
            }
            else
            {
                Debug.LogError("[ScreenManager.ShowScreen] The RData screen could not be loaded : " + aScreen.m_RData);
            }

            // Releases the RData after the instance exists; the instance itself is unaffected.
            aScreen.m_RData.Dispose();
        }

        /// <summary>
        /// Returns the index just past every screen whose priority is less than or equal to the
        /// given one, so equal priorities keep arrival order. For example, priorities [0, 0, 5, 10]
        /// with a new 5 give 3. It also creates an empty list for a layer seen for the first time.
        /// </summary>
        private int GetInsertPosition(int a_ScreenPriority, Layer a_Layer)
        {
            if (!m_CurrentScreens.ContainsKey(a_Layer.m_LayerID))
            {
                m_CurrentScreens.Add(a_Layer.m_LayerID, new List<ScreenInfos>());
            }

            int i = 0;
            for (i = 0; i < m_CurrentScreens[a_Layer.m_LayerID].Count; i++)
            {
                if (m_CurrentScreens[a_Layer.m_LayerID][i].m_Priority > a_ScreenPriority)
                {
                    break;
                }
            }

            return i;
        }

        /// <summary>
        /// Requires a non-null m_UIScreen. It places the record in its layer list, parents
        /// manager-loaded screens, applies HideOther rules, and then recomputes depth and input
        /// before calling the subclass hook.
        /// </summary>
        private void InsertScreen(ScreenInfos aScreen)
        {
            // The screen's default layer follows the layer it is inserted into, camera screens too,
            // since the lookups by UIScreen read it.
            aScreen.m_UIScreen.m_DefaultLayer = aScreen.m_Layer;
            int i = GetInsertPosition(aScreen.m_Priority, aScreen.m_Layer);

            // Inserts at the sorted position so the last index stays the top screen.
            m_CurrentScreens[aScreen.m_Layer.m_LayerID].Insert(i, aScreen);

            // Only manager-loaded screens are reparented; camera screens keep their own parent.
            if (aScreen.m_RData != null)
            {
                if (!m_LayerObjects.ContainsKey(aScreen.m_Layer.m_LayerID))
                {
                    DebugLog(LogLevel.WARN, "InsertScreen - The layer " + aScreen.m_Layer.ToString() + " isn't created in the manager. Verify that this Layer is part of the initial configuration.");
                    // Fallback parent for a layer missing from the settings, named by the current
                    // count and the ID, for example "4 - 7".
                    Transform layerObject = new GameObject(String.Format("{0} - {1}", m_LayerObjects.Count, aScreen.m_Layer.m_LayerID)).transform;
                    layerObject.parent = this.transform;
                    m_LayerObjects.Add(aScreen.m_Layer.m_LayerID, layerObject);
                }
                aScreen.m_UIScreen.transform.parent =  m_LayerObjects[aScreen.m_Layer.m_LayerID];
            }

            // If the screen directly above the new one is hidden or hides the others, the new
            // screen is hidden too. Screens under a HideOther screen therefore stay hidden,
            // whatever order they arrive in.
            if (i < m_CurrentScreens[aScreen.m_Layer.m_LayerID].Count - 1
                && (m_CurrentScreens[aScreen.m_Layer.m_LayerID][i+1].m_IsHidden || m_CurrentScreens[aScreen.m_Layer.m_LayerID][i+1].m_HideOther))
            {
                aScreen.m_IsHidden = true;
                SetCameraEnabled(aScreen, false);
            }
            
            // Hides downward until the first screen that is already hidden. For example, with [A,
            // B(hidden), C, D] and a HideOther screen inserted at index 4, D and C are hidden and
            // the loop stops at B.
            if (aScreen.m_HideOther)
            {
                for (int j = i-1; j >= 0; j--)
                {
                    if (m_CurrentScreens[aScreen.m_Layer.m_LayerID][j].m_IsHidden == false)
                    {
                        m_CurrentScreens[aScreen.m_Layer.m_LayerID][j].m_IsHidden = true;
                        SetCameraEnabled(m_CurrentScreens[aScreen.m_Layer.m_LayerID][j], false);
                    }
                    else
                    {
                        break;
                    }
                }
            }

            // Depths are recomputed for every layer because an insertion shifts the depths of
            // every screen above it.
            UpdateScreensDepth();

            // Runs after insertion, so list counts include the new screen and "top" means the last
            // index.
            UpdateInputLayers_OnAddScreen(aScreen.m_Layer, aScreen, i);

            // Subclass hook, called for every insert, including camera screens.
            OnScreenFinishedLoading(aScreen);
        }

        /// <summary>
        /// Empty by default; it runs at the end of each InsertScreen, after depth and input are
        /// set.
        /// </summary>
        protected virtual void OnScreenFinishedLoading (ScreenInfos a_Screen)
        {
        }
        /// Break input and display coroutine progress
        public Coroutine HideScreenLayer(Layer aLayer)
        {
            // Starts an outro-and-destroy routine for each screen in the layer and returns a
            // combined routine. It returns null when the layer has no list.
            if (m_CurrentScreens.ContainsKey(aLayer.m_LayerID) == true)
            {
                List<IEnumerator> routines = new List<IEnumerator>(m_CurrentScreens[aLayer.m_LayerID].Count);
                foreach (var screen in m_CurrentScreens[aLayer.m_LayerID])
                {
                    routines.Add(HideScreen_Internal(screen, true));
                }
                return MultiRoutine.StartCoroutines(this, routines.ToArray());
            }
            return null;
        }

        /// <summary>
        /// Plays every outro in the layer concurrently, raising OutBegin for each screen. The
        /// records are collected into a separate list, so the destroy pass can remove them from the
        /// live layer list.
        /// </summary>
        private IEnumerator HideScreenLayer_Internal(Layer aLayerToHide, bool aDestroyScreens)
        {
            List<ScreenInfos> screensDestroyed = new List<ScreenInfos>();
            List<Coroutine> routines = new List<Coroutine>();

            if (m_CurrentScreens.ContainsKey(aLayerToHide.m_LayerID))
            {
                foreach (var aScreen in m_CurrentScreens[aLayerToHide.m_LayerID])
                {
                    if (m_OnScreenAnimationOutBegin != null)
                    {
                        m_OnScreenAnimationOutBegin(aScreen.m_RData, aScreen.m_UIScreen);
                    }

                    screensDestroyed.Add(aScreen);
                    // Each outro is started here and awaited together below.
                    routines.Add(aScreen.m_UIScreen.StartOutro());
                }
                yield return MultiRoutine.StartCoroutines(this, routines.ToArray());
            }

            // With false, the caller destroys the screens later, at a point it chooses.
            if (aDestroyScreens)
            {
                foreach (var aScreen in screensDestroyed)
                {
                    DestroyScreen(aScreen);
                }
            }
        }

        /// Break input and display one RData, work if several instance of the same screen are in separate layers. PLEASE REFRAIN! :)
        public Coroutine HideScreen(RData aScreen)
        {
            // Takes the first match across all layers in dictionary enumeration order. When the
            // same RData appears on several layers, this may pick any of them.
            var screen = m_CurrentScreens.SelectMany(dict => dict.Value).ToList().Find(s => s.m_RData == aScreen);

            if (screen != null)
            {
                return this.StartCoroutineAdvanced(HideScreen_Internal(screen, true));
            }
            else
            {
                Debug.LogError("[ScreenManager.HideScreen] No instance of " + aScreen + " is present in any existing layer.");
                return null;
            }
        }

        /// Break input and display a specific UIScreen
        public Coroutine HideScreen(UIScreen mScreen)
        {
            // Uses the screen's m_DefaultLayer, which InsertScreen kept equal to the layer it was
            // inserted into.
            if (m_CurrentScreens.ContainsKey(mScreen.m_DefaultLayer.m_LayerID))
            {
                var screen = m_CurrentScreens[mScreen.m_DefaultLayer.m_LayerID].Find(s => s.m_UIScreen == mScreen);
                if (screen != null)
                {
                    return this.StartCoroutineAdvanced(HideScreen_Internal(screen, true));
                }
            }

            Debug.LogError("[ScreenManager.HideScreen] No instance of " + mScreen.name + " is present on the layer " + mScreen.m_DefaultLayer);
            return null;
        }

        /// Break input and display one RData, work if several instance of the same screen are in separate layers
        /// but you NEED to provide the Layer ID. PLEASE REFRAIN! :)
        public Coroutine HideScreen(RData aScreen, Layer aLayer)
        {
            // Restricts the search to one layer; returns null and logs when nothing matches there.
            if (m_CurrentScreens.ContainsKey(aLayer.m_LayerID))
            {
                var screen = m_CurrentScreens[aLayer.m_LayerID].Find(s => s.m_RData == aScreen);

                if (screen != null)
                {
                    return this.StartCoroutineAdvanced(HideScreen_Internal(screen, true));
                }
            }

            Debug.LogError("[ScreenManager.HideScreen] No instance of " + aScreen + " is present on the layer " + aLayer);
            return null;
        }

        /// <summary>
        /// Raises OutBegin, waits for the outro, and destroys the screen only when asked.
        /// </summary>
        private IEnumerator HideScreen_Internal(ScreenInfos aScreen, bool aDestroyScreen)
        {
            if (m_OnScreenAnimationOutBegin != null)
            {
                m_OnScreenAnimationOutBegin(aScreen.m_RData, aScreen.m_UIScreen);
            }

            yield return aScreen.m_UIScreen.StartOutro();

            if (aDestroyScreen)
            {
                DestroyScreen(aScreen);
            }
        }

        /// <summary>
        /// Unregisters a screen. If it was a visible HideOther screen, it first walks down its
        /// layer and un-hides each hidden screen until it un-hides one that has HideOther itself.
        /// For example, destroying D in [A(hidden), B(hidden, HideOther), C(hidden), D(HideOther)]
        /// reveals C and B, while A stays hidden under B.
        /// </summary>
        private void DestroyScreen(ScreenInfos aScreen)
        {
            if (aScreen.m_HideOther && aScreen.m_IsHidden == false)
            {
                int layerIndex = m_CurrentScreens[aScreen.m_Layer.m_LayerID].IndexOf(aScreen);
                layerIndex--;

                for (; layerIndex >= 0; layerIndex--)
                {
                    // Screens that are already visible are passed over without ending the walk.
                    if (m_CurrentScreens[aScreen.m_Layer.m_LayerID][layerIndex].m_IsHidden == true)
                    {
                        m_CurrentScreens[aScreen.m_Layer.m_LayerID][layerIndex].m_IsHidden = false;
                        SetCameraEnabled(m_CurrentScreens[aScreen.m_Layer.m_LayerID][layerIndex], true);

                        if (m_CurrentScreens[aScreen.m_Layer.m_LayerID][layerIndex].m_HideOther)
                            break;
                    }
                }
            }

            // Runs before removal because the input logic counts the removed screen and reads its
            // index.
            UpdateInputLayers_OnRemoveScreen(aScreen.m_Layer, aScreen);
            m_CurrentScreens[aScreen.m_Layer.m_LayerID].Remove(aScreen);

            // Only manager-loaded screens have their GameObject destroyed; a camera screen is just
            // unregistered.
            if (aScreen.m_RData != null)
            {
                GameObject.Destroy(aScreen.m_UIScreen.gameObject);
            }

            DebugLog(LogLevel.TRACE, "DestroyScreen - Screen destroyed : " + aScreen.m_RData, aScreen.m_UIScreen);

            if (m_OnScreenDestroyed != null)
            {
                // Raised after removal, so the record is no longer in any layer list when
                // listeners run.
                m_OnScreenDestroyed(aScreen.m_RData, aScreen.m_UIScreen);
            }
        }

        /// <summary>
        /// Treats history as a stack that is truncated on revisit. A new name is appended, and a
        /// name already present drops every entry after it; for example, [Menu, Shop, Level1]
        /// registering Shop becomes [Menu, Shop]. Levels are matched by name.
        /// </summary>
        private void RegisterToPreviousLevel(RData a_Level)
        {
            if (m_IsInPreviousProcess)
                return;

            int index = m_PreviousScreens.FindIndex(s => ((s is RData) && ((RData)s).name == a_Level.name));
            if (index == -1)
            {
                m_PreviousScreens.Add(a_Level);
            }
            else if (index != (m_PreviousScreens.Count - 1))
            {
                m_PreviousScreens.RemoveRange(index + 1, m_PreviousScreens.Count - (index + 1));
            }
        }

        /// <summary>
        /// Registers the layer's bottom screen (index 0) with the same rule, matching ScreenInfos
        /// entries by RData reference. An empty or missing layer adds nothing.
        /// </summary>
        private void RegisterToPreviousScreens(Layer a_Layer)
        {
            if (m_IsInPreviousProcess)
                return;

            if (m_CurrentScreens.ContainsKey(a_Layer.m_LayerID) && m_CurrentScreens[a_Layer.m_LayerID] != null && m_CurrentScreens[a_Layer.m_LayerID].Count > 0)
            {
                ScreenInfos screenToRegister = m_CurrentScreens[a_Layer.m_LayerID][0];
                int index = m_PreviousScreens.FindIndex(s => ((s is ScreenInfos) && ((ScreenInfos)s).m_RData == screenToRegister.m_RData));
                if (index == -1)
                {
                    m_PreviousScreens.Add(screenToRegister);
                }
                else if (index != (m_PreviousScreens.Count - 1))
                {
                    m_PreviousScreens.RemoveRange(index + 1, m_PreviousScreens.Count - (index + 1));
                }
            }
        }


        /// Load the previous Screen from the specified layers without any transition.
        public Coroutine LoadPreviousWithoutTransition()
        {
            return LoadPreviousWithoutTransition(null, null);
        }

        /// Load the previous Screen from the specified layers without any transition.
        public Coroutine LoadPreviousWithoutTransition(object aScreenInfos)
        {
            return LoadPreviousWithoutTransition(aScreenInfos, null);
        }

        /// Load the previous Screen from the specified layers without any transition.
        public Coroutine LoadPreviousWithoutTransition(object aScreenInfos, System.Action<UIScreen> aCallback)
        {
            // Like every LoadPrevious variant, it waits in the transition queue and then replays
            // the last history entry.
            int hash = ++m_LastRoutineID;
            Coroutine routineTransition = this.StartCoroutineAdvanced(LoadPreviousScreenOrScene_Internal(hash, aScreenInfos, aCallback, false));
            m_PendingTransitions.Enqueue(new PendingRoutines(hash, routineTransition));
            return routineTransition;
        }

        /// Load the previous Screen from the specified layers with a specific transition.
        public Coroutine LoadPreviousWithTransition(RData aTransition)
        {
            return LoadPreviousWithTransition(aTransition, null, null);
        }

        /// Load the previous Screen from the specified layers with a specific transition.
        public Coroutine LoadPreviousWithTransition(RData aTransition, object aScreenInfos)
        {
            return LoadPreviousWithTransition(aTransition, aScreenInfos, null);
        }

        /// Load the previous Screen from the specified layers with a specific transition.
        public Coroutine LoadPreviousWithTransition(RData aTransition, object aScreenInfos, System.Action<UIScreen> aCallback)
        {
            // Sets the shared transition screen, which the replayed change reads.
            m_CurrentTransitionScreen = aTransition;
            int hash = ++m_LastRoutineID;
            Coroutine routineTransition = this.StartCoroutineAdvanced(LoadPreviousScreenOrScene_Internal(hash, aScreenInfos, aCallback, true));
            m_PendingTransitions.Enqueue(new PendingRoutines(hash, routineTransition));
            return routineTransition;
        }

        /// Load the previous Screen from the specified layers with or without transition depending the default transition configuration.
        public Coroutine LoadPrevious()
        {
            return LoadPrevious(null, null);
        }

        /// Load the previous Screen from the specified layers with or without transition depending the default transition configuration.
        public Coroutine LoadPrevious(object aScreenInfos)
        {
            return LoadPrevious(aScreenInfos, null);
        }

        /// Load the previous Screen from the specified layers with or without transition depending the default transition configuration.
        public Coroutine LoadPrevious(object aScreenInfos, System.Action<UIScreen> a_Callback)
        {
            // With the default transition off, the replay runs without a transition screen.
            if (m_UseDefaultTransition)
            {
                m_CurrentTransitionScreen = m_DefaultTransitionScreen;
            }
            int hash = ++m_LastRoutineID;
            Coroutine routineTransition = this.StartCoroutineAdvanced(LoadPreviousScreenOrScene_Internal(hash, aScreenInfos, a_Callback, m_UseDefaultTransition));
            m_PendingTransitions.Enqueue(new PendingRoutines(hash, routineTransition));
            return routineTransition;
        }

        /// <summary>
        /// Always waits in the queue, then pops the last history entry and replays it with number
        /// 0, with m_IsInPreviousProcess set so the replay pushes nothing. Example: A is shown and
        /// changing to B registers A, giving [A]; LoadPrevious pops A and shows it, and B is not
        /// registered.
        /// </summary>
        private IEnumerator LoadPreviousScreenOrScene_Internal(int hash, object aScreenInfos, System.Action<UIScreen> a_Callback, bool aUseTransition)
        {
            while (true)
            {
                if (!m_IsInTransition && m_PendingTransitions.Count > 0 && m_PendingTransitions.Peek().m_RoutineID == hash)
                {
                    PendingRoutines routine = m_PendingTransitions.Dequeue();
                    TransitionRoutine = routine.m_Routine;
                    m_IsInTransition = true;
                    break;
                }
                else if (m_IsInTransition)
                    yield return TransitionRoutine;
                else
                    yield return null;
            }

            m_IsInPreviousProcess = true;

            if (m_PreviousScreens.Count > 0)
            {
                // A ScreenInfos entry is replayed as a screen change to its RData; an RData entry
                // is replayed as a level change.
                if (m_PreviousScreens[m_PreviousScreens.Count - 1] is ScreenInfos)
                {
                    m_IsInPreviousProcess = true;

                    ScreenInfos lastScreenInfo = m_PreviousScreens[m_PreviousScreens.Count - 1] as ScreenInfos;
                    // The entry is removed before the replay, so the replay cannot find and
                    // truncate at it.
                    m_PreviousScreens.RemoveAt(m_PreviousScreens.Count - 1);

                    yield return this.StartCoroutineAdvanced(ChangeScreen_Internal(0, lastScreenInfo.m_RData, aScreenInfos, a_Callback, aUseTransition, false, false));
                }
                else if (m_PreviousScreens[m_PreviousScreens.Count - 1] is RData)
                {
                    m_IsInPreviousProcess = true;

                    RData lastLevel = m_PreviousScreens[m_PreviousScreens.Count - 1] as RData;
                    m_PreviousScreens.RemoveAt(m_PreviousScreens.Count - 1);

                    yield return this.StartCoroutineAdvanced(ChangeLevel_Internal(0, lastLevel, aUseTransition));
                }
            }
            else
            {
                // An empty history logs an error, but the flags below are still reset so later
                // requests can proceed.
                Debug.LogError("ScreenManager.LoadPreviousScreen - No Previous screen or scene to load");
            }

            m_IsInPreviousProcess = false;
            // Releases the queue here because number-0 replays never clear the flag.
            m_IsInTransition = false;
        }


        /// Update the screen instance cameras reference.
        public void UpdateScreenCameras(UIScreen aScreen)
        {
            var screen = m_CurrentScreens[aScreen.m_DefaultLayer.m_LayerID].Find(a => a.m_UIScreen == aScreen);
            if (screen != null)
            {
                UpdateScreensDepth();
                ChangeScreenInput(screen, screen.m_ReceiveInputs);
            }
        }


        /// Check if given screen is currently present in the main layer.
        public bool ContainsScreen(UIScreen aScreen)
        {
            // Looks only in the layer named by the screen's m_DefaultLayer, not in every layer.
            return m_CurrentScreens.ContainsKey(aScreen.m_DefaultLayer.m_LayerID) && m_CurrentScreens[aScreen.m_DefaultLayer.m_LayerID].Exists(screen => screen.m_UIScreen == aScreen);
        }

        /// Check if a screen with a given RData is currently present in a layer.
        public bool ContainsScreen(RData aScreen, Layer aLayer)
        {
            return m_CurrentScreens.ContainsKey(aLayer.m_LayerID) && m_CurrentScreens[aLayer.m_LayerID].Exists(screen => screen.m_RData == aScreen);
        }

        /// Check if a screen with a given RData is currently present in any layer.
        public bool ContainsScreen(RData aScreen)
        {
            // Searches every layer for a record with an equal RData.
            return m_CurrentScreens.Any(dict => dict.Value.Exists(screen => screen.m_RData == aScreen));
        }

        /// Check if screen is currently present in the given layer.
        public bool IsLayerActive(Layer a_Layer)
        {
            // True when the layer has a list containing at least one screen.
            return m_CurrentScreens.ContainsKey(a_Layer.m_LayerID) && (m_CurrentScreens[a_Layer.m_LayerID].Count > 0);
        }

        /// Return UIScreen corresponding to the RData
        public UIScreen GetScreen(RData aScreen)
        {
            // First match across layers in dictionary enumeration order; null when none is found.
            var screen = m_CurrentScreens.SelectMany(dict => dict.Value).ToList().Find(s => s.m_RData == aScreen);

            if (screen != null)
            {
                return screen.m_UIScreen;
            }
            
            return null;
        }

        /// Return UIScreen corresponding to the RData in the specific layer
        public UIScreen GetScreen(RData aScreen, Layer aLayer)
        {
            // Limited to one layer; null when the layer has no list or no match.
            if (m_CurrentScreens.ContainsKey(aLayer.m_LayerID))
            {
                var screen = m_CurrentScreens[aLayer.m_LayerID].Find(s => s.m_RData == aScreen);
                if (screen != null)
                {
                    return screen.m_UIScreen;
                }
            }
            return null;
        }
        
        /// <summary>
        /// Gives consecutive camera depths from m_BaseCameraDepth, walking layers in configured
        /// order and screens bottom to top. Manager-loaded screens are moved apart in world space:
        /// with base 10, the first screen sits at (3300, 3300, 0) and its two cameras get 10 and
        /// 11, and the next screen goes to (3900, 3900, 0).
        /// </summary>
        private void UpdateScreensDepth()
        {
            int cameraDepth = m_BaseCameraDepth;

            for (int i = 0; i < m_Layer.Count; i++)
            {
                // Screens on layers absent from the configuration are skipped and keep their
                // depths.
                if (m_CurrentScreens.ContainsKey(m_Layer[i].ID))
                {
                    foreach (var screen in m_CurrentScreens[m_Layer[i].ID])
                    {
                        if (screen.m_RData != null)
                        {
                            // The offset uses the depth of the screen's first camera plus one,
                            // times 300, so each screen gets its own region.
                            screen.m_UIScreen.transform.position = new Vector3((cameraDepth + 1) * 300, (cameraDepth + 1) * 300, 0.0f);
                        }

                        foreach (Camera c in screen.m_UIScreen.m_ScreenCameras)
                        {
                            c.depth = cameraDepth++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets input flags when a screen joins a layer. A populated input-blocking layer above
        /// denies the new screen input. A first screen in a blocking layer removes input from the
        /// layers below, down to and including the first populated blocking layer. On an
        /// InputOnTopOnly layer, the old top screen loses input.
        /// </summary>
        private void UpdateInputLayers_OnAddScreen(Layer a_Layer, ScreenInfos a_Screen, int a_InsertPosition)
        {
            bool authorizeInputs = true;
            int layerIndex = m_Layer.FindIndex(l => l.ID == a_Layer.m_LayerID);

            // Scans only layers above this one; any blocking layer that holds screens wins.
            for (int i = layerIndex + 1; i < m_Layer.Count; i++)
            {
                if (m_Layer[i].m_BlockInputs && m_CurrentScreens.ContainsKey(m_Layer[i].ID) && m_CurrentScreens[m_Layer[i].ID].Count > 0)
                {
                    authorizeInputs = false;
                    break;
                }
            }

            if (authorizeInputs)
            {
                // Count of one or less means this is the layer's first screen: zero when called
                // before insertion from ShowScreen_Internal, one when called from InsertScreen.
                if (m_Layer[layerIndex].m_BlockInputs && m_CurrentScreens[a_Layer.m_LayerID].Count <= 1)
                {
                    for (int i = layerIndex - 1; i >= 0; i--)
                    {
                        if (m_CurrentScreens.ContainsKey(m_Layer[i].ID) && m_CurrentScreens[m_Layer[i].ID].Count > 0)
                        {
                            for (int j = m_CurrentScreens[m_Layer[i].ID].Count - 1; j >= 0; j--)
                            {
                                ChangeScreenInput(m_CurrentScreens[m_Layer[i].ID][j], false);

                                // On an InputOnTopOnly layer only its top screen held input, so
                                // only that one needs turning off.
                                if (m_Layer[i].m_InputOnTopOnly)
                                    break;
                            }

                            // A populated blocking layer already cut off input to the layers under
                            // it, so the walk stops there.
                            if (m_Layer[i].m_BlockInputs)
                                break;
                        }
                    }
                }
                else if (m_Layer[layerIndex].m_InputOnTopOnly && m_CurrentScreens[a_Layer.m_LayerID].Count > 1 && m_CurrentScreens[a_Layer.m_LayerID].Count - 1 == a_InsertPosition)
                {
                    // Example: [A, B] with C inserted at index 2 gives a count of 3. The position
                    // equals count minus one, so B loses input and C gets it below.
                    ChangeScreenInput(m_CurrentScreens[a_Layer.m_LayerID][a_InsertPosition - 1], false);
                }

                // On an InputOnTopOnly layer, a screen inserted under the top one gets no input.
                if (a_Screen.m_UIScreen)
                    ChangeScreenInput(a_Screen, !m_Layer[layerIndex].m_InputOnTopOnly || a_InsertPosition == m_CurrentScreens[a_Layer.m_LayerID].Count - 1);
            }
            else
            {
                // Truthiness of a Unity object is false for null or destroyed objects, so a screen
                // that is not yet instantiated is skipped.
                if (a_Screen.m_UIScreen)
                    ChangeScreenInput(a_Screen, false);
            }
        }

        /// <summary>
        /// Acts only when the removed screen currently has input. It runs before removal, so counts
        /// include that screen. Removing the top of an InputOnTopOnly layer gives input to the
        /// screen below it, and removing the last screen of a blocking layer restores input to the
        /// layers below, down to the next populated blocking layer.
        /// </summary>
        private void UpdateInputLayers_OnRemoveScreen(Layer a_Layer, ScreenInfos a_Screen)
        {
            if (a_Screen.m_ReceiveInputs)
            {
                int layerIndex = m_Layer.FindIndex(l => l.ID == a_Layer.m_LayerID);

                if (m_CurrentScreens[a_Layer.m_LayerID].Count > 1 && m_Layer[layerIndex].m_InputOnTopOnly)
                {
                    int indexScreen = m_CurrentScreens[a_Layer.m_LayerID].FindIndex(s => s == a_Screen);

                    if (indexScreen == m_CurrentScreens[a_Layer.m_LayerID].Count - 1)
                    {
                        // Example: [A, B] on an InputOnTopOnly layer with B removed: B is at count
                        // minus one, so A regains input.
                        ChangeScreenInput(m_CurrentScreens[a_Layer.m_LayerID][indexScreen - 1], true);
                    }
                }
                else if (m_CurrentScreens[a_Layer.m_LayerID].Count == 1 && m_Layer[layerIndex].m_BlockInputs)
                {
                    for (int i = layerIndex - 1; i >= 0; i--)
                    {
                        if (m_CurrentScreens.ContainsKey(m_Layer[i].ID))
                        {
                            for (int j = m_CurrentScreens[m_Layer[i].ID].Count - 1; j >= 0; j--)
                            {
                                ChangeScreenInput(m_CurrentScreens[m_Layer[i].ID][j], true);

                                if (m_Layer[i].m_InputOnTopOnly)
                                    break;
                            }
                        }

                        // The walk stops after the first lower blocking layer that holds screens,
                        // mirroring how that layer cut off input when its screens arrived.
                        if (m_Layer[i].m_BlockInputs && m_CurrentScreens.ContainsKey(m_Layer[i].ID) && m_CurrentScreens[m_Layer[i].ID] != null && m_CurrentScreens[m_Layer[i].ID].Count > 0)
                            break;
                    }
                }
                // The removed screen's flag is cleared last, after its neighbours have been
                // updated.
                ChangeScreenInput(a_Screen, false);
            }
        }

        /// Setup a specific a given screen input. Think about using this function as an overload for orientation for instance.
        protected virtual void ChangeScreenInput (ScreenInfos a_Screen, bool a_AllowInput)
        {
            a_Screen.m_ReceiveInputs = a_AllowInput;
        }

        /// Restore the inputs for the screen
        public void RestoreScreenCamerasInputs(UIScreen aScreen)
        {
            // Re-applies the stored flag through ChangeScreenInput, letting overrides reapply
            // their effect. The lookup uses the screen's m_DefaultLayer.
            var screen = m_CurrentScreens[aScreen.m_DefaultLayer.m_LayerID].Find(s => s.m_UIScreen == aScreen);

            if (screen != null)
            {
                ChangeScreenInput(screen, screen.m_ReceiveInputs);
            }
        }

        /// <summary>
        /// Enabling is overridden by m_IsHidden: a hidden screen's cameras are always turned off,
        /// whatever aEnabled says.
        /// </summary>
        private void SetCameraEnabled(ScreenInfos aScreen, bool aEnabled)
        {
            foreach (Camera c in aScreen.m_UIScreen.m_ScreenCameras)
            {
                c.enabled = aEnabled == true && aScreen.m_IsHidden == false;
            }
        }
 
        private void DebugLog(LogLevel aLevel, string a_Message)
        {
            // No context object, so the console entry does not select a scene object.
            DebugLog(aLevel, a_Message, null);
        }

        /// <summary>
        /// Logs the messages from the editor's level up, from WARN up when no level is given.
        /// </summary>
        private void DebugLog(LogLevel aLevel, string a_Message, UnityEngine.Object a_Context)
        {
            // Drops messages below the threshold; ERROR goes to LogError, WARN to LogWarning and
            // the rest to Log, with the context object attached.
            if (aLevel < (GetEditorLogLevel != null ? GetEditorLogLevel() : LogLevel.WARN))
                return;

            if (aLevel == LogLevel.ERROR)
                Debug.LogError(a_Message, a_Context);
            else if (aLevel == LogLevel.WARN)
                Debug.LogWarning(a_Message, a_Context);
            else
                Debug.Log(a_Message, a_Context);
        }
    }
}
