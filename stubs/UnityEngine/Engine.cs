/*
 * Not Unity API: the hooks that the host (example/) and the tests use to play the engine's part.
 * They register scene and prefab builders, set the screen and device id, feed input, run frames
 * and send the application to the background and back.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Engine
    {
        // Scene builders by name ("Scenes/MainMenu"); SceneManager.LoadSceneAsync calls them.
        public static void RegisterScene(string name, Action build) { throw new NotImplementedException(); }
        // Prefab builders by Resources path ("prefabs/Notif"); Resources.Load gives the prefab,
        // Instantiate builds a fresh copy with the builder, named NAME(Clone).
        public static void RegisterPrefab(string path, Func<GameObject> build) { throw new NotImplementedException(); }
        // Loads a scene now (the host's first scene), as SceneManager.LoadScene would.
        public static void LoadScene(string name) { throw new NotImplementedException(); }
        public static void SetScreen(int width, int height) { throw new NotImplementedException(); }
        public static void SetDeviceId(string id) { throw new NotImplementedException(); }
        // Mouse button 0 held or not at a screen point; Input reports the press and release edges.
        public static void SetMouse(float x, float y, bool down) { throw new NotImplementedException(); }
        // A key held down for the next frame only.
        public static void PressKey(KeyCode key) { throw new NotImplementedException(); }
        // One frame: input, Start, Update, coroutines, Invoke, destroys, scene loads.
        public static void Frame(float deltaTime) { throw new NotImplementedException(); }
        // OnApplicationPause(paused) to every behaviour.
        public static void Pause(bool paused) { throw new NotImplementedException(); }
        // OnApplicationQuit to every behaviour.
        public static void Quit() { throw new NotImplementedException(); }
        // Set once Application.Quit has been called.
        public static bool quitRequested => throw new NotImplementedException();
        // The live root objects in creation order (for the host's screen and clicks).
        public static List<GameObject> Roots() { throw new NotImplementedException(); }
    }
}
