/*
 * Unity component whose Start reads a whole LAS point cloud file into memory, while Update does
 * nothing each frame.
 */
using System;
using System.IO;
using UcModelLoader.LasLoader;
using UnityEngine;

namespace UcModelLoader.LasLoader
{
    /// <summary>
    /// Any code that uses this type is warned to switch to LasParserV2.
    /// </summary>
    [Obsolete("use LasParserV2 instead")]
    public class LasParserV1 : MonoBehaviour
    {
        private void Start()
        {
            // ReadAllBytes throws if the absolute path is missing, which ends Start early.
            var bytes = File.ReadAllBytes("C:\\Users\\devuser\\Documents\\projecttasks\\Assets\\Resources\\ComplexSRSInfo.las");
            for(int i = 0; i < 100; i++)
            {
            }
        }

        // Update is called once per frame
        void Update()
        {
        }
        void Function() { }
    }
}
