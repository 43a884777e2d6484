using System;
using ZentaFen;
using UcHoloplayer;
using GalroLia.TestScripts.Util;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UcHoloplayer.UI;
using UcHoloplayer.DataModel;

namespace GalroLia.TestScripts.Util
{
///USE-CASE:
///* This Test logs in as the construction test user and copies all .zip files inside the MinimalTestsSolnorelConstruction test directory as projects in to the JW
public class MinimalTestSolnorelConstruction : MonoBehaviour
{

	private void OnEnable()
	{
		MainThread.getInstance();
	}

	private void Start()
	{
		validateHoloplayerNotInScene();
		gameObject.aEx_GetOrAddComponent<JobWalkStart>();

      HoloRestHelper.loginWithEmailPw("tester.construction@mail.example", "TEST_PASSWORD", delegate (bool loggedIn, HoloUser user)
      {
         MonoCommandFactory.execOnNextUpdate(gameObject, delegate() {
            if (user != null) {
               UserManager.Instance.loggedInUser = user;

               FileX projectsFolder = UnitTestsHelper.getProjectsFolder();

               //workaround to remove old test projects from the file system to have a clear state for the tests
               UnitTestsHelper.renameExistingProjectsFolder();
               if (projectsFolder.exists) {
                  throw new Exception("There was still a projects folder found, but it should have been moved");
               }
               FileX containingFolderForAllTestAssets = UploadTestsHelper.getFolderContainingAllTestAssets();
               FileX minimalTestProjects = containingFolderForAllTestAssets.getChild("MinimalTestsSolnorelConstruction");
               MinimalTestHelper.extractAllTestProjectZipsToProjectFolder(minimalTestProjects);
               MinimalTestHelper.fixAllLocalFilePathesInProjectsFolder();
            }
         });


		});
	}

	[Obsolete]
	private void validateHoloplayerNotInScene()
	{
	}
}
}
