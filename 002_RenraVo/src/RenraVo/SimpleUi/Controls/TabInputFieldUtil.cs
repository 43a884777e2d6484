/*
 * Lets the Tab key move the focus to the next InputField below this object (Shift+Tab: previous).
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RenraVo.SimpleUi.Controls {
    public class TabInputFieldUtil : MonoBehaviour {
        void Update() {
            if (!Input.GetKeyDown(KeyCode.Tab)) return;
            var fields = GetComponentsInChildren<InputField>();
            if (fields.Length == 0) return;
            int current = Array.FindIndex(fields, f => f.isFocused);
            if (current < 0) return;
            bool back = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
            int next = (current + (back ? fields.Length - 1 : 1)) % fields.Length;
            fields[next].Select();
            fields[next].ActivateInputField();
        }
    }
}
