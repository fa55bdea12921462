/*
 * Holds display data for asset packs, keyed by pack id: a cover sprite, a title and an engine
 * type. The instance is loaded lazily from Resources, and Initialize replaces all three lookups
 * from an array of server packs.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.EduWebservice;
using UnityEngine;

namespace PelvaNix.Bloxels
{
	[CreateAssetMenu(menuName = "PelvaNix/Bloxels/AssetPackDisplayController")]
	public sealed class AssetPackDisplayController : ScriptableObject
	{
		public ReadOnlyDictionary<string, Sprite> Sprites { get; private set; }
		public ReadOnlyDictionary<string, string> Names { get; private set; }
		public ReadOnlyDictionary<string, GameSettings.Type> EngineTypes { get; private set; }

		public Sprite ClassStuffPackSprite
		{
			get { return _classStuffPackSprite; }
		}
		[SerializeField] private Sprite _classStuffPackSprite;

		private static AssetPackDisplayController _instance;
		public static AssetPackDisplayController Instance
		{
			get
			{
				if (_instance == null)
				{
					// Resources.Load returns null when the asset is missing, so a failed load is
					// retried on each access.
					_instance = Resources.Load<AssetPackDisplayController>("ScriptableObjects/AssetPackDisplayController");
				}

				return _instance;
			}
		}

		public void Initialize(ServerAssetPack[] assetPacks)
		{
			// Null or empty input returns early and leaves the previous lookups, which are null
			// before any successful call.
			if (assetPacks == null)
			{
				Debug.Log("asset packs was null");
				return;
			}

			var count = assetPacks.Length;

			if (count <= 0)
			{
				Debug.Log("asset pack count was 0");
				return;
			}

			var sprites = new Dictionary<string, Sprite>();
			var names = new Dictionary<string, string>();
			var engineTypes = new Dictionary<string, GameSettings.Type>();

			// Add throws on a repeated _id; because the properties are assigned only after the
			// loop, a throw leaves the old lookups in place.
			for (int i = 0; i < count; i++)
			{
				var o = assetPacks[i];

				sprites.Add(key: o._id, value: SpriteProvider.Instance.SpawnBackgroundFrame(o.Cover));
				names.Add(key: o._id, value: o.Title);
				engineTypes.Add(key: o._id, value: o.EngineType);
			}

			Sprites = new ReadOnlyDictionary<string, Sprite>(sprites);
			Names = new ReadOnlyDictionary<string, string>(names);
			EngineTypes = new ReadOnlyDictionary<string, GameSettings.Type>(engineTypes);
		}
	}
}
