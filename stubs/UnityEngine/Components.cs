// Stand-in for the Unity engine: the built-in components, sound and logging that the game calls.
using System;

namespace UnityEngine {

    // Orthographic, over a fixed screen of 800 by 600 pixels with (0,0) at the bottom left.
    public class Camera : Component {
        const float screenWidth = 800;
        const float screenHeight = 600;

        public float orthographicSize = 5;

        public Vector3 ScreenToWorldPoint(Vector3 position) {
            float unitsPerPixel = 2 * orthographicSize / screenHeight;
            Vector3 centre = transform.position;
            return new Vector3(centre.x + (position.x - screenWidth / 2) * unitsPerPixel,
                centre.y + (position.y - screenHeight / 2) * unitsPerPixel, centre.z + position.z);
        }
    }

    public class SpriteRenderer : Component {
        public Color color = Color.white;
    }

    public class TextMesh : Component {
        public string text;
        public Color color = Color.white;
    }

    public class PolygonCollider2D : Component {
        public Vector2[] points;
    }

    public class AudioClip : Object {
        public AudioClip(string name) {
            this.name = name;
        }
    }

    // There is no sound device here: a clip played is a line on the console.
    public class AudioSource : Component {
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) {
            Console.WriteLine("(sound: " + clip.name + ")");
        }
    }

    public static class Debug {
        public static void LogError(object message) {
            Console.Error.WriteLine(message);
        }
    }
}

namespace UnityEngine.UI {

    public class Text : Component {
        public string text;
    }
}
