/*
 * Keeps one fog flag per scene in the build settings and a shortcut to the active scene's build
 * index.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ObraNex.ENA4.Rendering
{
    public static class ExtraGraphicsCommands
    {
        private static readonly bool[] SceneFog = new bool[SceneManager.sceneCountInBuildSettings];

        private static int SceneIndex => SceneManager.GetActiveScene().buildIndex;
    }
}
