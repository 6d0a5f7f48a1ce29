// Stand-in for the Unity engine: time, input and the frame step that the host drives.
using System.Collections.Generic;

namespace UnityEngine {

    public static class Time {
        public static float deltaTime;
    }

    // The host sets the mouse and the wheel; a wheel turn lasts one frame.
    public static class Input {
        public static Vector3 mousePosition;
        public static bool mouseButtonHeld;
        public static float scrollWheel;
        static bool heldLastFrame;

        public static float GetAxis(string axisName) {
            return axisName == "Mouse ScrollWheel" ? scrollWheel : 0;
        }

        public static bool GetMouseButton(int button) {
            return button == 0 && mouseButtonHeld;
        }

        public static bool GetMouseButtonDown(int button) {
            return GetMouseButton(button) && !heldLastFrame;
        }

        internal static void EndFrame() {
            heldLastFrame = mouseButtonHeld;
            scrollWheel = 0;
        }
    }

    public static class Engine {
        public const float frameTime = 0.02f;

        internal static List<Transform> roots = new List<Transform>();
        internal static List<Object> pendingDestroy = new List<Object>();

        // Unloads every object and clears the input, so that a new scene starts afresh.
        public static void Reset() {
            roots.Clear();
            pendingDestroy.Clear();
            Input.mousePosition = new Vector3();
            Input.mouseButtonHeld = false;
            Input.EndFrame();
        }

        // One frame: Start for scripts not yet started, Update for each active script, then the
        // objects destroyed during the frame leave the scene.
        public static void Step() {
            Time.deltaTime = frameTime;
            MonoBehaviour[] behaviours = Object.FindObjectsOfType<MonoBehaviour>();
            foreach (MonoBehaviour behaviour in behaviours) {
                if (!behaviour.started) {
                    behaviour.started = true;
                    behaviour.Call("Start");
                }
            }
            foreach (MonoBehaviour behaviour in behaviours) {
                if (behaviour.gameObject.activeInHierarchy) {
                    behaviour.Call("Update");
                }
            }
            Input.EndFrame();
            foreach (Object obj in pendingDestroy) {
                if (obj is GameObject destroyed) {
                    destroyed.transform.Detach();
                } else {
                    Component component = (Component) obj;
                    component.gameObject.components.Remove(component);
                }
            }
            pendingDestroy.Clear();
        }
    }
}
