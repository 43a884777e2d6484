/*
 * Empty MonoBehaviour used as the base type in injection tests.
 */
using UnityEngine;
using RenraVo.SimpleUi.Util;

namespace UnitTests.SimpleUi {
	public class InjectionTestMonoA : MonoBehaviour {

	}
}
