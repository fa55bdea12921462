/*
 * Generic converter contract between an object type T and a serialized form U. Its file-system
 * variants work by file name under a directory path that can be set. A static class also holds two
 * test category name constants.
 */
namespace PelvaNix.Bloxels.DataStructures.Serialization
{
	public interface IConverter<T, U>
	{
		void SetPath(string path);
		string BuildFilePath(string fileName);
		string DirectoryPath { get; }
		U Serialize(T obj);
		void SerializeToFileSystem(T obj, string fileName);
		T Deserialize(U serializedData);
		T DeserializeFromFileSystem(string fileName);
		int DetermineSerializedSize(T obj);
		int DetermineSerializedSize(U data);
	}

	public static class SerializationTestCategories
	{
		public const string DECORATION_13x13 = "Decoration 13x13";
		public const string DECORATION_169x169 = "Decoration 169x169";
	}
}
