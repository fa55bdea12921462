/*
 * Base for classes that set up a container of type T from the shared EditorState. Subclasses
 * supply Subscribe and Unsubscribe and override the per-asset hooks. InitFromEditorState stores
 * the state, then dispatches on the current asset's runtime type to a single hook, checking types
 * in the same order as EditorState.LoadAsset.
 */
using System;
using UnityEngine;
using PelvaNix.Bloxels.DataStructures;

namespace PelvaNix.Bloxels {
	public abstract class EditorStateInitializer<T> {
		protected T container;
		/// <summary>
		/// Null until InitFromEditorState runs; hooks can rely on it being set.
		/// </summary>
		protected EditorState editorState;

		protected EditorStateInitializer (T container) {
			this.container = container;
		}

		public abstract void Subscribe();
		public abstract void Unsubscribe();

		public void InitFromEditorState (EditorState editorState) {
			this.editorState = editorState;

			// A null CurrentMetaData throws here, before the asset null check.
			Asset asset = editorState.CurrentMetaData.Asset;
			if (asset == null) {
				throw new NullReferenceException("Can't initialize for editor state with null project.");
			}

			Decoration decoration = asset as Decoration;
			if (decoration != null) {
				InitForDecoration(decoration);
				return;
			}
			Character character = asset as Character;
			if (character != null) {
				InitForCharacter(character);
				return;
			}
			Background background = asset as Background;
			if (background != null) {
				InitForBackground(background);
				return;
			}
			Game game = asset as Game;
			if (game != null) {
				InitForGame(game);
				return;
			}

			// Reached only for asset types outside the four handled ones.
			throw new ArgumentException(string.Format("{0} is not a valid type. Type: {1}", "asset", asset.GetType()));
		}

		/// <summary>
		/// The default logs an error and returns instead of throwing, so setup goes on for
		/// subclasses that skip this asset type.
		/// </summary>
		public virtual void InitForDecoration (Decoration decoration) {
			Debug.LogError("Not Implemented");
		}

		public virtual void InitForCharacter (Character character) {
			Debug.LogError("Not Implemented");
		}

		public virtual void InitForBackground (Background background) {
			Debug.LogError("Not Implemented");
		}

		public virtual void InitForGame (Game game) {
			Debug.LogError("Not Implemented");
		}
	}
}
