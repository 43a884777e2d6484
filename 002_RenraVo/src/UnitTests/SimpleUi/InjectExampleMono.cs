/*
 * Test fixture with one public InjectionTestMonoA field.
 */
using UnityEngine;

namespace UnitTests.SimpleUi {
    public class InjectExampleMono : MonoBehaviour {

        public InjectionTestMonoA testMonoA;

    }
}
