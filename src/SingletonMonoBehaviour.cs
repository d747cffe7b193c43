using UnityEngine;

namespace PMod
{
    public class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T instance;

        /// <summary>
        /// The one T, made on a new GameObject the first time it is asked for.
        /// </summary>
        public static T Instance
        {
            get
            {
                if (instance == null)
                    instance = new GameObject().AddComponent<T>();
                return instance;
            }
        }
    }

    public class EventBus : SingletonMonoBehaviour<EventBus>
    {
    }

    public class TextRenderer : SingletonMonoBehaviour<TextRenderer>
    {
    }
}
