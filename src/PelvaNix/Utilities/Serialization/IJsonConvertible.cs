/*
 * Declares a single method, ToJson, which returns the object's JSON form as a string.
 */
namespace PelvaNix.Utilities.Serialization
{
    public interface IJsonConvertible
    {
        string ToJson();
    }
}
