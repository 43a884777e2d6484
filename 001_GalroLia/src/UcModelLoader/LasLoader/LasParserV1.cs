/*
 * Unity component whose Start and Update do no work yet.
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
