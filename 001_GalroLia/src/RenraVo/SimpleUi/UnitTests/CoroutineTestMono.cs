/*
 * Starts a coroutine that waits one second, sets status to "Before crash" and then throws. The
 * try/catch covers only the StartCoroutine call, and the throw happens later, after the yield,
 * outside that block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UC_aEx;
using UnityEngine;
using UC_aEx.UnitTests;

namespace RenraVo.SimpleUi.UnitTests {
    class CoroutineTestMono: MonoBehaviour {

        public string status = "Initial";

        private void OnEnable() {
            try {
                StartCoroutine(crashingCoroutine());
            } catch (Exception e) {
                throw global::Log.e("This cant happen since coroutine errors cant be catched!");
            }
        }

        IEnumerator crashingCoroutine() {
            yield return new WaitForSeconds(1);

            status = "Before crash";

            throw new Exception("test exception 2");
        }
    }
}
