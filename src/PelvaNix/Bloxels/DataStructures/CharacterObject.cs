/*
 * A Unity asset that serializes a character's metadata and the Character itself side by side,
 * because the metadata's asset field is not serialized; OnEnable attaches the character to the
 * metadata again after loading.
 */
using UnityEngine;

namespace PelvaNix.Bloxels.DataStructures
{
	[CreateAssetMenu(menuName = "PelvaNix/Bloxels/Character")]
	public class CharacterObject : ScriptableObject
	{
		[SerializeField]
		private CharacterMetaData _metaData;

		[SerializeField]
		private Character _character;

		public CharacterMetaData MetaData { get { return _metaData; } }

		private void OnEnable()
		{
			if(_metaData != null && _character != null)
			{
				_metaData.asset = _character;
			}
		}

		public void SetCharacter(CharacterMetaData metaData)
		{
			_metaData = metaData;
			_character = metaData.asset;
		}
	}
}
