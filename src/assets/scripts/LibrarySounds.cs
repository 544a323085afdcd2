	/*
	 * Builds a name-to-AudioClip Hashtable from the inspector-filled Sounds array on Awake and on
	 * every OnValidate, and registers the first loaded instance as Singleton. LookupSound casts
	 * the table entry, so an unknown name gives null.
	 */
	using UnityEngine;
	using UnityEngine.Rendering;
	using System.Collections;
	
	[System.Serializable]
	public class LibrarySounds : MonoBehaviour
	{
		//
		//  Statically Linked Singleton
		//

		public static LibrarySounds Singleton; 

		//
		//  Public Member Data
		//

		public SoundEntry[]    Sounds;

		//
		//  Non Serialized Member Data
		//

		[System.NonSerialized]
		private Hashtable _sounds;

		//
		//  Private Interface Implementation
		//

		private void LoadLibrary()
		{
			if (Singleton == null) 
				Singleton = this;	

			_sounds = new Hashtable();
			
			for (int s=0; s < Sounds.Length; s++)
			{
				// Entries with an empty name are skipped, and a repeated name keeps the later
				// clip.
				if (Sounds[s].name.Length == 0)
					continue;

				_sounds[Sounds[s].name] = Sounds[s].clip;
			}
		}

		public AudioClip LookupSound(string name)
		{
			return (AudioClip)_sounds[name ];
		}

		//
		//  MonoBehaviour Interface
		//

		void Awake()
		{
			LoadLibrary();	
		}

		public void OnValidate()
		{
			LoadLibrary();
		}
	}
