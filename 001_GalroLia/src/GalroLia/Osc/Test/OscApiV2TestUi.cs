/*
 * Builds a vertical test screen whose buttons send HTTP requests to a camera address held in
 * cameraIp, which an input field lets the user change at runtime. Each button builds a
 * UnityWebRequest for the info or command-execute path, or for an external endpoint, and shows the
 * response text in a toast. Requests go out either through the SendV2 extension with an onResult
 * callback or through the sendPostRequest coroutine. sendPostRequest sets the download handler,
 * timeout and useHttpContinue before sending, and disposes the request afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.GalroLia.OscApi;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace GalroLia.Osc.Test {
  class OscApiV2TestUi : MonoBehaviour, UiScreen {
    const string http = "http://";
    const string domain = "192.168.1.1";

    string cameraIp = http + domain;

    public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
      var v = f.newDefaultVerticalScreen(ui, target, "OscApiV2TestUi");

      // The save callback replaces cameraIp, so only requests built after saving use the new
      // address; a request already built keeps its URL.
      v.aEx_addChild(f.newInputFieldV2("Camera IP",
                                     1,
              cameraIp,
                 onSaveCallback: (string newIp) => { cameraIp = newIp; return true; },
                                  onValueChanged: null,
                                  contentType: InputField.ContentType.Autocorrected
      ));
      v.aEx_addChild(
          f.newButton("GET /osc/info", a => {
            var r = UnityWebRequest.Get(cameraIp + "/osc/info");
            r.SendV2(61000).onResult = (res => {
              Toast.show(res.downloadHandler.text);
            });
          }));
      v.aEx_addChild(
          f.newButton("POST camera.takePicture via sendV2() with useHttpContinue=false", a => {
            var r = new UnityWebRequest(cameraIp + "/osc/commands/execute", "POST");
            r.setJsonBody(newTakePictureJsonObj());
            // Set after the body and before SendV2, since a UnityWebRequest's settings cannot be
            // changed once it has been sent.
            r.useHttpContinue = false;
            r.SendV2(61000).onResult = (res => {
              Toast.show(res.downloadHandler.text);
            });
          }));
      v.aEx_addChild(
          f.newButton("POST camera.takePicture with useHttpContinue=false", a => {
            var r = new UnityWebRequest(cameraIp + "/osc/commands/execute", "POST");
            // Unlike the previous button, the body is attached by hand as UTF-8 bytes with an
            // explicit JSON content type, and sendPostRequest adds the download handler that the
            // toast reads.
            r.uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(newTakePictureJsonObj()));
            r.SetRequestHeader("content-type", "application/json; charset=utf-8");
            StartCoroutine(sendPostRequest(r, useHttpContinue: false));
          }));
      v.aEx_addChild(
          f.newButton("POST camera.takePicture with useHttpContinue=true", a => {
            // Same request as the previous button except for useHttpContinue, so the two can be
            // compared against the camera.
            var r = new UnityWebRequest(cameraIp + "/osc/commands/execute", "POST");
            r.uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(newTakePictureJsonObj()));
            r.SetRequestHeader("content-type", "application/json; charset=utf-8");
            StartCoroutine(sendPostRequest(r, useHttpContinue: true));
          }));
      v.aEx_addChild(
          f.newButton("test post to https://reqres.in/api/users", a => {
            var obj = new Dictionary<string, object>();
            obj.Add("name", "Bob");
            obj.Add("job", "leader");
            var bodyStr = IO.newDefaultJsonWriter().Write(obj);

            // Sends a sample name-and-job body to an outside endpoint, which exercises the POST
            // path without needing the camera.
            var r = new UnityWebRequest("https://reqres.in/api/users", "POST");
            r.setJsonBody(bodyStr);
            r.SetRequestHeader("content-type", "application/json; charset=utf-8");
            StartCoroutine(sendPostRequest(r, useHttpContinue: true));
          }));
    }

    /// <summary>
    /// Serialises a one-entry dictionary whose name key is camera.takePicture; the takePicture
    /// buttons use it as their command body.
    /// </summary>
    static string newTakePictureJsonObj() {
      var m = new Dictionary<string, object>();
      m.Add("name", "camera.takePicture");

      var v = IO.newDefaultJsonWriter().Write(m);
      return v;
    }

    /// <summary>
    /// Before sending, sets a buffer download handler, a 3-second timeout and the Expect-continue
    /// choice, which overrides any earlier useHttpContinue value. The response text must be read
    /// before Dispose releases the request.
    /// </summary>
    IEnumerator sendPostRequest(UnityWebRequest r, bool useHttpContinue) {
      r.downloadHandler = new DownloadHandlerBuffer();
      r.timeout = 3;
      r.useHttpContinue = useHttpContinue;
      yield return r.SendWebRequest();

      Toast.show("text=" + r.downloadHandler.text);
      r.Dispose();
      yield return null;
    }

    /// <summary>
    /// Adds three buttons that send the same takePicture body through testSendV2, testSendMethod
    /// and testSendWebRequestMethod, so the three send paths can be compared.
    /// </summary>
    void addOtherTestButtons(SimpleUiFactory f, GameObject v) {
      v.aEx_addChild(
          f.newButton("SendV2 camera.takePicture",
                      a => {
                        var obj = new Dictionary<string, object>();
                        obj.Add("name", "camera.takePicture");

                        var body = IO.newDefaultJsonWriter().Write(obj);
                        testSendV2(body, res => { Toast.show(res.downloadHandler.text); });
                      }));
      v.aEx_addChild(
          f.newButton("testSendMethod camera.takePicture",
                      a => {
                        var obj = new Dictionary<string, object>();
                        obj.Add("name", "camera.takePicture");

                        var body = IO.newDefaultJsonWriter().Write(obj);
                        StartCoroutine(testSendMethod(body, res => { Toast.show(res.downloadHandler.text); }));
                      }));
      v.aEx_addChild(
          f.newButton("testSendWebRequestMethod camera.takePicture",
                      a => {
                        var obj = new Dictionary<string, object>();
                        obj.Add("name", "camera.takePicture");

                        var body = IO.newDefaultJsonWriter().Write(obj);
                        StartCoroutine(testSendWebRequestMethod(body, res => {
                          Toast.show(res.downloadHandler.text);
                        }));
                      }));
    }

    void testSendV2(string body, Action<UnityWebRequest> onDone) {
      // The body is given to Post and then passed again through setJsonBody; the finished request
      // reaches onDone through the SendV2 onResult callback.
      var r = UnityWebRequest.Post(cameraIp + "/osc/commands/execute", body);
      r.setJsonBody(body);
      r.SendV2(61000).onResult = onDone;
    }

    IEnumerator testSendMethod(string body, Action<UnityWebRequest> onDone) {
      var r = UnityWebRequest.Post(cameraIp + "/osc/commands/execute", body);
      r.setJsonBody(body);
      // onDone runs only after the coroutine resumes, once the send operation has completed.
      yield return r.Send();
      onDone(r);

      yield return null;
    }
    /// <summary>
    /// Same as testSendMethod except that it waits on SendWebRequest.
    /// </summary>
    IEnumerator testSendWebRequestMethod(string body, Action<UnityWebRequest> onDone) {
      var r = UnityWebRequest.Post(cameraIp + "/osc/commands/execute", body);
      r.setJsonBody(body);
      yield return r.SendWebRequest();
      onDone(r);

      yield return null;
    }
  }
}
