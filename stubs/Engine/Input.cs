/*
 * Stands in for the Unity engine's mouse input and camera. The host sets the mouse position and
 * presses or releases the button; a press or release is seen during the next frame. The camera
 * maps screen points to the same world points.
 */
namespace UnityEngine
{
    public static class Input
    {
        private static int downFrame = -1;
        private static int upFrame = -1;

        public static Vector3 mousePosition { get; private set; }

        public static bool GetMouseButtonDown(int button)
        {
            return button == 0 && Time.frameCount == downFrame;
        }

        public static bool GetMouseButtonUp(int button)
        {
            return button == 0 && Time.frameCount == upFrame;
        }

        /// <summary>Moves the mouse to that point and, for the next frame, presses or releases it.</summary>
        public static void SetMouse(float x, float y, bool down)
        {
            mousePosition = new Vector3(x, y, 0f);
            if (down)
                downFrame = Time.frameCount + 1;
            else
                upFrame = Time.frameCount + 1;
        }
    }

    public sealed class Camera
    {
        public static Camera main { get; } = new Camera();

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return position;
        }
    }
}
