/*
 * Declares a two-method iteration contract and a contract for saving and loading a whole object
 * graph at a path set beforehand.
 */
namespace CoreLibrary
{
    public interface IIterator
    {
        bool HasNext();
        object Next();
    }

    namespace Serialization
    {
        public interface ISerializeObject
        {
            void SetPath(string newPath);
            void SaveObjectgraph<T>(T rootObjekt);
            T LoadObjectgraph<T>();
        }
    }
}
