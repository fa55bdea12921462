// The start: plays the engine's part for the app's first scene, GameInit, and runs frames until
// the Home scene is active. See README.md for running it with and without the server stand-in.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using PelvaNix.Bloxels.EduWebservice;

namespace PelvaNix.Host
{
    public static class Program
    {
        /// <summary>
        /// At 60 frames a second this is five minutes, more than the start takes with or without
        /// the server.
        /// </summary>
        const int MaxFrames = 18000;

        public static int Main(string[] args)
        {
            GameInitScene.UseDataFolder(Path.Combine(Path.GetTempPath(), "pelvanix-host"));
            SceneManager.activeSceneChanged += (from, to) => Console.WriteLine("Scene: " + to.name);

            GameInitScene.Open(new WebServiceInfo(Protocol.HTTP, PelvaNix.Bloxels.EduWebservice.Environment.LOCAL));
            bool reachedHome = Engine.RunUntil(() => SceneManager.GetActiveScene().name == SceneName.Home.ToString(), MaxFrames);

            if (!reachedHome)
            {
                Console.WriteLine("Home was not reached");
                return 1;
            }

            var services = ServicesManager.Instance;
            Console.WriteLine("Home is active; data service: " + (services.DataService == services.OfflineService ? "offline" : "online"));
            return 0;
        }
    }
}
