/*
 * A Dropdown that reports the blocker it puts behind its open list (onBlockerCreated/Destroyed), and
 * RemoteContr, through which code reads or selects the entry without firing the entry's action.
 * The same RemoteContr is also offered under the older names ...UI.DropdownExt.RemoteContr.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace RenraVo.SimpleUi.Controls {
    public class DropdownExt : Dropdown {
        public Action<GameObject> onBlockerCreated;
        public Action<GameObject> onBlockerDestroyed;

        public class RemoteContr {
            public Func<int> getSelectedEntry;
            public Func<int, bool> selectEntry;
        }

        protected override GameObject CreateBlocker(Canvas rootCanvas) {
            var blocker = base.CreateBlocker(rootCanvas);
            onBlockerCreated.InvokeIfNotNull(blocker);
            return blocker;
        }

        protected override void DestroyBlocker(GameObject blocker) {
            onBlockerDestroyed.InvokeIfNotNull(blocker);
            base.DestroyBlocker(blocker);
        }
    }
}

namespace RenraVo.SimpleUi.UI.DropdownExt {
    public class RemoteContr : RenraVo.SimpleUi.Controls.DropdownExt.RemoteContr {
    }
}

namespace SimpleUi.UI.DropdownExt {
    public class RemoteContr : RenraVo.SimpleUi.Controls.DropdownExt.RemoteContr {
    }
}
