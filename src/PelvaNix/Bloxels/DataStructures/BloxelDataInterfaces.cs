/*
 * Declares asset data contracts built on a local integer id. Metadata adds a sync version, a
 * server id and titles, and a container can reset to a default asset.
 */
using System;
using UnityEngine;
using PelvaNix.Bloxels.DataStructures;

namespace PelvaNix.Bloxels.DataStructures
{
	public interface IAssetMetaData : IUniqueLocalId
	{
		int SyncVersion { get; set; }
		string ServerId { get; }
		string Title { get; set; }
		string DisplayTitle { get; }
		Asset Asset { get; }
	}

	public interface IUniqueLocalId
	{
		int InternalId { get; }
	}

	public interface IAssetContainer : IUniqueLocalId
	{
		Asset Asset { get; set; }
		void SetToDefaultAsset();
	}

	public interface ICloneable<T>
	{
		T Clone();
	}

	public interface ISortableContentView
	{
		/// <summary>
		/// Declares its own InternalId instead of inheriting IUniqueLocalId, so a view is not
		/// assignable to that interface.
		/// </summary>
		int InternalId { get; }
		string Title { get; }
		Transform ViewTransform { get; }
		AssetMetaPackTag PackTag { get; }
		System.Type AssetType { get; }
		void Show();
		void Hide();
	}

	public enum WeatherType
	{
		None,
		Rain,
		Snow
	}
}
