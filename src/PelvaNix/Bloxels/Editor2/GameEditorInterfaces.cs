/*
 * Declares the callback contracts that the game editor's UI pieces use to report to their owners:
 * hot bar tools, secondary tools, the editor map, raw pointer input, popups and capture. Composite
 * interfaces such as IHotBarListener merge several listeners, so one class takes every hot bar
 * callback. ISecondaryTool<T> ties a tool to the listener type it is initialized with.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.Gameplay;

namespace PelvaNix.Bloxels.Editor2
{
	#region Listener Interfaces

	/// <summary>
	/// The game editor as its hot bar sees it: one listener for every hot bar tool.
	/// </summary>
	public interface IEditor : IHotBarListener
	{
	}

	/// <summary>
	/// A class implementing this must implement every member of each listed listener, including the
	/// properties from IArtToolsListener and IHotBarTabListener.
	/// </summary>
	public interface IHotBarListener : IArtToolsListener, IGameBlockColorToolsListener, ITriggerToolsListener, IHotBarTabListener, IMarqueeToggleListener, IGameEraserToolListener
	{
	}

	/// <summary>
	/// An empty marker base. It serves as the constraint on ISecondaryTool&lt;T&gt;, and the three
	/// secondary listener kinds derive from it.
	/// </summary>
	public interface ISecondaryToolListener
	{
	}

	/// <summary>
	/// One listener for the hold, click-to-select and single-use secondary tools.
	/// </summary>
	public interface ISecondaryToolsListener : ISecondaryToolActiveHoldListener, ISecondaryToolClickToSelectListener, ISecondaryTooClickSingleUseListener
	{
	}

    public interface IHotBarTabListener
    {
        /// <summary>
        /// Besides the tab callback, it exposes the editor state and the engine-type toggle for the
        /// hot bar to read.
        /// </summary>
        void NotifyHotBarTabSelected(HotBarTab tab);
		GameEditorController.State GameState { get; }
		Toggle EngineTypeToggle { get; }
    }

	public interface ISecondaryToolActiveHoldListener : ISecondaryToolListener
	{
		void NotifySecondaryToolPointerDown(SecondaryToolActiveHold tool);
		void NotifySecondaryToolPointerUp(SecondaryToolActiveHold tool);
	}

	public interface ISecondaryTooClickSingleUseListener : ISecondaryToolListener
	{
		void NotifySecondaryToolClickSingleUse(SecondaryToolClickSingleUse tool);
	}

	public interface ISecondaryToolClickToSelectListener : ISecondaryToolListener
	{
		void NotifySecondaryToolSelected(SecondaryToolClickToSelect tool);
	}

	public interface IGlobalSettingsButtonListener
	{
		void NotifyGlobalSettingsButtonClicked(GameEditorGlobalSettings.SettingsButton button);
	}

	public interface IGameBlockColorToolsListener
	{
		void NotifyGameBlockColorToolSelected(GameBlockColorTool tool);
	}

	public interface IGameEraserToolListener
	{
		void NotifyEraserToggle(bool isActive);
	}

	public interface IArtToolsListener
	{
		GameObject ArtToolsContainer { get; }
		ArtTool ActiveTool { get; }
		/// <summary>
		/// selectOnly is optional and is false when a caller leaves it out.
		/// </summary>
		void NotifyArtToolSelected(ArtTool tool, bool selectOnly = false);
		void OnSetAsset(Asset asset, int position);
	}

	public interface ITriggerToolsListener
	{
		void NotifyTriggerToolSelected(EditorTriggerTool tool);
	}

	public interface IStoryTextConfig
	{
		List<Image> PanelsToDarkenForInput { get; }
		void NotifyBubbleClicked(UIStoryTextConfigBubble bubble);
		void NotifyTryBubbleDelete(UIStoryTextConfigBubble bubble);
	}

	public interface ITransitionListener
	{
		void NotifyShowComplete();
		void NotifyHideComplete();
	}

	public interface IConfigPopup
	{
		/// <summary>
		/// Show takes the editor state, the block's data, a listener for show and hide completion,
		/// and a save callback.
		/// </summary>
		void Show(GameEditorController.State gameEditorState, ConfigPopupTransitionData blockData, ITransitionListener transitionListener, Action saveCallback);
		void Hide();
	}

	/// <summary>
	/// Declares the same members as IConfigPopup, yet a type that implements one cannot be used as
	/// the other.
	/// </summary>
	public interface IConfigTrigger
	{
		void Show(GameEditorController.State gameEditorState, ConfigPopupTransitionData blockData, ITransitionListener transitionListener, Action saveCallback);
		void Hide();
	}

	public interface IGameEditorMapListener
    {
        GameEditorMap GameEditorMap { get; }

        void OnEditorMapDismiss();

        /// <summary>
        /// Each map callback passes a pair of integer coordinates.
        /// </summary>
        void OnEditorMapClick(int x, int y);
        void OnEditorMapDrag(int x, int y);
        void OnEditorMapDragEnd(int x, int y);

        void OnEditorMapPointerDown(int x, int y);
        void OnEditorMapPointerUp(int x, int y);
    }

    /// <summary>
    /// Raw pointer callbacks that pass Unity's PointerEventData through.
    /// </summary>
    public interface IGameEditorInputListener
    {
		// Generic Click delegates
		void NotifyPointerDown(PointerEventData eventData);
		void NotifyHold(PointerEventData eventData);
		void NotifyPointerUp(PointerEventData eventData);
		void NotifyPointerClick(PointerEventData eventData);
    }

    public interface IMarqueeToggleListener
    {
        void NotifyMarqueeToggleOn();
        void NotifyMarqueeToggleOff();
    }

    public interface IMinimapListener 
	{
		PelvaNix.Bloxels.Gameplay.Minimap Minimap { get; }

		void OnMinimapClicked();
	}

    public interface IWorldBoundsProvider
    {
        Vector3 WorldCenter { get; }
        Vector2 Size { get; }
    }

	public interface ICameraTransformProvider
	{
		Transform CameraTransform { get; }
	}

	public interface ICaptureListener
	{
		void NotifyCaptureComplete();
		void NotifyCaptureCancelled();
	}

    #endregion

	/// <summary>
	/// Contravariant in T through the in modifier. A tool typed for a base listener can therefore
	/// stand where a tool for a more derived listener is expected, for example
	/// ISecondaryTool&lt;ISecondaryToolListener&gt; as
	/// ISecondaryTool&lt;ISecondaryToolsListener&gt;.
	/// </summary>
	public interface ISecondaryTool<in T> where T : ISecondaryToolListener
	{
		void Initialize(T listener);
	}

	public static class SecondaryTool
	{
		/// <summary>
		/// Kinds of hold tools; the code names none yet.
		/// </summary>
		public enum ActiveHoldType : byte
		{
		}

		/// <summary>
		/// Byte-backed like the other two kinds, with Capture as the only select tool, equal to 0.
		/// </summary>
		public enum SelectType : byte
		{
			Capture
		}

		/// <summary>
		/// Undo is 0, Redo is 1 and Duplicate is 2.
		/// </summary>
		public enum SingleUseType : byte
		{
			Undo,
			Redo,
			Duplicate
		}
	}
}
