/*
 * Empty subclass of InjectionTestMonoA, giving tests a derived component type.
 */
using UnityEngine;
using RenraVo.SimpleUi.Util;

namespace UnitTests.SimpleUi {
	public class InjectionTestMonoSubclassOfA : InjectionTestMonoA {
		
	}
}
