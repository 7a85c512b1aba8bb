// Stand-in for the Unity engine API, written from the game's calls: UI text and buttons, their
// events, pointer clicks, the scene-management namespace and the Standard Assets LookatTarget.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            _listeners.Add(call);
        }

        public void Invoke()
        {
            foreach (UnityAction call in _listeners.ToArray())
            {
                call();
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text { get; set; } = "";
    }

    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        /// <summary>
        /// Unlike Unity, where pointerPress has a public setter, this stub lets only its own
        /// assembly set it.
        /// </summary>
        public GameObject pointerPress { get; internal set; }
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// This stub is empty, unlike Unity's SceneManager, which loads and unloads scenes.
    /// </summary>
    public class SceneManager
    {
    }
}

namespace UnityStandardAssets.Cameras
{
    using UnityEngine;

    public abstract class AbstractTargetFollower : MonoBehaviour
    {
        protected Transform m_Target;

        public virtual void SetTarget(Transform newTransform)
        {
            m_Target = newTransform;
        }
    }

    public class LookatTarget : AbstractTargetFollower
    {
    }
}
