/*
 * Keeps one scene-wide manager that loads sound banks given as RData, instantiates each loaded
 * bank's target under its own transform and files the resulting controller by category so category
 * volumes can be applied. Awake turns the editor list m_PathPrefabs into an RData-to-category map
 * and creates a volume entry (starting at 1) and a controller list for each name in m_Category.
 * The loading, removal and volume methods all index these dictionaries, so they must run after
 * Awake. LoadSoundcontroller swaps the active bank set: old controllers are removed at once or
 * parked in a transition dictionary until the new banks are in place. Subclasses supply the
 * controller, volume and unload behaviour through GetController, SpecifyVolumeObject and
 * UnloadController, which do nothing here.
 */
using UnityEngine;
using System.Collections;

using System.Collections.Generic;


using ObreVik;

namespace BelmeZa
{

	[System.Serializable]
	public class AudioManager : UnityBehaviour {


		/// <summary>
		/// Pairs a bank with the category name its controller is filed under.
		/// </summary>
		[System.Serializable]
		public class AudioInfo
		{
			public RData m_RData;
			public string m_Cat;

			public AudioInfo(){}

			public AudioInfo(RData a_Data, string a_Cat){m_RData = a_Data; m_Cat = a_Cat;}

			public AudioInfo(AudioInfo a_Info){m_RData = a_Info.m_RData; m_Cat = a_Info.m_Cat;}
		}

		/// <summary>
		/// A repeated name here makes Awake throw on Dictionary.Add, and a bank whose category is
		/// not listed throws KeyNotFoundException when its volume is looked up on load.
		/// </summary>
		public string[] m_Category = new string[]{ "NONE" };
		
		public List<string> m_EnumBank = new List<string>();
		/// <summary>
		/// For a repeated RData, Awake keeps the first category and logs a warning for each later
		/// entry.
		/// </summary>
		public AudioInfo[] m_PathPrefabs = new AudioInfo[]{};
		

		protected Dictionary<RData, Object> m_DicAudioController = null;
		/// <summary>
		/// Per category, the controllers that SetVolumeCategory pushes volume to.
		/// </summary>
		protected Dictionary<string, List<Object>> m_DicAudioCatSort = null;
		/// <summary>
		/// Controllers from the previous set, kept alive until AddAdditionalBanks has registered
		/// the new set.
		/// </summary>
		protected Dictionary<RData, Object> m_DicAudioControllerTransition = null;
		protected Dictionary<string, float> m_DicCategoryVolume = null;
		protected Dictionary<RData, string> m_DicPathPrefab = new Dictionary<RData, string>();

		static private AudioManager m_Instance = null;
		
		public static AudioManager Instance{
			get{
				return m_Instance;
			}
		}

		public Dictionary<RData, Object> CurrentAudioControllers{
			get{return m_DicAudioController;}
		}

		public bool IsInstantiate{
			get{
				return m_Instance != null;
			}
		}
		
		// Use this for initialization
		void Awake () {
			// A later manager destroys its own GameObject and returns before any dictionary is
			// created, which is why OnDestroy checks for null.
			if(m_Instance == null){
				m_Instance = this;
			}else if(m_Instance != this){
				DestroyImmediate(gameObject);
				return;
			}

			m_DicPathPrefab.Clear();
			foreach(AudioInfo l_Info in m_PathPrefabs){
				if( !m_DicPathPrefab.ContainsKey(l_Info.m_RData) ){
					m_DicPathPrefab.Add(l_Info.m_RData, l_Info.m_Cat);
				}else{
					Debug.LogWarning(l_Info.m_RData+" is declared more than one time in editor audio manager!");
				}
			}

			m_DicAudioController = new Dictionary<RData, Object>();
			m_DicAudioControllerTransition = new Dictionary<RData, Object>();
			m_DicAudioCatSort = new Dictionary<string, List<Object>>();
			m_DicCategoryVolume = new Dictionary<string, float>();
			foreach(string l_Name in m_Category){
				m_DicCategoryVolume.Add(l_Name, 1);
				m_DicAudioCatSort.Add(l_Name, new List<Object>());
			}
		}

		protected override void OnDestroy(){
			StopAllCoroutines();

			// A second manager that destroyed itself in Awake set up nothing to clear.
			if(m_DicAudioCatSort == null){
				base.OnDestroy();
				return;
			}

			foreach(string l_Name in m_Category){
				// Every name in m_Category has a list here because Awake created one for each.
				m_DicAudioCatSort[l_Name].Clear();
				m_DicAudioCatSort[l_Name] = null;
			}

			
			m_DicPathPrefab.Clear();
			m_DicAudioController.Clear();
			m_DicAudioControllerTransition.Clear();
			m_DicAudioCatSort.Clear();
			m_DicCategoryVolume.Clear();
			
			m_DicPathPrefab = null;
			m_DicAudioController = null;
			m_DicAudioControllerTransition = null;
			m_DicAudioCatSort = null;
			m_DicCategoryVolume = null;

			base.OnDestroy();
		}

		/// <summary>
		/// Loads a_MainBank plus any extra banks as the new active set and returns the coroutine so
		/// callers can yield on it; the callback gets only a_MainBank, after every bank is
		/// registered.
		/// </summary>
		virtual public Coroutine LoadSoundcontroller(RData a_MainBank, System.Action<RData> a_OnBankWasLoaded,
		                                             bool a_UnloadImmediate, params RData[] a_AdditionalBank){

			m_CallbackAdditionalBank = a_OnBankWasLoaded;
			// With a_UnloadImmediate the old controllers are destroyed before loading starts,
			// leaving no bank active during the load.
			if(a_UnloadImmediate){
				// Iterates over a copy of the keys because removal deletes entries from this
				// dictionary.
				foreach(RData l_Bank in new List<RData>(m_DicAudioController.Keys)){
					RemoveSoundController(l_Bank);
				}
			}else{
				// Moves the current banks aside so they can be unloaded once the new set is ready;
				// banks that a load still running set aside stay there, to be unloaded with them.
				foreach(KeyValuePair<RData, Object> l_Iter in m_DicAudioController){
					m_DicAudioControllerTransition[l_Iter.Key] = l_Iter.Value;
				}
			}
			// Cleared in both branches: the entries were either removed or copied to the
			// transition dictionary.
			m_DicAudioController.Clear();
			
			List <RData> l_AllBank = new List<RData>();

			// The main bank goes first so that a_Bank[0] is the bank handed to the callback.
			l_AllBank.Add(a_MainBank);
			foreach(RData l_ElemData in a_AdditionalBank){
				l_AllBank.Add(l_ElemData);
			}

			return StartCoroutine(
				AddAdditionalBanks(l_AllBank, a_OnBankWasLoaded, a_UnloadImmediate ) 
			);
		}

		private IEnumerator AddAdditionalBanks(List<RData> a_Bank, System.Action<RData> a_OnBankWasLoaded, bool a_UnloadImmediate){

			// All loads start before any is awaited, then the coroutine waits on
			// MultiRoutine.StartCoroutines over all of them.
			Coroutine[] l_Routine = new Coroutine[ a_Bank.Count ];
			for( int k=0; k < a_Bank.Count; ++k )
			{
				l_Routine[k] = a_Bank[k].Load();
			}
			
			yield return MultiRoutine.StartCoroutines(this,l_Routine);
			
			
			foreach(RData l_BankData in a_Bank){
				OnBankLoaded_Internal(l_BankData);
			}
			
			for( int k=0; k < a_Bank.Count; ++k )
			{
				// Dispose runs only after every bank's target has been instantiated.
				a_Bank[k].Dispose();
			}
			

			if(a_OnBankWasLoaded != null){
				a_OnBankWasLoaded(a_Bank[0]);
			}


			// The old set goes last; for example, reloading bank A without a_UnloadImmediate
			// instantiates a new copy of A (the active dictionary was cleared), then destroys the
			// old copy.
			if(!a_UnloadImmediate){
				foreach(RData l_Bank in new List<RData>(m_DicAudioControllerTransition.Keys)){
					Internal_RemoveSoundController(l_Bank, m_DicAudioControllerTransition);
				}
			}
		}
		
		/// <summary>
		/// Adds one bank without touching the others; its category must already be in
		/// m_DicPathPrefab, which OnBankLoaded_Internal indexes.
		/// </summary>
		private IEnumerator AddAdditionalBank(RData a_Bank, System.Action<RData> a_OnBankWasLoaded){
			yield return a_Bank.Load();
			OnBankLoaded_Internal(a_Bank);
			
			if(a_OnBankWasLoaded != null){
				a_OnBankWasLoaded(a_Bank);
			}
		}
		
		private IEnumerator AddNewBank(AudioInfo a_AudioInfo, System.Action<RData> a_OnBankWasLoaded){
			yield return a_AudioInfo.m_RData.Load();
			OnBankLoaded_Internal(a_AudioInfo.m_RData);
			
			if(a_OnBankWasLoaded != null){
				a_OnBankWasLoaded(a_AudioInfo.m_RData);
			}
		}
		
		public void AddSoundController(RData a_Bank, System.Action<RData> a_OnBankWasLoaded){
			StartCoroutine( AddAdditionalBank(a_Bank, a_OnBankWasLoaded) );
		}
		
		/// <summary>
		/// Registers or overwrites the bank's category before loading, so banks missing from the
		/// editor list can be added; an already active bank is left as is.
		/// </summary>
		public void AddNewSoundController(RData a_RData, string a_Category, System.Action<RData> a_OnBankWasLoaded){
			if(m_DicAudioController.ContainsKey(a_RData)){
				return;
			}

			if(string.IsNullOrEmpty(a_RData.name) || string.IsNullOrEmpty(a_Category)){
				Debug.LogError("[Igloo] AudioManager : RDATA ou Category is invalid for add a new SoundBank");
				return;
			}

			if(m_DicPathPrefab.ContainsKey(a_RData)){
				m_DicPathPrefab[a_RData] = a_Category;
			}else{
				m_DicPathPrefab.Add(a_RData, a_Category);
			}
			
			AudioManager.AudioInfo l_Info = new AudioManager.AudioInfo(a_RData, a_Category);
			StartCoroutine( AddNewBank(l_Info, a_OnBankWasLoaded) );
		}
		
		private void OnBankLoaded_Internal(RData a_BankData){
			if(m_DicAudioController.ContainsKey(a_BankData)){
				return;
			}

			Object l_ObjectData = a_BankData.target;
			
			if( l_ObjectData != null ){
				GameObject l_GO = Instantiate(l_ObjectData) as GameObject;
				l_GO.transform.parent = transform;
				
				// The base GetController returns null, so a subclass has to override it before a
				// bank can be removed or given a volume.
				Object l_UnityObject = GetController(a_BankData, l_GO );		
				string l_CategoryName = m_DicPathPrefab[a_BankData];

				// New controllers start at the category's current volume; after
				// SetVolumeCategory("Music", 0.3f), a music bank loaded later gets 0.3.
				SpecifyVolumeObject(l_UnityObject, m_DicCategoryVolume[l_CategoryName]);
			
				m_DicAudioController.Add(a_BankData, l_UnityObject);
				
				OnBankLoaded_ReferToCat(l_UnityObject, l_CategoryName);
			}else{
				Debug.LogError("Unable to load the Sound Bank ("+a_BankData+"). Verify your RData value");
			}
		}
		
		private void OnBankLoaded_ReferToCat(Object a_Object, string a_Category){
			
			if(string.IsNullOrEmpty(a_Category)){
				Debug.LogError("Unable to refer the category Sound Bank verify your Settings values");
				return;
			}
			if( !m_DicAudioCatSort[a_Category].Contains(a_Object) ){
				m_DicAudioCatSort[a_Category].Add(a_Object);
			}
		}
		
		virtual public void RemoveSoundController(RData a_Bank){
			Internal_RemoveSoundController(a_Bank, m_DicAudioController);
		}
		
		/// <summary>
		/// Used for both the active and the transition dictionary; the category lists are shared
		/// between the two.
		/// </summary>
		private void Internal_RemoveSoundController(RData a_Bank, Dictionary<RData, Object> a_Dictionnary){
			if( a_Dictionnary.ContainsKey(a_Bank) && a_Dictionnary[a_Bank] != null){
				string l_CategoryName = m_DicPathPrefab[a_Bank];
				
				if(!string.IsNullOrEmpty(l_CategoryName) && m_DicAudioCatSort.ContainsKey(l_CategoryName)){
					// The category list holds the controller itself, as OnBankLoaded_ReferToCat filed it.
					if(ObreVik.Reflection.TypeIsSubclassOf(a_Dictionnary[a_Bank].GetType(), typeof(MonoBehaviour))){
						m_DicAudioCatSort[l_CategoryName].Remove( a_Dictionnary[a_Bank] );
					}else if(a_Dictionnary[a_Bank].GetType() == typeof(GameObject)){
						m_DicAudioCatSort[l_CategoryName].Remove( a_Dictionnary[a_Bank] );
					}
				}
				
				// UnloadController runs before Destroy, so an override still sees a live
				// controller.
				UnloadController(a_Dictionnary[a_Bank]);
				
				// A MonoBehaviour controller takes its whole GameObject with it, a GameObject
				// controller is destroyed itself, and any other Object only loses its reference.
				if(ObreVik.Reflection.TypeIsSubclassOf(a_Dictionnary[a_Bank].GetType(), typeof(MonoBehaviour))){
					Destroy(((MonoBehaviour)a_Dictionnary[a_Bank]).gameObject);
				}else if(a_Dictionnary[a_Bank].GetType() == typeof(GameObject)){
					Destroy(a_Dictionnary[a_Bank]);
				}else{
					a_Dictionnary[a_Bank] = null;
				}
				
				a_Dictionnary.Remove(a_Bank);
				
			}else{
				Debug.LogWarning(a_Bank+" doesn't link in AudioManager or has been already remove.");
			}
		}
		
		virtual protected void UnloadController(Object a_Controller){}
		
		public void SetVolumeCategory(string a_Category, float a_ValueVolume){
			// An unknown category is ignored, while a known one stores its volume even with no
			// controllers so later loads pick it up.
			if(m_DicAudioCatSort.ContainsKey(a_Category)){
				m_DicCategoryVolume[a_Category] = a_ValueVolume;

				foreach(Object l_Object in m_DicAudioCatSort[a_Category]){
					if(l_Object != null){
						SpecifyVolumeObject(l_Object, a_ValueVolume);
					}else{
						Debug.LogWarning("[IGLOO] AudioManager :  Data "+l_Object+" is null, bank are delete, without call by methodes");
					}
				}
			}
		}

		virtual protected void SpecifyVolumeObject(Object a_Object, float a_ValueVolume){}

		virtual protected Object GetController(RData a_Name, GameObject a_InstanceBank) { return null; }

		private System.Action<RData> m_CallbackAdditionalBank = null;
	}
}
