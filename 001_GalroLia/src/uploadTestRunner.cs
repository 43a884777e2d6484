/*
 * Three start-up components each get or add a MainUploadTest on their game object and start it.
 * Two pass a local slides JSON path, and the third passes a series of tour JSON URLs.
 */
using UcHoloplayer.Controller;
using UnityEngine;

public class UploadTestRunner1676 : MonoBehaviour
{
    void Start()
    {
	    // Because the component is got or added, a MainUploadTest already on the object is used
	    // rather than a second one.
	    var test = gameObject.aEx_GetOrAddComponent<MainUploadTest>();
	    // The leading slash matches how other test paths in these scripts are appended to a base
	    // folder.
	    test.startUploadOfLocalSlidesJson("/ARMOB-1676/slides.json");
    }
}

public class UploadTestRunner1760 : MonoBehaviour {
	void Start()
	{
		var test = gameObject.aEx_GetOrAddComponent<MainUploadTest>();
		test.startUploadOfLocalSlidesJson("/ARMOB-1760/slides.json");
	}
}
public class UploadTestRunner1774 : MonoBehaviour
{

	void Start()
	{
		var test = gameObject.aEx_GetOrAddComponent<MainUploadTest>();
		// Every call goes to the same MainUploadTest, back to back, with nothing awaited in this
		// method. The first URL is started twice in a row.
		test.startTestWithJsonUrl($"https://files.example/tour-01.json");
		test.startTestWithJsonUrl($"https://files.example/tour-01.json");
		test.startTestWithJsonUrl($"https://files.example/tour-02.json");
		test.startTestWithJsonUrl($"https://files.example/tour-03.json");
		test.startTestWithJsonUrl($"https://files.example/tour-04.json");
		test.startTestWithJsonUrl($"https://files.example/tour-05.json");
		test.startTestWithJsonUrl($"https://files.example/tour-06.json");
		test.startTestWithJsonUrl($"https://files.example/tour-07.json");
		test.startTestWithJsonUrl($"https://files.example/tour-08.json");
		test.startTestWithJsonUrl($"https://files.example/tour-09.json");
		test.startTestWithJsonUrl($"https://files.example/tour-10.json");
		test.startTestWithJsonUrl($"https://files.example/tour-11.json");
		test.startTestWithJsonUrl($"https://files.example/tour-12.json");
		test.startTestWithJsonUrl($"https://files.example/tour-13.json");
		test.startTestWithJsonUrl($"https://files.example/tour-14.json");
		test.startTestWithJsonUrl($"https://files.example/tour-15.json");
	}
}
