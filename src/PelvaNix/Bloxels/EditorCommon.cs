/*
 * Declares editor event kinds and a notifier and listener pair that exchange an Event with a
 * message string. Also holds a serializable trigger options struct and a contract for showing
 * errors through a notification center.
 */
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Utilities;
using System;
using UnityEngine;

namespace PelvaNix.Bloxels
{
	public enum Event
	{
		Error,
		DecorationSaved,
		CharacterSaved,
		BackgroundSaved,
		GameSaved,
		Captured,
		AssetPublished
	}

	[Serializable]
	public struct EditorTriggerOptions
	{
		public TriggerData.TriggerType type;
		public Sprite[] drawerIcons;
		public Sprite[] tileIcons;
		/// <summary>
		/// Static and not assigned in this struct, so it holds the default value: type at its zero
		/// value and both icon arrays null.
		/// </summary>
		public static EditorTriggerOptions Invalid;
	}

	#region Interfaces

	public interface IGameProvider
	{
		GameMetaData GameMeta { get; }
	}

	public interface INotify
	{
		void AddListener(IListen listener);
		void RemoveListener(IListen listener);
		void NotifyListeners(Event ev, string message);
	}

	public interface IListen
	{
		void OnNotify(Event ev, string message);
	}

	/// <summary>
	/// Basic behavior for elements that are capable of displaying errors to the Editor.
	/// </summary>
	public interface IHandleError
	{
		NotificationCenter Notifications { get; }
		void HandleError(string message);
	}

	#endregion
}
