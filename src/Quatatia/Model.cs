/*
 * Declares two generic base classes, each exposing an untyped public user-data field.
 */
namespace Quatatia
{
    using UnityEngine;

    public class ModelBase<T> : Singleton<T> where T : new()
    {
        public object mUserData;
    }
    
    public class SingletonModelBase<T> : SingletonMonoBehaviour<T> where T : MonoBehaviour
    {
        public object mUserData;
    }
}
