/*
 * Declares a generic editor mode tied to an asset metadata type. It is initialized with that
 * metadata and a color-set length, then given tools, saved and disabled. CurrentAssetMetaData
 * returns the base interface rather than T.
 */
using PelvaNix.Bloxels.DataStructures;

namespace PelvaNix.Bloxels.EditorTools
{
	public interface IEditorMode<T> where T : IAssetMetaData
	{
		IAssetMetaData CurrentAssetMetaData { get; }
		UndoRedo UndoRedo { get; }
		bool IsInitialized { get; }
        void Initialize(T meta, int colorsetLength);
        void InjectTools(EditorTools tools);
        void Save();
		void Disable();
	}
}
